/*
 * Runs one networked shooter session from a single Unity MonoBehaviour. ChangeState is a state
 * machine that switches the menu canvases and starts or stops an Eds3Client, and Update runs the
 * per-frame loop. Menus, guns and the client comm handler reach this controller directly, or they
 * queue MethodMessageWrapper entries through AddMessage, which Update drains before anything else.
 * While in game, Update takes the manager's inbound network objects, applies them to local
 * instances, and creates remote player characters or fires their bullets. It then copies local
 * transforms back into the wrappers. Start must run first, since it builds the handlers, wrappers,
 * timers and lists that the other methods use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.elbedex.Eds3;
using com.elbedex.Eds3.Events;
using com.elbedex.Eds3.unity;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainCntrl:MonoBehaviour {
    /// <summary>
    /// Height at which AddPlayerCharToScene places a spawned player. Only x and z are taken from
    /// the spawn point.
    /// </summary>
    public static float DEFAULT_Y = 0.1f;
    /// <summary>
    /// Starting value of floor. The gravity step in Update clamps the player's y to floor and stops
    /// falling there.
    /// </summary>
    public static float DEFAULT_FLOOR = -0.9f;
    public static float DEFAULT_REGEN_RATE = 0.75f;
    /// <summary>
    /// Regeneration in Update runs only while health is below this. The menu and error states reset
    /// health to 25 less than it.
    /// </summary>
    public static int MAX_HEALTH = 100;
    /// <summary>
    /// Minimum length of the snapshot array that Update copies inbound network objects into. The
    /// array grows past it when more objects are waiting.
    /// </summary>
    public static int MAX_GOW_OBJECTS = 128;

    /// <summary>
    /// Values also travel as plain ints through the ChangeState message, and
    /// MessageDrivenChangeState maps them back. STATE_TITLE and STATE_SETTINGS have no branch in
    /// ChangeState, so asking for them resets the timer and gameStatePrev but leaves
    /// gameStateCurrent unchanged.
    /// </summary>
    public enum GameState {STATE_MENU_NEW_GAME, STATE_DUN_GEN_SEED, STATE_SPAWN_ID, STATE_IN_GAME, STATE_MENU_GAME_OVER, STATE_NONE, STATE_LOADING, STATE_NETWORK_ERROR, STATE_TITLE, STATE_SETTINGS};
    /// <summary>
    /// Stored as an int type id on each wrapper. Update branches on PLAYER_CHAR and PROJECTILE to
    /// create remote characters or fire their bullets, and it checks DEAD when removing a dead
    /// player's objects.
    /// </summary>
    public enum GameObjectWrapperUnityTypeId {PLAYER_CHAR, ENEMY_CHAR, PROJECTILE, LEVEL, HIT, DEAD};

    //Config
    public string host = Constants.DEFAULT_EDS3_HOST;
    /// <summary>
    /// Host and port are handed to the Eds3Client built on each entry into STATE_DUN_GEN_SEED.
    /// </summary>
    public int port = Constants.DEFAULT_EDS3_PORT;
    /// <summary>
    /// Copied to Utils.LOGGING_ON on every in-game frame, so toggling it in the inspector takes
    /// effect during play.
    /// </summary>
    public bool debugOn = false;
    /// <summary>
    /// Shown in the HUD's room id text on every in-game frame.
    /// </summary>
    public int dunGenSeed = -1;
    public int clientId = -1;
    /// <summary>
    /// Fall target for the local player. Gravity never takes y below this value.
    /// </summary>
    public float floor = DEFAULT_FLOOR;
    /// <summary>
    /// A value of -1 means no id yet. In that case the inbound filter in Update accepts only HIT
    /// and DEAD events, and AddPlayerCharToScene falls back to spawn point 0.
    /// </summary>
    public int playerId = -1;
    public string clientVersion = "";
    public string serverVersion = "";
    /// <summary>
    /// Prefab whose children are the spawn transforms. AddPlayerCharToScene picks child playerId-1
    /// when that index is in range.
    /// </summary>
    public GameObject spawnPointsPrefab = null;
    public GameObjectWrapperUnity spawnPointsGowu = null;
    public string spawnPointsLabel = "SpawnPoints";
    /// <summary>
    /// AddPlayerCharToScene reparents cameraMain under the mount found on the spawned player. The
    /// new-game menu state sets its pose to menuCameraPosition and menuCameraRotation.
    /// </summary>
    public GameObject cameraMain;
    public GameObject cameraMount;
    public Transform cameraMountTransform;
    /// <summary>
    /// Also instantiated for every remote player character created from network data in Update.
    /// </summary>
    public GameObject playerCharPrefab;
    public GameObjectWrapperUnity playerCharGowu;
    public Gun playerCharGunScript;
    public PlayerController playerCharPlayerControllerScript;
    /// <summary>
    /// Name registered with the manager for the local player. It also appears inside the Npc_ names
    /// given to remote characters.
    /// </summary>
    public string playerCharLabel = "Player";
    public string playerCharHeadObjName = "BobbleMarine-Head";
    public string playerCharBodyObjName = "BobbleMarine-Body";
    /// <summary>
    /// Child transform looked up on the spawned player to carry the camera. Application.Quit is
    /// called if it is absent.
    /// </summary>
    public string playerCharCameraMountName = "CameraMount";
    public string gunScriptName = "Gun";
    public string playerControllerScriptName = "PlayerController";
    public GameObject bulletPrefab;
    public GameObjectWrapperUnity bulletGowu;
    public string bulletLabel = "Projectile";
    public GameObject arenaPrefab;
    public GameObjectWrapperUnity arenaGowu;
    public string arenaLabel = "Arena";
    /// <summary>
    /// Base fall speed in units per second. Update adds the gravity timer's value to it each frame.
    /// </summary>
    public float velocityDown = 5.0f;
    /// <summary>
    /// Starting upward speed of a jump boost. Update subtracts the boost timer's value and stops
    /// the boost once the difference reaches zero.
    /// </summary>
    public float velocityBoost = 50.0f;
    /// <summary>
    /// Copied into sprenBoost.timeDurMax in Start.
    /// </summary>
    public float boostDuration = 0.4f;

    //Sprenger stuffs
    private SprenIncrement sprenGravity = null;
    /// <summary>
    /// Timers created in Start. Update reads their started flag, value and index to drive falling,
    /// boosting and regeneration.
    /// </summary>
    private SprenIncrement sprenBoost = null;
    private SprenIncrement sprenRegen = null;

    //Data handlers
    private List<MethodMessageWrapper> messageQueue = null;
    /// <summary>
    /// Stored and appended only through the accessors below. The game-over, new-game and error
    /// states replace it with an empty list.
    /// </summary>
    private List<Hit> bulletHits = null;
    /// <summary>
    /// Owns the GameObjectManager that GetGOM returns. It is rebuilt on entering the new-game menu,
    /// after which every GetGOM call goes through the new handler.
    /// </summary>
    private HandleGameObjectManagerUnity hgomUnity = null;
    private HandleDebugOutUnity hdoUnity = null;
    private HandleGameObjectWrapperSerializationUnity hgosUnity = null;
    /// <summary>
    /// Handed to each new Eds3Client as its comm handler.
    /// </summary>
    private HandleEds3ClientCommUnity heccUnity = null;

    //Behaviour things
    private Eds3Client eds3client = null;
    /// <summary>
    /// Cleared on quit so Update stops doing work, and set to true at the end of Start.
    /// </summary>
    public bool running = true;
    /// <summary>
    /// Set true as soon as a client is started in STATE_DUN_GEN_SEED, without waiting for a reply.
    /// Loading and every menu or error state clear it.
    /// </summary>
    public bool isNetworkConnected = false;
    /// <summary>
    /// Highest serialization timestamp among inbound objects that passed the filter. It only ever
    /// increases.
    /// </summary>
    private long lastProcessedSerTimeStamp = 0L;
    public bool clientDebugOn = false;
    /// <summary>
    /// Pushed to the static Eds3Client timing settings in Start, and again whenever the on flag
    /// differs from the static one during play. A change to this value alone is applied only when
    /// the flag also changes.
    /// </summary>
    public int clientTimingMs = 50;
    public bool clientTimingMsOn = false;
    /// <summary>
    /// Read by Update to gate the in-game work and the connect timeout. Only ChangeState writes it.
    /// </summary>
    public GameState gameStateCurrent = GameState.STATE_NONE;
    public GameState gameStatePrev = GameState.STATE_NONE;

    //UI things
    public Canvas menuNewGame;
    /// <summary>
    /// Each ChangeState branch other than STATE_NONE sets the active flag of all five canvases and
    /// activates at most one. Start hides them all and gives each controller a reference back here.
    /// </summary>
    public Canvas menuGameOver;
    public Canvas menuConnecting;
    public Canvas menuNetworkError;
    public Canvas menuHud;
    public Image menuHudImage;
    public Text menuHudScore;
    public Text menuHudHealth;
    public Text menuHudRoomId;
    public Text menuHudPlayerId;
    /// <summary>
    /// Once set while isDead is true, the next Update switches to the game-over menu. A DEAD event
    /// for this client's own id also sets it.
    /// </summary>
    public bool pauseGameAction = false;
    /// <summary>
    /// Camera pose applied on entering the new-game menu. The rotation is in Euler degrees.
    /// </summary>
    public Vector3 menuCameraPosition = new Vector3(0, 0, -0.25f);
    public Vector3 menuCameraRotation = new Vector3(0, 0, 0);

    //Game vars
    public int health = MAX_HEALTH;
    /// <summary>
    /// Seconds spent in the current state, reset by ChangeState. It drives the 10 second timeout in
    /// STATE_DUN_GEN_SEED.
    /// </summary>
    private float gameStateCurrentTotalTime = 0.0f;
    /// <summary>
    /// Times the red HUD flash after a hit. The flash ends on the first frame the timer's index
    /// advances.
    /// </summary>
    private SprenIncrement sprenRedFlash = null;
    /// <summary>
    /// Consumed by Update, which starts the red flash and clears the flag. A hit that arrives while
    /// a flash is running stays pending until that flash ends.
    /// </summary>
    public bool isHit = false;
    public bool isDead = false;
    public long timeOfDeath = 0L;
    /// <summary>
    /// Timer indexes recorded when the flash and regen timers start. Update stops each timer on the
    /// first frame its index differs.
    /// </summary>
    private int prevIndexHit = -1;
    private int prevIndexRegen = -1;
    /// <summary>
    /// Played once for each bullet added through AddBulletToScene or AddBulletToSceneNetwork.
    /// </summary>
    public AudioSource gunShot;
    public int score = 0;
    public int bulletsFired = 0;
    /// <summary>
    /// Ids of remote bullets already fired locally, so a projectile that keeps arriving in later
    /// snapshots fires only once.
    /// </summary>
    public List<int> prevBullets = new List<int>();
    /// <summary>
    /// Set with the E key during play. It makes OnApplicationQuit call Stop instead of SafeStop.
    /// </summary>
    public bool ignoreSafeClose = false;

    //---------- START MONOB ----------
    private void Start() {
        // Any exception is logged and clears the client and the connection flag. running keeps its
        // initial value of true.
        try {
            Utils.wr("Start: MainCntrl: "+this.host+" FoundLocalIP: "+Eds3Server.GetLocalIPAddressStat());

            // The loading branch only sets flags and hides canvases, so it can run before the
            // handlers, wrappers and timers below exist.
            this.ChangeState(GameState.STATE_LOADING);

            // These statics apply to every Eds3Client, so they are set here, before any client is
            // created in STATE_DUN_GEN_SEED.
            Eds3Client.MOCK_MODE_ON = false;
            Eds3Client.TIMING_MS_ON = this.clientTimingMsOn;
            Eds3Client.TIMING_MS = this.clientTimingMs;

            this.messageQueue = new List<MethodMessageWrapper>();
            this.bulletHits = new List<Hit>();
            this.prevBullets = new List<int>();

            this.hgomUnity = new HandleGameObjectManagerUnity(this);
            this.hdoUnity = new HandleDebugOutUnity();
            this.hgosUnity = new HandleGameObjectWrapperSerializationUnity();
            this.hgosUnity.SetMainCntrl(this);

            this.heccUnity = new HandleEds3ClientCommUnity(this);
            // GetGOM goes through hgomUnity, so the manager handler must be built before the
            // serialization handler is installed on it.
            this.GetGOM().SetSerializationHandler(this.hgosUnity);
            // The three wrappers are built once from prefabs. The second argument is true only for
            // the player character, and the arena and spawn points use the LEVEL_GEN mode.
            this.arenaGowu = new GameObjectWrapperUnity(this.arenaPrefab, false);
            this.arenaGowu.SetMode((int)GameObjectWrapperUnity.Mode.LEVEL_GEN);
            this.arenaGowu.SetTypeId((int)GameObjectWrapperUnityTypeId.LEVEL);

            this.playerCharGowu = new GameObjectWrapperUnity(this.playerCharPrefab, true);
            this.playerCharGowu.SetMode((int)GameObjectWrapperUnity.Mode.MOVE);
            this.playerCharGowu.SetTypeId((int)GameObjectWrapperUnityTypeId.PLAYER_CHAR);

            this.spawnPointsGowu = new GameObjectWrapperUnity(this.spawnPointsPrefab, false);
            this.spawnPointsGowu.SetMode((int)GameObjectWrapperUnity.Mode.LEVEL_GEN);
            this.spawnPointsGowu.SetTypeId((int)GameObjectWrapperUnityTypeId.LEVEL);

            //Show and hide the menus
            this.menuGameOver.gameObject.SetActive(false);
            this.menuGameOver.GetComponent<MenuGameOver>().SetMainCntrl(this);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuConnecting.GetComponent<MenuConnecting>().SetMainCntrl(this);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuNetworkError.GetComponent<MenuNetworkError>().SetMainCntrl(this);
            this.menuNewGame.gameObject.SetActive(false);
            this.menuNewGame.GetComponent<MenuNewGame>().SetMainCntrl(this);
            this.menuHud.gameObject.SetActive(false);
            this.menuHud.GetComponent<MenuHUD>().SetMainCntrl(this);

            //Sprenger things
            this.sprenGravity = new SprenIncrement();
            this.sprenBoost = new SprenIncrement();
            this.sprenBoost.timeDurMax = this.boostDuration;
            this.sprenRedFlash = new SprenIncrement();
            this.sprenRedFlash.incEverySec = 0.25f;
            this.sprenRegen = new SprenIncrement(0.333f, 1.0f);

            // Entering the new-game menu also places the arena and spawn points, which
            // AddPlayerCharToScene needs later.
            this.ChangeState(GameState.STATE_MENU_NEW_GAME);

            this.running = true;
        }
        catch(Exception e) {
            Utils.wr(e.Message);
            Utils.wr(e.StackTrace);
            this.eds3client = null;
            this.isNetworkConnected = false;
        }
    }

    /// <summary>
    /// Drains messages, then checks the connect timeout and death. Only in game does it apply
    /// inbound network objects, copy transforms out, run the gravity, boost, flash and regen
    /// timers, and refresh the HUD.
    /// </summary>
    private void Update() {
        if(!this.running) {
            return;
        }

        // Queued messages are handled in arrival order before any state check, so a state change
        // they request takes effect within this frame. The loop rereads messageQueue and its Count
        // on every pass, so a message queued during the drain is handled in the same drain.
        if(this.messageQueue != null) {
            while(this.messageQueue.Count > 0) {
                MethodMessageWrapper mmw = this.messageQueue[0];
                this.messageQueue.RemoveAt(0);
                this.HandleMessage(mmw);
            }
        }

        // Waiting in STATE_DUN_GEN_SEED for more than 10 seconds counts as a network error. For
        // example, with 0.016 s frames the switch comes at about the 626th frame.
        this.gameStateCurrentTotalTime += Time.deltaTime;
        if(this.gameStateCurrent == GameState.STATE_DUN_GEN_SEED && this.gameStateCurrentTotalTime > 10.0f) {
            this.ChangeState(GameState.STATE_NETWORK_ERROR);
            return;
        }

        // A dead player with paused action leaves for game over before any in-game work. Because
        // isDead only sets the pause at the end of a frame, the switch comes on the following
        // frame.
        if(this.isDead && this.pauseGameAction) {
            this.ChangeState(GameState.STATE_MENU_GAME_OVER);
            return;
        }

        if(this.gameStateCurrent != GameState.STATE_IN_GAME) {
            return;
        }

        //if Eds3Client.TIMING_MS_ON changed set to the new value
        if(Eds3Client.TIMING_MS_ON != this.clientTimingMsOn) {
            Eds3Client.TIMING_MS_ON = this.clientTimingMsOn;
            Eds3Client.TIMING_MS = this.clientTimingMs;
        }
        // Applies the inspector's debug flag to the shared logging switch every in-game frame.
        Utils.LOGGING_ON = debugOn;

        GameObject playerCharGO = null;
        GameObjectManager gom = null;
        GameObjectWrapper[] gow_arr = null;
        GameObjectWrapperUnity gowu = null;
        Rigidbody rb = null;
        Vector3 pos;
        //Modify with changes from the server
        gom = this.GetGOM();
        gow_arr = null;
	    // The copy and the Clear happen together under the lock, so an entry added by code holding
	    // the same lock cannot fall between them.
	    lock(gom.GetInNetworkGameObjects().Values) {
            // The array holds at least MAX_GOW_OBJECTS slots. For example, 3 waiting objects give
            // 128 slots with slots 3 to 127 null, and 200 waiting objects give 200 slots.
            gow_arr = new GameObjectWrapper[Math.Max(MainCntrl.MAX_GOW_OBJECTS, gom.GetInNetworkGameObjects().Count)];
            gom.GetInNetworkGameObjects().Values.CopyTo(gow_arr, 0);
            gom.GetInNetworkGameObjects().Clear();
        }
        string go_name = "";
        long max_time_stamp = 0L;
        GameObject objTmp = null;
        // CopyTo fills from index 0, so the first null slot marks the end of the snapshot.
        for(int i = 0; i < gow_arr.Length; i++) {
            if(gow_arr[i] == null) {
                break;
            }
            // An entry is applied if it is a HIT or DEAD event, or, once this client has an id, if
            // it carries another player's id. Other entries with this client's own id are skipped.
            if(
                gow_arr[i].GetMode() == (int)Gun.Event.DEAD 
                || gow_arr[i].GetMode() == (int)Gun.Event.HIT 
                || (gow_arr[i].GetPlayerId() != this.playerId 
                && this.playerId != -1)
            ) {
                // A MOVE for a known id overwrites the wrapper's position and rotation and moves
                // its instance. For an unknown id, a player character is created and a projectile
                // is fired from its owner's gun.
                if (gow_arr[i].GetMode() == (int)GameObjectWrapperUnity.Mode.MOVE) {
                    if(gom.GetGameObjects().ContainsKey(gow_arr[i].GetId())) {
                        gowu = (GameObjectWrapperUnity) gom.GetGameObjects()[gow_arr[i].GetId()];
                        if(gowu != null) {
                            gowu.SetX(gow_arr[i].GetX());
                            gowu.SetY(gow_arr[i].GetY());
                            gowu.SetZ(gow_arr[i].GetZ());

                            gowu.SetRotX(gow_arr[i].GetRotX());
                            gowu.SetRotY(gow_arr[i].GetRotY());
                            gowu.SetRotZ(gow_arr[i].GetRotZ());
                            gowu.SetRotW(gow_arr[i].GetRotW());

                            // Mode and type id are copied only when the wrapper has a live
                            // instance.
                            objTmp = gowu.GetInstance();
                            if(objTmp != null) {
                                objTmp.transform.position = new Vector3(gowu.GetX(), gowu.GetY(), gowu.GetZ());
                                objTmp.transform.rotation = new Quaternion(gowu.GetRotX(), gowu.GetRotY(), gowu.GetRotZ(), gowu.GetRotW());
                                gowu.SetMode(gow_arr[i].GetMode());
                                gowu.SetTypeId(gow_arr[i].GetTypeId());
                            }
                        }
                    }
                    else {
                        //n.new netw obj not found, 
                        //we on the other hand would know this object
                        //a.if npc add to scene
                        if(gow_arr[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.PLAYER_CHAR) {
                            //if npc create and add
                            gowu = new GameObjectWrapperUnity(gow_arr[i]);
                            // A remote character reuses the local player's prefab but is flagged
                            // as neither a player character nor a network object.
                            // RemoveDestroyedObjectFromScene therefore looks for it in the plain
                            // game object map.
                            gowu.SetGO(this.playerCharPrefab);

                            // The mode is forced to CREATE even though the entry arrived as MOVE.
                            gowu.SetMode((int)GameObjectWrapperUnity.Mode.CREATE);
                            gowu.SetTypeId((int)GameObjectWrapperUnityTypeId.PLAYER_CHAR);
                            gowu.SetIsPlayerCharacter(false);
                            gowu.SetIsNetworkObject(false);
                            // For example, player id 3 gives the name Npc_Player_3.
                            go_name = "Npc_"+playerCharLabel+"_"+gowu.GetPlayerId();
                            // AddGameObjectToScene registers the wrapper and returns a new copy of
                            // its prefab, which is then placed from the network values.
                            objTmp = this.AddGameObjectToScene(gowu, false, go_name, false);

                            objTmp.transform.position = new Vector3(gowu.GetX(), gowu.GetY(), gowu.GetZ());
                            objTmp.transform.rotation = new Quaternion(gowu.GetRotX(), gowu.GetRotY(), gowu.GetRotZ(), gowu.GetRotW());

                            // The marker links the instance back to its wrapper and registered
                            // name. The DESTROYED branch, RemoveDestroyedObjectFromScene and the
                            // new-game menu cleanup all read it.
                            GameObjectMarkerUnity gomu = objTmp.AddComponent<GameObjectMarkerUnity>();
                            gomu.gowu = gowu;
                            gomu.objName = go_name;

                            // The Rigidbody and instance are attached last, and the instance is
                            // what later known-id updates move.
                            rb = objTmp.GetComponent<Rigidbody>();
                            gowu.SetRigidbody(rb);
                            gowu.SetInstance(objTmp);
                        }
                        else if(gow_arr[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.ENEMY_CHAR) {
                            //so far no generic enemies...
                        }
                        else if(gow_arr[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.PROJECTILE) {
                            Dictionary<int, GameObjectWrapper>.KeyCollection gowuKeys = null;
                            GameObjectWrapperUnity gowuTmp = null;
                            // The game object map is copied before looping, so the loop runs over
                            // a fixed set of keys.
                            Dictionary<int, GameObjectWrapper> gowuTmpList = new Dictionary<int, GameObjectWrapper>(GetGOM().GetGameObjects());
                            gowuKeys = gowuTmpList.Keys;
                            // A bullet id is recorded only when its shooter's character is found.
                            // A bullet that arrives before its shooter is therefore tried again if
                            // it shows up in a later snapshot.
                            if(!this.prevBullets.Contains(gow_arr[i].GetId())) {
                                //loop through game objects to find players game object w/ the same playerId
                                //then check if that object has a Gun script component
                                //if so, then call FireBullet()
                                //otherwise, wait for that playersGowu to appear in game objects
                                foreach(int gowuKeyIt in gowuKeys) {
                                    gowuTmp = (GameObjectWrapperUnity) gowuTmpList[gowuKeyIt];
                                    if(gowuTmp.GetPlayerId() == gow_arr[i].GetPlayerId() && gowuTmp.GetTypeId() == (int)GameObjectWrapperUnityTypeId.PLAYER_CHAR) {
                                        this.prevBullets.Add(gow_arr[i].GetId());

                                        // The shooter's Gun is found on its first bullet and
                                        // cached on the wrapper. It is set up to run outside
                                        // network mode and not as the local player's gun.
                                        Gun g = gowuTmp.GetGun();
                                        if(g == null) {
                                            g = gowuTmp.GetInstance().GetComponentInChildren<Gun>();
                                            g.bulletPrefab = this.bulletPrefab;
                                            g.SetMainCntrl(this);
                                            g.useNetworkMode = false;
                                            g.isPlayerChar = false;
                                            g.playerId = gow_arr[i].GetPlayerId();
                                            gowuTmp.SetGun(g);
                                        }

                                        if(g != null) {
                                            // FireBullet gets the network bullet id, which is also
                                            // what prevBullets records.
                                            g.FireBullet(gow_arr[i].GetId());
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else if(gow_arr[i].GetMode() == (int)GameObjectWrapperUnity.Mode.CREATE) {
                    // CREATE is handled like MOVE for known ids and for unknown player characters.
                    // Unknown projectiles in CREATE mode are not handled.
                    if(gom.GetGameObjects().ContainsKey(gow_arr[i].GetId())) {
                        gowu = (GameObjectWrapperUnity) gom.GetGameObjects()[gow_arr[i].GetId()];
                        if(gowu != null) {
                            gowu.SetX(gow_arr[i].GetX());
                            gowu.SetY(gow_arr[i].GetY());
                            gowu.SetZ(gow_arr[i].GetZ());
                            gowu.SetRotX(gow_arr[i].GetRotX());
                            gowu.SetRotY(gow_arr[i].GetRotY());
                            gowu.SetRotZ(gow_arr[i].GetRotZ());
                            gowu.SetRotW(gow_arr[i].GetRotW());

                            objTmp = gowu.GetInstance();
                            if(objTmp != null) {
                                objTmp.transform.position = new Vector3(gowu.GetX(), gowu.GetY(), gowu.GetZ());
                                objTmp.transform.rotation = new Quaternion(gowu.GetRotX(), gowu.GetRotY(), gowu.GetRotZ(), gowu.GetRotW());
                                gowu.SetMode(gow_arr[i].GetMode());
                                gowu.SetTypeId(gow_arr[i].GetTypeId());
                            }
                        }
                    }
                    else {
                        //n.new netw obj not found, 
                        //we on the other hand would know this object
                        //a.if npc add to scene
                        if(gow_arr[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.PLAYER_CHAR) {
                            //if npc create and add
                            gowu = new GameObjectWrapperUnity(gow_arr[i]);
                            gowu.SetGO(this.playerCharPrefab);

                            gowu.SetMode((int)GameObjectWrapperUnity.Mode.CREATE);
                            gowu.SetTypeId((int)GameObjectWrapperUnityTypeId.PLAYER_CHAR);
                            gowu.SetIsPlayerCharacter(false);
                            gowu.SetIsNetworkObject(false);
                            go_name = "Npc_"+playerCharLabel+"_"+gowu.GetPlayerId();
                            objTmp = this.AddGameObjectToScene(gowu, false, go_name, false);

                            objTmp.transform.position = new Vector3(gowu.GetX(), gowu.GetY(), gowu.GetZ());
                            objTmp.transform.rotation = new Quaternion(gowu.GetRotX(), gowu.GetRotY(), gowu.GetRotZ(), gowu.GetRotW());

                            GameObjectMarkerUnity gomu = objTmp.AddComponent<GameObjectMarkerUnity>();
                            gomu.gowu = gowu;
                            gomu.objName = go_name;

                            rb = objTmp.GetComponent<Rigidbody>();
                            gowu.SetRigidbody(rb);
                            gowu.SetInstance(objTmp);
                        }
                    }
                }
                else if(gow_arr[i].GetMode() == (int)GameObjectWrapperUnity.Mode.INSTANTIATE_REQUEST) {
                    //Local or network object got set
                }
                else if(gow_arr[i].GetMode() == (int)Gun.Event.DESTROYED) {
                    // The first player character with the event's player id is taken out of the
                    // live map, and its name is unregistered when the marker has a wrapper. The
                    // instance is then destroyed, and RemoveDestroyedObjectFromScene repeats the
                    // lookup through the marker.
                    Dictionary<int, GameObjectWrapper>.KeyCollection gowuKeys = null;
                    GameObjectWrapperUnity gowuTmp = null;
                    Dictionary<int, GameObjectWrapper> gowuTmpList = new Dictionary<int, GameObjectWrapper>(GetGOM().GetGameObjects());
                    gowuKeys = gowuTmpList.Keys;
                    //loop through game objects to find players game object w/ the same playerId
                    foreach(int gowuKeyIt in gowuKeys) {
                        gowuTmp = (GameObjectWrapperUnity) gowuTmpList[gowuKeyIt];
                        if(gowuTmp.GetPlayerId() == gow_arr[i].GetPlayerId() && gowuTmp.GetTypeId() == (int)GameObjectWrapperUnityTypeId.PLAYER_CHAR) {
                            GameObject g = gowuTmp.GetInstance();
                            gowuTmpList.Remove(gowuKeyIt);
                            GetGOM().GetGameObjects().Remove(gowuKeyIt);
                            GameObjectMarkerUnity gomu = g.GetComponent<GameObjectMarkerUnity>();
                            if(gomu != null && gomu.gowu != null) {
                                GetGOM().GetNameToGameObjectId().Remove(gomu.objName);
                            }
                            Destroy(g);
                            this.RemoveDestroyedObjectFromScene(g);
                            break;
                        }
                    }
                }
                else if(gow_arr[i].GetMode() == (int)Gun.Event.FIRED) {

                }
                else if(gow_arr[i].GetMode() == (int) GameObjectWrapperUnity.Mode.DELETE) {

                }
                else if(gow_arr[i].GetMode() == (int) Gun.Event.HIT) {
                    // The event's X position, truncated to int, is passed to Hit together with the
                    // event's player id. ReportHit then compares the Hit's shooter and target ids
                    // with this client's id.
                    Hit h = new Hit(
                        gow_arr[i].GetPlayerId(),
                        (int)gow_arr[i].GetX()
                    );
                    this.ReportHit(h);
                }
                else if(gow_arr[i].GetMode() == (int)Gun.Event.DEAD) {
                    // For this client's own id, action is paused and the method returns at once.
                    // The remaining snapshot entries, the timestamp update and the rest of the
                    // frame are skipped, and the inbound map has already been cleared.
                    if(this.playerId == gow_arr[i].GetPlayerId()) {
                        this.pauseGameAction = true;
                        return;
                    }
                    else {
                        /*
                        Find Player object in game and destroy
                        */
                        Dictionary<int, GameObjectWrapper> gameObjectsTmpList = new Dictionary<int, GameObjectWrapper>(GetGOM().GetGameObjects());
                        Dictionary<int, GameObjectWrapper>.KeyCollection gameObjectKeys = gameObjectsTmpList.Keys;
                        foreach(int gameObjectKeyIt in gameObjectKeys) {
                            GameObjectWrapperUnity gowuTmp = (GameObjectWrapperUnity) gameObjectsTmpList[gameObjectKeyIt];
                            if(gowuTmp.GetPlayerId() == gow_arr[i].GetPlayerId() && gow_arr[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.DEAD) {
                                GameObject g = gowuTmp.GetInstance();
                                Destroy(g);
                                this.RemoveDestroyedObjectFromScene(g);
                            }
                        }
                        gameObjectsTmpList = new Dictionary<int, GameObjectWrapper>(GetGOM().GetNetworkGameObjects());
                        gameObjectKeys = gameObjectsTmpList.Keys;
                        foreach(int gameObjectKeyIt in gameObjectKeys) {
                            GameObjectWrapperUnity gowuTmp = (GameObjectWrapperUnity) gameObjectsTmpList[gameObjectKeyIt];
                            if(gowuTmp.GetPlayerId() == gow_arr[i].GetPlayerId() && gow_arr[i].GetTypeId() == (int)GameObjectWrapperUnityTypeId.DEAD) {
                                GameObject g = gowuTmp.GetInstance();
                                Destroy(g);
                                this.RemoveDestroyedObjectFromScene(g);
                            }
                        }
                    }
                }

                // Only entries that passed the filter count toward the highest timestamp.
                if(gow_arr[i].GetLastSerTimeStamp() > max_time_stamp) {
                    max_time_stamp = gow_arr[i].GetLastSerTimeStamp();
                }
            }
        }
        if(max_time_stamp > this.lastProcessedSerTimeStamp) {
            this.lastProcessedSerTimeStamp = max_time_stamp;
        }

        //Send this players position and rotation
        gowu = GetPCU();
        // The local character's current transform is written into its wrapper under a lock on the
        // instance.
        if(gowu != null) {
            playerCharGO = gowu.GetInstance();
            if(playerCharGO != null) {
                lock(playerCharGO) {
                    gowu.SetX(playerCharGO.transform.position.x);
                    gowu.SetY(playerCharGO.transform.position.y);
                    gowu.SetZ(playerCharGO.transform.position.z);

                    gowu.SetRotW(playerCharGO.transform.rotation.w);
                    gowu.SetRotX(playerCharGO.transform.rotation.x);
                    gowu.SetRotY(playerCharGO.transform.rotation.y);
                    gowu.SetRotZ(playerCharGO.transform.rotation.z);
                }
            }
        }
        //Find and update network player positions and rotations
        foreach(GameObjectWrapper it in gom.GetNetworkGameObjects().Values) {
            // Wrappers in the network map are refreshed from their instances in the same way,
            // iterating over the live map rather than a copy.
            gowu = (GameObjectWrapperUnity) it;
            if(gowu != null) {
                playerCharGO = gowu.GetInstance();
                if(playerCharGO != null) {
                    lock(playerCharGO) {
                        gowu.SetX(playerCharGO.transform.position.x);
                        gowu.SetY(playerCharGO.transform.position.y);
                        gowu.SetZ(playerCharGO.transform.position.z);

                        gowu.SetRotW(playerCharGO.transform.rotation.w);
                        gowu.SetRotX(playerCharGO.transform.rotation.x);
                        gowu.SetRotY(playerCharGO.transform.rotation.y);
                        gowu.SetRotZ(playerCharGO.transform.rotation.z);
                    }
                }
            }
        }

        // Falling starts as soon as the player is above floor. Each frame y drops by (velocityDown
        // + timer value) × deltaTime and is clamped at floor. For example, at y 0.1 with floor
        // -0.9, velocityDown 5, a timer value of 0 and deltaTime 0.02, y becomes 0.0.
        if(this.playerCharGowu != null) {
            playerCharGO = this.playerCharGowu.GetInstance();
            if(playerCharGO != null) {
                if(playerCharGO.transform.position.y > this.floor && !this.sprenGravity.started) {
                    this.sprenGravity.StartTime(0);
                }
                if(this.sprenGravity.started) {
                    this.sprenGravity.UpdateTime(Time.deltaTime);
                    pos = playerCharGO.transform.position;
                    pos.y -= (this.velocityDown + this.sprenGravity.GetVal()) * Time.deltaTime;
                    if(pos.y <= this.floor) {
                        pos.y = this.floor;
                        this.sprenGravity.Stop();
                    }
                    playerCharGO.transform.position = pos;
                }

                // J or the Jump button starts a boost only when none is running. Gravity keeps
                // acting in the same frame, since both steps adjust the same position.
                if(Input.GetKeyDown(KeyCode.J) || Input.GetButtonDown("Jump")) {
                    if(!this.sprenBoost.started) {
                        this.sprenBoost.StartTime(0);
                    }
                }
                if(this.sprenBoost.started) {
                    this.sprenBoost.UpdateTime(Time.deltaTime);
                    pos = playerCharGO.transform.position;
                    // The lift is (velocityBoost − timer value) × deltaTime. For example, 50 with
                    // a value of 10 and deltaTime 0.02 lifts the player by 0.8, and the boost
                    // stops once the value reaches 50.
                    float vel_mod = this.velocityBoost - this.sprenBoost.GetVal();
                    if(vel_mod <= 0) {
                        vel_mod = 0;
                        this.sprenBoost.Stop();
                    }
                    pos.y += vel_mod * Time.deltaTime;
                    playerCharGO.transform.position = pos;
                }
            }
        }

        // A hit turns the HUD image red, fills it, and starts the flash timer. The image goes back
        // to white and the timer stops on the first frame its index changes.
        if(this.isHit && !this.sprenRedFlash.started) {
            this.sprenRedFlash.StartTime(0);
            this.prevIndexHit = this.sprenRedFlash.index;
            this.isHit = false;
            this.menuHudImage.color = Color.red;
            this.menuHudImage.fillCenter = true;
        }
        if(this.sprenRedFlash.started) {
            this.sprenRedFlash.UpdateTime(Time.deltaTime);
            if(this.prevIndexHit != this.sprenRedFlash.index) {
                this.prevIndexHit = this.sprenRedFlash.index;
                this.sprenRedFlash.Stop();
                this.menuHudImage.color = Color.white;
                this.menuHudImage.fillCenter = false;
            }
        }

        // Regeneration adds incAmount, cast to int, when the timer starts, so a fractional amount
        // below 1 adds nothing. Another step can start only after the timer's index changes and it
        // stops.
        if(this.health < MAX_HEALTH && !this.sprenRegen.started) {
            this.sprenRegen.StartTime(0);
            this.prevIndexRegen = this.sprenRegen.index;
            this.health += (int) this.sprenRegen.incAmount;
        }
        if(this.sprenRegen.started) {
            this.sprenRegen.UpdateTime(Time.deltaTime);
            if(this.prevIndexRegen != this.sprenRegen.index) {
                this.prevIndexRegen = this.sprenRegen.index;
                this.sprenRegen.Stop();
            }
        }

        // The score is left-padded with zeros to at least four digits. For example, 42 shows as
        // 0042 and 12345 stays as is.
        string final_score_string = ""+this.score;
        int final_score_length = final_score_string.Length;
        if(final_score_length < 4) {
            for(int i = 0; i < (4-final_score_length); i++) {
                final_score_string = "0" + final_score_string;
            }
        }
        this.menuHudScore.text = final_score_string;
        this.menuHudHealth.text = ""+this.health;
        this.menuHudRoomId.text = ""+this.dunGenSeed;
        this.menuHudPlayerId.text = ""+this.playerId;

        // R logs a report from the manager handler, and E switches quitting to the plain Stop.
        if(Input.GetKeyUp(KeyCode.R)) {
            Utils.wr("GameObjectManager Report:");
            this.hgomUnity.Report();
        }

        if(Input.GetKeyUp(KeyCode.E)) {
            Utils.wr("IgnoreSafeClose: true");
            this.ignoreSafeClose = true;
        }

        // Death only pauses action here. The check near the top of the next frame then moves to
        // game over.
        if(this.isDead) {
            this.pauseGameAction = true;
        }
    }
    //---------- END MONOB ----------
    //GAME functions
    public void ReportHit(Hit h) {
        // A single hit can count for both sides. If this client is the shooter, the score rises by
        // ONE_HIT_VALUE. If it is the target, health drops by ONE_HIT_DAMAGE but never below 0;
        // with a damage of 25, for example, 10 health becomes 0. Neither isHit nor isDead is set
        // here.
        if(h.playerIdShooting == this.playerId) {
            this.score += Hit.ONE_HIT_VALUE;
        }
        if(h.playerIdShot == this.playerId) {
            if(this.health - Hit.ONE_HIT_DAMAGE < 0) {
                this.health = 0;
            }
            else {
                this.health = this.health - Hit.ONE_HIT_DAMAGE;
            }
        }
    }
    private void SetPauseGameAction(bool b) {
        this.pauseGameAction = b;
    }
    private void PauseGameAction() {
        this.pauseGameAction = true;
    }
    private void UnpauseGameAction() {
        this.pauseGameAction = false;
    }
    /// <summary>
    /// SetBulletHits replaces the list by reference. The menu and error states later swap in a
    /// fresh list, so a caller holding the old list no longer sees new hits.
    /// </summary>
    public List<Hit> GetBulletHits()
    {
        return this.bulletHits;
    }
    public void SetBulletHits(List<Hit> hits)
    {
        this.bulletHits = hits;
    }
    /// <summary>
    /// Requires Start to have created the list.
    /// </summary>
    public void AppendBulletHit(Hit hit)
    {
        this.bulletHits.Add(hit);
    }
    //---------- START MAIN FUCTIONS ----------
    public void ChangeStateMainMenu() {
        Utils.wr("ChangeStateMainMenu");
        this.ChangeState(GameState.STATE_MENU_NEW_GAME);
    }
    public void ChangeStateGameOver() {
        Utils.wr("ChangeStateGameOver");
        this.ChangeState(GameState.STATE_MENU_GAME_OVER);
    }
    /// <summary>
    /// For a state other than the current one, this cleans up the old state, records it as
    /// gameStatePrev and resets the state timer. The matching branch then sets flags and canvases
    /// and stores the new state. Asking for the current state does nothing, so the new-game menu is
    /// not rebuilt while it is already showing.
    /// </summary>
    public void ChangeState(GameState changeState) {
        Utils.wr("ChangeState: "+changeState.ToString());
        if(this.gameStateCurrent == changeState) {
            return;
        }
        this.CleanUpState(this.gameStateCurrent);
        this.gameStatePrev = this.gameStateCurrent;
        this.gameStateCurrentTotalTime = 0.0f;

        if(changeState == GameState.STATE_NONE) {
            this.gameStateCurrent = GameState.STATE_NONE;
        }
        else if(changeState == GameState.STATE_LOADING) {
            // Pauses action and hides every canvas while nothing is connected.
            this.isNetworkConnected = false;
            this.pauseGameAction = true;
            this.isHit = false;
            this.isDead = false;

            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuHud.gameObject.SetActive(false);

            this.gameStateCurrent = GameState.STATE_LOADING;
        }
        else if(changeState == GameState.STATE_DUN_GEN_SEED) {
            // A new client is created and started on every entry, with the shared debug, manager
            // and comm handlers attached before Start. The 10 second timeout in Update leaves this
            // state if it is still waiting.
            this.eds3client = new Eds3Client(this.host, this.port);
            this.eds3client.SetHandleDebugOut(this.hdoUnity);
            this.eds3client.SetHandleGameObjectManager(this.hgomUnity);
            this.eds3client.SetCommHandler(this.heccUnity);
            this.eds3client.SetDebugOn(this.clientDebugOn);

            this.eds3client.Start();
            this.isNetworkConnected = true;
            this.pauseGameAction = false;
            this.isHit = false;
            this.isDead = false;

            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(true);
            this.menuHud.gameObject.SetActive(false);

            this.gameStateCurrent = GameState.STATE_DUN_GEN_SEED;
        }
        else if(changeState == GameState.STATE_SPAWN_ID) {
            // Only swaps canvases, and the connecting canvas stays up.
            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(true);
            this.menuHud.gameObject.SetActive(false);
            
            this.gameStateCurrent = GameState.STATE_SPAWN_ID;
        }
        else if(changeState == GameState.STATE_IN_GAME) {
            // Shows only the HUD. Update runs its in-game part from the frame this state is
            // reached, including the current frame when the change came from the queue.
            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuHud.gameObject.SetActive(true);

            this.gameStateCurrent = GameState.STATE_IN_GAME;
        }
        else if(changeState == GameState.STATE_MENU_GAME_OVER) {
            // Stops the client with SafeStop and resets health to MAX_HEALTH - 25 (75 with the
            // default 100), score, flags, lists and timers. Action is left unpaused. Replacing
            // messageQueue drops any queued messages, and when this runs inside Update's drain the
            // loop ends on the new, empty list.
            if(this.eds3client != null) {
                this.eds3client.SafeStop();
                this.eds3client = null;
            }
            this.health = MAX_HEALTH - 25;
            this.score = 0;
            this.isNetworkConnected = false;
            this.isHit = false;
            this.isDead = false;
            this.pauseGameAction = false;

            this.messageQueue = new List<MethodMessageWrapper>();
            this.bulletHits = new List<Hit>();
            this.prevBullets = new List<int>();

            this.sprenGravity.Stop();
            this.sprenBoost.Stop();
            this.sprenRedFlash.Stop();
            this.menuHudImage.color = Color.white;
            this.menuHudImage.fillCenter = false;
            this.sprenRegen.Stop();

            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(true);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuHud.gameObject.SetActive(false);

            this.gameStateCurrent = GameState.STATE_MENU_GAME_OVER;
        }
        else if(changeState == GameState.STATE_MENU_NEW_GAME) {
            // Destroys every Marine-tagged object that has another player's id and is not a player
            // character, reading each one's marker. The local character stays.
            GameObject[] marines = GameObject.FindGameObjectsWithTag("Marine");
            GameObjectMarkerUnity gomu = null;
            GameObjectWrapperUnity gowu = null;
            foreach(GameObject g in marines) {
                gomu = g.GetComponent<GameObjectMarkerUnity>();
                gowu = gomu.gowu;
                Utils.wr("PlayerId: "+gowu.GetPlayerId()+" LocalPlayerId: "+playerId);
                if(gowu.GetPlayerId() != this.playerId && !gowu.GetIsPlayerCharacter()) {
                    Destroy(g);
                    this.RemoveDestroyedObjectFromScene(g);
                }
            }

            // After the same resets as game over, action is paused, the manager handler is
            // replaced, the arena is rebuilt and the camera moves to the menu pose.
            if(this.eds3client != null) {
                this.eds3client.SafeStop();
                this.eds3client = null;
            }
            this.health = MAX_HEALTH - 25;
            this.score = 0;
            this.isNetworkConnected = false;
            this.isHit = false;
            this.isDead = false;
            this.pauseGameAction = true;

            this.messageQueue = new List<MethodMessageWrapper>();
            this.bulletHits = new List<Hit>();
            this.prevBullets = new List<int>();

            // The next client created on entering STATE_DUN_GEN_SEED receives this handler.
            this.hgomUnity = new HandleGameObjectManagerUnity(this);

            this.sprenGravity.Stop();
            this.sprenBoost.Stop();
            this.sprenRedFlash.Stop();
            this.menuHudImage.color = Color.white;
            this.menuHudImage.fillCenter = false;
            this.sprenRegen.Stop();

            this.menuNewGame.gameObject.SetActive(true);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(false);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuHud.gameObject.SetActive(false);

            this.AddArenaToScene();

            this.cameraMain.transform.position = this.menuCameraPosition;
            this.cameraMain.transform.rotation = Quaternion.Euler(this.menuCameraRotation);

            this.gameStateCurrent = GameState.STATE_MENU_NEW_GAME;
        }
        else if(changeState == GameState.STATE_NETWORK_ERROR) {
            // Uses Stop rather than SafeStop on the client. Otherwise it resets as game over does
            // and shows the error canvas.
            if(this.eds3client != null) {
                this.eds3client.Stop();
                this.eds3client = null;
            }
            this.health = MAX_HEALTH - 25;
            this.score = 0;
            this.isNetworkConnected = false;
            this.isHit = false;
            this.isDead = false;
            this.pauseGameAction = false;

            this.messageQueue = new List<MethodMessageWrapper>();
            this.bulletHits = new List<Hit>();
            this.prevBullets = new List<int>();

            this.sprenGravity.Stop();
            this.sprenBoost.Stop();
            this.sprenRedFlash.Stop();
            this.menuHudImage.color = Color.white;
            this.menuHudImage.fillCenter = false;
            this.sprenRegen.Stop();

            this.menuNewGame.gameObject.SetActive(false);
            this.menuGameOver.gameObject.SetActive(false);
            this.menuNetworkError.gameObject.SetActive(true);
            this.menuConnecting.gameObject.SetActive(false);
            this.menuHud.gameObject.SetActive(false);

            this.gameStateCurrent = GameState.STATE_NETWORK_ERROR;
        }
    }
    /// <summary>
    /// Called by ChangeState with the state being left, before gameStatePrev and the timer change.
    /// </summary>
    public void CleanUpState(GameState cleanState) {
        if(cleanState == GameState.STATE_NONE) {
            
        }
        else if(cleanState == GameState.STATE_LOADING) {
            
        }
        else if(cleanState == GameState.STATE_DUN_GEN_SEED) {
            
        }
        else if(cleanState == GameState.STATE_SPAWN_ID) {
            
        }
        else if(cleanState == GameState.STATE_MENU_GAME_OVER) {
            
        }
        else if(cleanState == GameState.STATE_MENU_NEW_GAME) {
            
        }
    }

    /// <summary>
    /// Null messages are ignored. Others wait in order for the drain at the top of the next Update.
    /// </summary>
    public void AddMessage(MethodMessageWrapper mmw) {
        if(mmw == null) {
            return;
        }
        this.messageQueue.Add(mmw);
    }
    /// <summary>
    /// Dispatches by exact name string, and unknown names are ignored. Bullet and state messages
    /// pass their args array through unchanged.
    /// </summary>
    private void HandleMessage(MethodMessageWrapper mmw) {
        if(mmw == null) {
            return;
        }

        if(mmw.name == "AddArenaToScene") {
            this.AddArenaToScene();
        }
        else if(mmw.name == "AddPlayerCharToScene") {
            this.AddPlayerCharToScene();
        }
        else if(mmw.name == "AddBulletToScene") {
            this.AddBulletToScene(mmw.args);
        }
        else if(mmw.name == "AddBulletToSceneNetwork") {
            this.AddBulletToSceneNetwork(mmw.args);
        }
        else if(mmw.name == "ChangeState") {
            this.MessageDrivenChangeState(mmw.args);
        }
        
    }
    private void MessageDrivenChangeState(object[] args)
    {
        // args[0] must hold a boxed int. Values without a branch here, such as STATE_TITLE,
        // STATE_SETTINGS or anything out of range, are ignored.
        int state = (int)args[0];
        if(state == (int)GameState.STATE_MENU_NEW_GAME) {
            this.ChangeState(GameState.STATE_MENU_NEW_GAME);
        }
        else if(state == (int)GameState.STATE_DUN_GEN_SEED) {
            this.ChangeState(GameState.STATE_DUN_GEN_SEED);
        }
        else if(state == (int)GameState.STATE_SPAWN_ID) {
            this.ChangeState(GameState.STATE_SPAWN_ID);
        }
        else if(state == (int)GameState.STATE_IN_GAME) {
            this.ChangeState(GameState.STATE_IN_GAME);
        }
        else if(state == (int)GameState.STATE_MENU_GAME_OVER) {
            this.ChangeState(GameState.STATE_MENU_GAME_OVER);
        }
        else if(state == (int)GameState.STATE_NONE) {
            this.ChangeState(GameState.STATE_NONE);
        }
        else if(state == (int)GameState.STATE_LOADING) {
            this.ChangeState(GameState.STATE_LOADING);
        }
        else if(state == (int)GameState.STATE_NETWORK_ERROR) {
            this.ChangeState(GameState.STATE_NETWORK_ERROR);
        }
    }
    /// <summary>
    /// Stops Update first, then stops the client with SafeStop. If the E key set ignoreSafeClose,
    /// Stop is used instead.
    /// </summary>
    void OnApplicationQuit() {
        Utils.wr("OnApplicationQuit called after "+Time.time+" seconds");
        this.running = false;
        if(this.eds3client != null) {
            Utils.wr("Stopping...: "+this.ignoreSafeClose);
            if(this.ignoreSafeClose) {
                this.eds3client.Stop();
            }
            else {
                this.eds3client.SafeStop();
            }
        }
    }
    /// <summary>
    /// Forwards Unity's pause flag to the client, if one exists.
    /// </summary>
    void OnApplicationPause(bool b) {
        Utils.wr("OnApplicationPause called after "+Time.time+" seconds, with val: "+b);
        if(this.eds3client != null) {
            this.eds3client.SetPaused(b);
        }
    }

    /// <summary>
    /// Static views of the shared Utils switches.
    /// </summary>
    public static bool IsNetworkingOn() {
        return Utils.NETWORKING_ON;
    }
    public static bool IsLoggingOn() {
        return Utils.LOGGING_ON;
    }

    /// <summary>
    /// Goes through the current manager handler, so the result changes after the new-game menu
    /// replaces hgomUnity.
    /// </summary>
    public GameObjectManager GetGOM() {
        return this.hgomUnity.GetGameObjectManager();
    }
    public GameObjectWrapper GetPC() {
        return this.hgomUnity.GetPlayerChar();
    }
    public GameObjectWrapperUnity GetPCU() {
        return this.hgomUnity.GetPlayerCharUnity();
    }
    /// <summary>
    /// Requires AddArenaToScene to have placed the spawn points. Player ids map to spawn children
    /// by id minus one: id 3 with five children uses child 2, while an id of 1 or less, or one past
    /// the child count, uses child 0.
    /// </summary>
    public void AddPlayerCharToScene() {
        Transform spawnPoint = null;
        GameObject playerObject = null;
        Rigidbody rb = null;
        if(this.playerId-1 < spawnPointsGowu.GetInstance().transform.childCount && this.playerId-1 > 0) {
            spawnPoint = spawnPointsGowu.GetInstance().transform.GetChild(this.playerId-1);
        }
        else {
            spawnPoint = spawnPointsGowu.GetInstance().transform.GetChild(0);
        }
        // Any earlier instance is destroyed before a new one is made, so respawning replaces the
        // local character.
        this.playerCharGowu.SetPlayerId(this.playerId);
        playerObject = this.playerCharGowu.GetInstance();
        if(playerObject != null) {
            Destroy(playerObject);
        }
        // Registered through SetPlayerChar rather than as a plain or network object.
        playerObject = this.AddGameObjectToScene(this.playerCharGowu, true, this.playerCharLabel, true);
        GameObjectMarkerUnity gomu = playerObject.AddComponent<GameObjectMarkerUnity>();
        gomu.gowu = this.playerCharGowu;
        gomu.objName = this.playerCharLabel;
        // Only x and z come from the spawn point. y is DEFAULT_Y, which sits above the default
        // floor, so gravity starts on the next in-game frame.
        playerObject.transform.position = new Vector3(spawnPoint.position.x, DEFAULT_Y, spawnPoint.position.z);

        rb = playerObject.GetComponent<Rigidbody>();
        if(rb == null) {
            Utils.wr("Player character missing its Rigidbody component.");
            Application.Quit();
        }
        else {
            this.playerCharGowu.SetRigidbody(rb);
        }

        // Application.Quit does not return from this method, so the lookups below still run when a
        // component is missing.
        this.cameraMountTransform = playerObject.transform.Find(this.playerCharCameraMountName);
        if(this.cameraMountTransform == null) {
            Utils.wr("Could not find camera mount transform, exiting...");
            Application.Quit();
        }
        else {
            this.cameraMount = this.cameraMountTransform.gameObject;
        }
        this.playerCharPlayerControllerScript = playerObject.GetComponent<PlayerController>();
        this.playerCharPlayerControllerScript.SetMainCntrl(this);
        if(this.playerCharPlayerControllerScript != null) {
            this.playerCharPlayerControllerScript.isPlayerChar = true;
        }
        else {
            Utils.wr("Player controller script missing...");
            Application.Quit();
        }
        // The local gun gets the bullet prefab, this controller and the player id, and is marked
        // as the player's own.
        this.playerCharGunScript = playerObject.GetComponentInChildren<Gun>();
        if(this.playerCharGunScript != null) {
            this.playerCharGunScript.isPlayerChar = true;
            this.playerCharGunScript.bulletPrefab = this.bulletPrefab;
            this.playerCharGunScript.SetMainCntrl(this);
            this.playerCharGunScript.playerId = this.playerId;
        }
        else {
            Utils.wr("Player gun script missing...");
            Application.Quit();
        }
        // The main camera takes the mount's pose and then becomes its child, so it follows the
        // player from here on.
        this.cameraMain.transform.position = this.cameraMount.transform.position;
        this.cameraMain.transform.rotation = this.cameraMount.transform.rotation;
        this.cameraMain.transform.SetParent(this.cameraMount.transform);
        
        // The instance is stored on the wrapper, and the wrapper is then handed to the manager
        // handler as the player character.
        this.playerCharGowu.SetInstance(playerObject);
        
        this.hgomUnity.SetPlayerChar(this.playerCharGowu);
    }
    /// <summary>
    /// Does nothing without an arena wrapper. Otherwise it stamps the player id on the arena and
    /// spawn point wrappers, destroys their earlier instances, and registers and instantiates both
    /// again. Each Destroyer under the arena gets a reference back to this controller.
    /// </summary>
    public void AddArenaToScene() {
        GameObject tmpObj = null;
        if(this.arenaGowu == null) {
            return;
        }
        this.arenaGowu.SetPlayerId(this.playerId);
        tmpObj = this.arenaGowu.GetInstance();
        if(tmpObj != null) {
            Destroy(tmpObj);
        }
        tmpObj = this.AddGameObjectToScene(this.arenaGowu, false, this.arenaLabel);
        this.arenaGowu.SetInstance(tmpObj);
        Destroyer[] destroyers = this.arenaGowu.GetInstance().GetComponentsInChildren<Destroyer>();
        if(destroyers != null) {
            for(int i = 0; i < destroyers.Length; i++) {
                destroyers[i].SetMainCntrl(this);
            }
        }

        this.spawnPointsGowu.SetPlayerId(this.playerId);
        tmpObj = this.spawnPointsGowu.GetInstance();
        if(tmpObj != null) {
            Destroy(tmpObj);
        }
        tmpObj = this.AddGameObjectToScene(this.spawnPointsGowu, false, this.spawnPointsLabel);
        this.spawnPointsGowu.SetInstance(tmpObj);
    }
    /// <summary>
    /// Destroys only the arena instance, leaving the spawn points and the manager registration as
    /// they are.
    /// </summary>
    public void RemoveArenaFromScene() {
        GameObject tmpObj = null;
        if(this.arenaGowu == null) {
            return;
        }
        tmpObj = this.arenaGowu.GetInstance();
        if(tmpObj != null) {
            Destroy(tmpObj);
        }
    }
    /// <summary>
    /// args must hold, in order and with these types: the GameObject to wrap, the live instance,
    /// the network flag, the player id, the marker and an int. The first is wrapped, and the second
    /// is stored as the instance.
    /// </summary>
    public void AddBulletToScene(object[] args) {
        GameObject go = (GameObject) args[0];
        GameObject go2 = (GameObject) args[1];
        bool isNetworkObject = (bool) args[2];
        int playerId = (int) args[3];
        GameObjectMarkerUnity gomu = (GameObjectMarkerUnity) args[4];
        int bulletId = (int) args[5];

        GameObjectWrapperUnity gowu = new GameObjectWrapperUnity(go, isNetworkObject, playerId);
        gomu.gowu = gowu;
        gowu.SetMode(
            GameObjectWrapperDefault.Mode2Int(
                GameObjectWrapperDefault.GameObjectWrapperMode.MOVE
            )
        );
        gowu.SetTypeId((int)GameObjectWrapperUnityTypeId.PROJECTILE);
        gowu.SetPlayerId(playerId);

        // The id is the wrapper's hash code plus a random offset between -100000 and 100000
        // truncated to int. The sum wraps on overflow, since C# int addition is unchecked by
        // default.
        gowu.SetId(gowu.GetHashCode()+(int)UnityEngine.Random.Range(-100000f, 100000f));

        // For example, player 2 and id 555 give the name Npc_Projectile_2_555.
        string go_name = "Npc_"+this.bulletLabel+"_"+playerId+"_"+gowu.GetId();
        gomu.objName = go_name;
        // Registers without instantiating anything, because the live object arrives in args.
        this.AddInstantiatedGameObjectToScene(gowu, isNetworkObject, go_name, false);
        gowu.SetInstance(go2);

        gunShot.Play();
    }
    /// <summary>
    /// Same steps as AddBulletToScene, except that the registered name starts with Pc_.
    /// </summary>
    public void AddBulletToSceneNetwork(object[] args) {
        GameObject go = (GameObject) args[0];
        GameObject go2 = (GameObject) args[1];
        bool isNetworkObject = (bool) args[2];
        int playerId = (int) args[3];
        GameObjectMarkerUnity gomu = (GameObjectMarkerUnity) args[4];
        int bulletId = (int) args[5];

        GameObjectWrapperUnity gowu = new GameObjectWrapperUnity(go, isNetworkObject, playerId);
        gomu.gowu = gowu;
        gomu.objName = this.name;
        gowu.SetMode(
            GameObjectWrapperDefault.Mode2Int(
                GameObjectWrapperDefault.GameObjectWrapperMode.MOVE
            )
        );
        gowu.SetTypeId((int)GameObjectWrapperUnityTypeId.PROJECTILE);
        gowu.SetPlayerId(playerId);

        gowu.SetId(gowu.GetHashCode()+(int)UnityEngine.Random.Range(-100000f, 100000f));

        string go_name = "Pc_"+this.bulletLabel+"_"+playerId+"_"+gowu.GetId();
        gomu.objName = go_name;
        this.AddInstantiatedGameObjectToScene(gowu, isNetworkObject, go_name, false);
        gowu.SetInstance(go2);

        gunShot.Play();
    }
    public void Report() {
        this.hgomUnity.Report();
    }
    /// <summary>
    /// Null and unmarked objects are ignored. Otherwise the name is unregistered and the id is
    /// removed from the network or plain map, chosen by the wrapper's network flag. Unity defers
    /// Destroy to the end of the frame, so callers that destroy first can still read the marker
    /// here.
    /// </summary>
    public void RemoveDestroyedObjectFromScene(GameObject go) {
        //Find GameObjectMarkerUnity, then get GameObjectWrapperUnity
        //Remove objName from nameToGameObjectId and the id from gameObjects or networkGameObjects
        if(go == null) {
            return;
        }
        GameObjectMarkerUnity gomu = go.GetComponent<GameObjectMarkerUnity>();
        if(gomu != null && gomu.gowu != null) {
            this.GetGOM().GetNameToGameObjectId().Remove(gomu.objName);
            if(gomu.gowu.GetIsNetworkObject()) {
                this.GetGOM().GetNetworkGameObjects().Remove(gomu.gowu.GetId());
            }
            else {
                this.GetGOM().GetGameObjects().Remove(gomu.gowu.GetId());
            }
        }
    }
    /// <summary>
    /// Convenience overloads that default to a non-network object that is not a player character.
    /// </summary>
    public void AddInstantiatedGameObjectToScene(GameObjectWrapperUnity gowu, string name) {
        //this play char is not a network object
        this.AddInstantiatedGameObjectToScene(gowu, false, name, false);
    }
    public void AddInstantiatedGameObjectToScene(GameObjectWrapperUnity gowu, bool isNetwork, string name) {
        this.AddInstantiatedGameObjectToScene(gowu, isNetwork, name, false);
    }
    /// <summary>
    /// Registers an instance that already exists. Plain objects are added with the isNetwork flag,
    /// and player characters go through SetPlayerChar. Either way the name is mapped to the wrapper
    /// id, and a log line records the entry.
    /// </summary>
    public void AddInstantiatedGameObjectToScene(GameObjectWrapperUnity gowu, bool isNetwork, string name, bool isPlayerChar) {
        GameObjectManager gom = this.GetGOM();
        if(isPlayerChar == false) {
            gom.AddGameObject(gowu, isNetwork);
            gom.RegisterGameObjectName(name, gowu.GetId());
        }
        else {
            gom.SetPlayerChar(gowu);
            gom.RegisterGameObjectName(name, gowu.GetId());
        }
        Utils.wr(
            "Adding object to scene: "+
            "Id: "+gowu.GetId()+
            " PlayerId: "+gowu.GetPlayerId()+
            " Mode: "+gowu.GetMode()+
            "  Name: "+name+
            " IsNetwork: "+isNetwork+
            " IsPlayerChar: "+isPlayerChar
        );
    }
    public GameObject AddGameObjectToScene(GameObjectWrapperUnity gowu, string name) {
        //this plar char is not a network object
        return this.AddGameObjectToScene(gowu, false, name, false);
    }
    public GameObject AddGameObjectToScene(GameObjectWrapperUnity gowu, bool isNetwork, string name) {
        return this.AddGameObjectToScene(gowu, isNetwork, name, false);
    }
    /// <summary>
    /// Performs the same registration, then instantiates the wrapper's prefab and returns the copy.
    /// The caller must store the copy on the wrapper with SetInstance.
    /// </summary>
    public GameObject AddGameObjectToScene(GameObjectWrapperUnity gowu, bool isNetwork, string name, bool isPlayerChar) {
        GameObjectManager gom = this.GetGOM();
        if(isPlayerChar == false) {
            gom.AddGameObject(gowu, isNetwork);
            gom.RegisterGameObjectName(name, gowu.GetId());
        }
        else {
            gom.SetPlayerChar(gowu);
            gom.RegisterGameObjectName(name, gowu.GetId());
        }
        Utils.wr(
            "Adding object to scene: "+
            "Id: "+gowu.GetId()+
            " PlayerId: "+gowu.GetPlayerId()+
            " Mode: "+gowu.GetMode()+
            "  Name: "+name+
            " IsNetwork: "+isNetwork+
            " IsPlayerChar: "+isPlayerChar
        );
        return Instantiate(gowu.GetGO());
    }

    /// <summary>
    /// Null before the first connect and after any game-over, new-game or error state drops the
    /// client.
    /// </summary>
    public Eds3Client GetEds3Client() {
        return this.eds3client;
    }
    //---------- END MAIN FUCTIONS  ----------
}
