/*
 * Records one bullet hit as the ids of the shooting and shot players, both -1 when unset.
 */
using UnityEngine;

public class Hit {
    public static int ONE_HIT_VALUE = 25;
    public static int ONE_HIT_DAMAGE = 25;

    public int playerIdShooting = -1;
    public int playerIdShot = -1;

    public Hit () {
        
    }

    public Hit (int shooting, int shot) {
        this.playerIdShooting = shooting;
        this.playerIdShot = shot;
    }
}
