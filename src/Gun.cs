/*
 * Fires a bullet on release of K or Fire1. The bullet is spawned from bulletPrefab in front of the
 * launcher, and a message is added to MainCntrl that registers it as either a networked or a local
 * object. Every path is gated on the controller being set and the player being alive, not paused,
 * running and in STATE_IN_GAME. FireBullet(int) repeats that check because in network mode it runs
 * after an Invoke delay, when the state may have changed.
 */
using UnityEngine;

public class Gun : MonoBehaviour {
    // Shares GetMode() with the Eds3 wrapper modes (0 to 4), so no two values meet.
    public enum Event { FIRED = 7, DESTROYED = 8, HIT = 5, DEAD = 6 };

    public GameObject bulletPrefab = null;
    public GameObject bulletLauncher = null;
    public Transform bulletLauncherTransform = null;
    /// <summary>
    /// Multiplies the parent's forward axis to form the bullet's launch velocity.
    /// </summary>
    public int bulletSpeed = 350;
    public bool isPlayerChar = false;
    public bool useNetworkMode = true;
    public int playerId = -1;

    SprenIncrement sprenShoot = null;
    int prevIndex = 0;
    MainCntrl mainCntrl = null;
    /// <summary>
    /// Copied into MainCntrl.bulletsFired on every shot; Start resets it to 0.
    /// </summary>
    public int bulletsFired = 0;

    public AudioSource gunShot;

    public MainCntrl GetMainCntrl () {
        return this.mainCntrl;
    }
    
    public void SetMainCntrl (
        MainCntrl mc
    ) {
        this.mainCntrl = mc;
    }

    void Start () {
        // Created here with an incEverySec of 0.3; Update only checks its started flag before
        // firing.
        sprenShoot = new SprenIncrement();
        sprenShoot.incEverySec = 0.3f;
        bulletsFired = 0;
    }

    void Update () {
        if (isPlayerChar) {
            if (
                this.mainCntrl != null
                && !this.mainCntrl.isDead
                && !this.mainCntrl.pauseGameAction
                && this.mainCntrl.running
                && this.mainCntrl.gameStateCurrent == MainCntrl.GameState.STATE_IN_GAME
            ) {
                // Fires on release, not on press, and only when sprenShoot is not already started.
                if (Input.GetKeyUp(KeyCode.K) || Input.GetButtonUp("Fire1")) {
                    if (!this.sprenShoot.started) {
                        this.sprenShoot.StartTime(0f);
                        this.prevIndex = this.sprenShoot.index;
                        FireBullet();
                    }
                }

                if (Input.GetKeyUp(KeyCode.K) || Input.GetButtonUp("Fire1")) {
                    if (this.sprenShoot.started) this.sprenShoot.Stop();
                }
            }
        }
    }

    public void FireBullet () {
        if (this.useNetworkMode) {
            Utils.wr("Calling fire bullet in: " + 0.06f + " ms.");
            // Invoke takes seconds, so the shot happens 0.06 s later through FireBulletCaller,
            // which Invoke can only reach by name as a parameterless method.
            Invoke("FireBulletCaller", 0.06f);
        } else {
            FireBullet(-1);
        }
    }

    void FireBulletCaller() {
        // Both firing paths pass -1 as the id.
        FireBullet(-1);
    }

    public void FireBullet (
        int id
    ) {
        if (
            this.mainCntrl != null
            && !this.mainCntrl.isDead
            && !this.mainCntrl.pauseGameAction
            && this.mainCntrl.running
            && this.mainCntrl.gameStateCurrent == MainCntrl.GameState.STATE_IN_GAME
            && this.bulletPrefab != null
            && this.bulletLauncherTransform != null
        ) {
            this.bulletsFired++;
            this.mainCntrl.bulletsFired = this.bulletsFired;

            // Create the BULLET instance.
            GameObject bullet = GameObject.Instantiate(this.bulletPrefab);

            bullet.transform.position = this.bulletLauncherTransform.position + (((transform.parent).forward) * 5f);
            
            // Adds one unit each of the parent's right and up to the forward speed; with
            // bulletSpeed 350 that is 350 forward, 1 right and 1 up in the parent's axes.
            bullet.GetComponent<Rigidbody>().velocity = ((transform.parent).forward * this.bulletSpeed) +
                ((transform.parent).right) + ((transform.parent).up);
            
            // Add object marker...
            GameObjectMarkerUnity gowm = bullet.AddComponent<GameObjectMarkerUnity>();
            MethodMessageWrapper mmw = null;
            
            // Network mode registers the bullet with mainCntrl.playerId and isNet true; local mode
            // uses this Gun's own playerId and false.
            if (this.useNetworkMode) {
                Utils.wr("Sending message: AddBulletToSceneNetwork");

                mmw = new MethodMessageWrapper (
                    "AddBulletToSceneNetwork",
                    new object[] { this.bulletPrefab, bullet, true, this.mainCntrl.playerId, gowm, id }
                );
            } else {
                Utils.wr("Sending message: AddBulletToScene");
                
                mmw = new MethodMessageWrapper (
                    "AddBulletToScene",
                    new object[] { this.bulletPrefab, bullet, false, this.playerId, gowm, id }
                );
            }

            // Registration is handed to MainCntrl.AddMessage, with the new marker gowm passed
            // along in the arguments.
            this.mainCntrl.AddMessage(mmw);
        }
    }
}
