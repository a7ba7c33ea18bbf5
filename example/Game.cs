// The host's part: builds the scene that Unity would load for the game, takes typed words as input, and runs its
// frames on the Unity stand-in (stubs/UnityEngine). Tests build the same scene through it.
using System;
using UnityEngine;
using UnityEngine.UI;

public class Game {
    /// <summary>
    /// Step releases a held key on the first frame that starts with heldFor at or above this. With
    /// dt 0.1 after Type, Step one sees 0, Step two sees 0.1, and Step three sees 0.2 and releases
    /// the key before the world runs, so two world frames see it.
    /// </summary>
    public const float KEY_HOLD_SECONDS = 0.2f;

    public World world;
    public MainCntrl mainCntrl;
    public MenuNewGame menuNewGame;
    public MenuGameOver menuGameOver;
    public MenuNetworkError menuNetworkError;

    /// <summary>
    /// Names the entry that Hold put into world.held or world.axes, which Step removes once heldFor
    /// reaches KEY_HOLD_SECONDS; null while nothing is held.
    /// </summary>
    string heldKey = null;
    float heldFor = 0f;
    /// <summary>
    /// Screen's text always begins with [screen], so the first Step's text differs from this and is
    /// printed.
    /// </summary>
    string lastScreen = "";

    public Game (
        string host,
        int port
    ) {
        // The world is made first because its constructor makes it World.current, and every
        // GameObject built below registers in World.current's object list.
        this.world = new World();

        GameObject main = new GameObject("MainCntrl");
        this.mainCntrl = main.AddComponent<MainCntrl>();
        this.mainCntrl.host = host;
        this.mainCntrl.port = port;
        this.mainCntrl.debugOn = true;
        this.mainCntrl.gunShot = main.AddComponent<AudioSource>();
        this.mainCntrl.cameraMain = new GameObject("Main Camera");

        // Each prefab built here stays out of the running scene until it is cloned; only its
        // copies take part in frames.
        GameObject bullet = Prefab("Bullet", "Projectile");
        bullet.AddComponent<Rigidbody>();
        Box(bullet, new Vector3(0, 0, 0), new Vector3(0.2f, 0.2f, 0.2f));
        this.mainCntrl.bulletPrefab = bullet;

        GameObject marine = Prefab("BobbleMarine", "Marine");
        marine.AddComponent<Rigidbody>();
        Box(marine, new Vector3(0, 0.5f, 0), new Vector3(1.5f, 2f, 1.5f));
        marine.AddComponent<PlayerController>();
        Child(marine, "CameraMount", new Vector3(0, 2f, -4f));
        GameObject gunObject = Child(marine, "Gun", new Vector3(0.5f, 0.5f, 0.5f));
        Gun gun = gunObject.AddComponent<Gun>();
        gun.bulletLauncher = Child(gunObject, "BulletLauncher", new Vector3(0, 0, 0.5f));
        gun.bulletLauncherTransform = gun.bulletLauncher.transform;
        this.mainCntrl.playerCharPrefab = marine;

        GameObject arena = Prefab("Arena", "Untagged");
        // The four walls stand 150 units from the origin on each side, closing a 300 by 300 floor
        // with boxes 40 high and 1 thick.
        Wall(arena, "WallNorth", new Vector3(0, 0, 150), new Vector3(300, 40, 1));
        Wall(arena, "WallSouth", new Vector3(0, 0, -150), new Vector3(300, 40, 1));
        Wall(arena, "WallEast", new Vector3(150, 0, 0), new Vector3(1, 40, 300));
        Wall(arena, "WallWest", new Vector3(-150, 0, 0), new Vector3(1, 40, 300));
        this.mainCntrl.arenaPrefab = arena;

        // Player 1's spawn point looks at player 2's.
        GameObject spawnPoints = Prefab("SpawnPoints", "Untagged");
        Child(spawnPoints, "SpawnPoint1", new Vector3(0, 0, -20));
        // It is turned 180 degrees about y so its forward is -z, back toward SpawnPoint1 at z -20.
        Child(spawnPoints, "SpawnPoint2", new Vector3(0, 0, 20)).transform.localRotation = Quaternion.Euler(0, 180, 0);
        this.mainCntrl.spawnPointsPrefab = spawnPoints;

        // Each Menu call returns the Canvas that MainCntrl and Screen test for visibility, and
        // hands out the script on the same object. Game keeps the scripts whose buttons Type
        // presses and discards those of MenuConnecting and MenuHUD.
        this.mainCntrl.menuNewGame = Menu<MenuNewGame>("MenuNewGame", out this.menuNewGame);
        this.mainCntrl.menuConnecting = Menu<MenuConnecting>("MenuConnecting", out _);
        this.mainCntrl.menuNetworkError = Menu<MenuNetworkError>("MenuNetworkError", out this.menuNetworkError);
        this.mainCntrl.menuGameOver = Menu<MenuGameOver>("MenuGameOver", out this.menuGameOver);
        this.mainCntrl.menuHud = Menu<MenuHUD>("MenuHUD", out _);
        GameObject hud = this.mainCntrl.menuHud.gameObject;
        // Screen reads these HUD Text and Image components to print the score, health, room,
        // player and flash.
        this.mainCntrl.menuHudImage = Child(hud, "Image", new Vector3(0, 0, 0)).AddComponent<Image>();
        this.mainCntrl.menuHudScore = Child(hud, "Score", new Vector3(0, 0, 0)).AddComponent<Text>();
        this.mainCntrl.menuHudHealth = Child(hud, "Health", new Vector3(0, 0, 0)).AddComponent<Text>();
        this.mainCntrl.menuHudRoomId = Child(hud, "RoomId", new Vector3(0, 0, 0)).AddComponent<Text>();
        this.mainCntrl.menuHudPlayerId = Child(hud, "PlayerId", new Vector3(0, 0, 0)).AddComponent<Text>();
    }

