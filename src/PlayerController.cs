/*
 * Drives the local player's character from the input axes and turns projectile contacts into hits
 * on the main controller. Update moves and turns the character only when SetMainCntrl has supplied
 * a controller and that controller shows a running, unpaused game in the in-game state with the
 * player alive. OnTriggerEnter records a Hit from the projectile's owner to the local player and
 * sets isHit. Characters whose isPlayerChar is false do neither.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour {
    public bool isPlayerChar = false;
    public float moveSpeed = 10.0f;
    public float turnSpeed = 90.0f;

    MainCntrl mainCntrl = null;

    public void SetMainCntrl (
        MainCntrl mc
    ) {
        this.mainCntrl = mc;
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
                // The forward step scales with frame time: axis 1, moveSpeed 10 and deltaTime 0.02
                // move 0.2 units along the facing, and a negative axis moves back.
                transform.position = transform.position + transform.forward * (Input.GetAxis("Vertical") * this.moveSpeed * Time.deltaTime);
                // Turns about the vertical axis only, at turnSpeed degrees per second at full
                // axis, so 90 and 0.02 give 1.8 degrees.
                transform.rotation = transform.rotation * Quaternion.Euler(0, Input.GetAxis("Horizontal") * this.turnSpeed * Time.deltaTime, 0);
            }
        }
    }

    // A projectile fired by another player touching the local player is a hit.
    private void OnTriggerEnter (Collider other) {
        if (isPlayerChar && this.mainCntrl != null && other.gameObject.tag == "Projectile") {
            GameObjectMarkerUnity gomu = other.gameObject.GetComponent<GameObjectMarkerUnity>();

            if (gomu != null && gomu.gowu != null && gomu.gowu.GetPlayerId() != this.mainCntrl.playerId) {
                this.mainCntrl.AppendBulletHit(new Hit(gomu.gowu.GetPlayerId(), this.mainCntrl.playerId));
                this.mainCntrl.isHit = true;
            }
        }
    }
}