    static GameObject Prefab (string name, string tag) {
        GameObject go = new GameObject(name);
        go.tag = tag;
        World.MakePrefab(go);
        return go;
    }

    /// <summary>
    /// localPosition is set after SetParent, which keeps the world position, so the value ends up
    /// relative to the parent wherever the parent sits.
    /// </summary>
    static GameObject Child (GameObject parent, string name, Vector3 localPosition) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.transform.localPosition = localPosition;
        return go;
    }

    static void Box (GameObject go, Vector3 center, Vector3 size) {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
    }

    static void Wall (GameObject arena, string name, Vector3 position, Vector3 size) {
        GameObject wall = Child(arena, name, position);
        Box(wall, new Vector3(0, 0, 0), size);
        wall.AddComponent<Destroyer>();
    }

    static Canvas Menu<T> (string name, out T script) where T : MonoBehaviour, new() {
        GameObject go = new GameObject(name);
        script = go.AddComponent<T>();
        return go.AddComponent<Canvas>();
    }

    // True while a typed key is still held down.
    public bool Busy () {
        return this.heldKey != null;
    }

    // One typed word: a key (held for KEY_HOLD_SECONDS), the showing menu's button, pause, resume or quit.
    public void Type (string word) {
        // This is set first so that objects made, destroyed or scheduled by the menu handlers
        // below land in this world.
        World.current = this.world;
        // Button words act only while their menu's object is active; "menu" tries the game-over
        // screen before the network-error one.
        if (word == "new" && Showing(this.mainCntrl.menuNewGame)) {
            this.menuNewGame.NewGame();
        } else if (word == "menu" && Showing(this.mainCntrl.menuGameOver)) {
            this.menuGameOver.MainMenu();
        } else if (word == "menu" && Showing(this.mainCntrl.menuNetworkError)) {
            this.menuNetworkError.MainMenu();
        } else if (word == "pause" || word == "resume") {
            // Broadcast passes true for pause and false for resume to every
            // OnApplicationPause(bool) in the scene.
            this.world.Broadcast("OnApplicationPause", word == "pause");
        } else if (word == "quit") {
            Application.Quit();
        } else if (word == "w" || word == "s") {
            // w gives +1 and s gives -1 on Vertical; below, d gives +1 and a gives -1 on
            // Horizontal.
            this.Hold("Vertical", word == "w" ? 1f : -1f);
        } else if (word == "a" || word == "d") {
            this.Hold("Horizontal", word == "d" ? 1f : -1f);
        } else if (Array.IndexOf(Enum.GetNames(typeof(KeyCode)), word.ToUpperInvariant()) >= 0) {
            this.Hold(word.ToUpperInvariant(), 0f);
        } else {
            Console.WriteLine("(nothing to do with '" + word + "' on this screen)");
        }
    }

    /// <summary>
    /// An axis of 0 marks a plain key, which goes into world.held; a nonzero value is set as the
    /// axis instead. heldFor restarts either way.
    /// </summary>
    void Hold (string name, float axis) {
        this.heldKey = name;
        this.heldFor = 0f;
        if (axis != 0f) {
            this.world.axes[name] = axis;
        } else {
            this.world.held.Add(name);
        }
    }

    // Runs one frame and prints the screen when it changed; false once the game has quit.
    public bool Step (float dt) {
        // The key is released before world.Step, so in that frame Input.GetKeyUp sees it and its
        // axis reads 0 again.
        if (this.heldKey != null && this.heldFor >= KEY_HOLD_SECONDS) {
            this.world.held.Remove(this.heldKey);
            this.world.axes.Remove(this.heldKey);
            this.heldKey = null;
        }
        this.heldFor += dt;
        bool running = this.world.Step(dt);
        string screen = this.Screen();
        if (screen != this.lastScreen) {
            Console.WriteLine(screen);
            this.lastScreen = screen;
        }
        return running;
    }

    public string Screen () {
        MainCntrl mc = this.mainCntrl;
        string s = "[screen]";
        foreach (Canvas c in new Canvas[] { mc.menuNewGame, mc.menuConnecting, mc.menuNetworkError, mc.menuGameOver, mc.menuHud }) {
            if (Showing(c)) s += " " + c.gameObject.name;
        }
        if (Showing(mc.menuHud)) {
            // Any flash colour other than exactly Color.red prints as white.
            s += " | score " + mc.menuHudScore.text + " | health " + mc.menuHudHealth.text + " | room " + mc.menuHudRoomId.text
                + " | player " + mc.menuHudPlayerId.text + " | flash " + (mc.menuHudImage.color == Color.red ? "red" : "white");
        }
        return s;
    }

    /// <summary>
    /// Checks only the menu object's own flag, not its parents'.
    /// </summary>
    static bool Showing (Canvas c) {
        return c.gameObject.activeSelf;
    }
}
