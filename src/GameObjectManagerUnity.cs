/*
 * Extends the default manager so that each outgoing network update carries, after the base object
 * data, a batch of pending bullet hits and a single death record for the local player. Hits come
 * from MainCntrl.GetBulletHits and are taken from the front of that list, so successive calls
 * drain it. Each hit and the death event are encoded as extra wrapper records with their own type
 * ids. Writing the death record also sets MainCntrl.isDead, which keeps it from being appended
 * again.
 */
using System;
using System.Collections.Generic;
using com.elbedex.Eds3.unity;

public class GameObjectManagerUnity : GameObjectManagerDefault {
    MainCntrl mainCntrl = null;
    /// <summary>
    /// Caps the hits appended per call; with 5 pending hits, one call sends 3 and leaves 2 for the
    /// next.
    /// </summary>
    public static int MAX_BULLET_HITS_REPORTED_AT_ONCE = 3;

    public GameObjectManagerUnity (
        MainCntrl mc
    ) {
        this.mainCntrl = mc;
    }

    public GameObjectManagerUnity () {

    }

    public MainCntrl GetMainCntrl () {
        return this.mainCntrl;
    }
    
    public void SetMainCntrl (
        MainCntrl mc
    ) {
        this.mainCntrl = mc;
    }

    public override byte[] SerializeNetworkGameObjects() {
        byte[] updatedGowData = base.SerializeNetworkGameObjects();
        byte[] retVal = updatedGowData;
        
        if (this.mainCntrl != null && this.mainCntrl.GetBulletHits().Count > 0) {
            int bhLen = 0;

            if (this.mainCntrl.GetBulletHits().Count > MAX_BULLET_HITS_REPORTED_AT_ONCE) {
                bhLen = MAX_BULLET_HITS_REPORTED_AT_ONCE;
            } else {
                bhLen = this.mainCntrl.GetBulletHits().Count;
            }

            // Copies the first bhLen hits before RemoveRange deletes them from the shared list, so
            // every hit encoded here is gone from MainCntrl afterwards.
            List<Hit> bhs = new List<Hit>(this.mainCntrl.GetBulletHits().GetRange(0, bhLen));
            this.mainCntrl.GetBulletHits().RemoveRange(0, bhLen);

            Utils.wr("Processed " + bhs.Count + " hits, " + this.mainCntrl.GetBulletHits().Count + " remaining.");

            // Sized as TOTAL_LENGTH bytes per hit, while each copy below is placed at cnt *
            // hitBytes.Length, so the layout relies on Serialize returning exactly TOTAL_LENGTH
            // bytes.
            byte[] bhBytes = new byte[GameObjectWrapperDefault.TOTAL_LENGTH * bhs.Count];
            byte[] hitBytes;
            byte[] hitEndBytes;
            int bhByteLen = 0;
            int cnt = 0;

            foreach (Hit hit in bhs) {
                this.mainCntrl.ReportHit(hit);

                GameObjectWrapperUnity gowu = new GameObjectWrapperUnity();

                gowu.SetPlayerId(hit.playerIdShooting);
                // X carries the id of the player who was hit rather than a position; the shooter
                // goes in the player id.
                gowu.SetX(hit.playerIdShot);
                gowu.SetMode((int)Gun.Event.HIT);
                gowu.SetTypeId((int)MainCntrl.GameObjectWrapperUnityTypeId.HIT);

                hitBytes = gowu.Serialize();

                Array.Copy(hitBytes, 0, bhBytes, cnt * hitBytes.Length, hitBytes.Length);

                bhByteLen = bhByteLen + hitBytes.Length;
                cnt++;
            }

            Utils.wr("Wrote " + cnt + " of " + bhs.Count + " hits with byte len: " + bhByteLen);

            // Hit records follow the base data; for example, 200 base bytes and 3 hits give a
            // buffer of 200 + 3 * TOTAL_LENGTH bytes.
            hitEndBytes = new byte[updatedGowData.Length + bhBytes.Length];

            Array.Copy(updatedGowData, 0, hitEndBytes, 0, updatedGowData.Length);
            Array.Copy(bhBytes, 0, hitEndBytes, updatedGowData.Length, bhBytes.Length);
            
            Utils.wr("Orig byte array size: " + updatedGowData.Length);
            Utils.wr("New byte array size: " + hitEndBytes.Length);
            Utils.wr("Diff byte array size: " + (hitEndBytes.Length - updatedGowData.Length));

            retVal = hitEndBytes;
        }

        // Check if player death!
        if (this.mainCntrl != null && !this.mainCntrl.isDead && this.mainCntrl.health <= 0) {
            // Reached only while isDead is false, so the DEAD record goes out once per death,
            // appended after any hit records; timeOfDeath is stored in Unix milliseconds.
            byte[] pDeathBytes = new byte[retVal.Length + GameObjectWrapperDefault.TOTAL_LENGTH];
            byte[] tmpBytes = null;
            GameObjectWrapperUnity gowu = new GameObjectWrapperUnity();
            
            gowu.SetPlayerId(this.mainCntrl.playerId);
            gowu.SetMode((int)Gun.Event.DEAD);
            gowu.SetTypeId((int)MainCntrl.GameObjectWrapperUnityTypeId.DEAD);
            
            tmpBytes = gowu.Serialize();

            Array.Copy(retVal, 0, pDeathBytes, 0, retVal.Length);
            Array.Copy(tmpBytes, 0, pDeathBytes, retVal.Length, tmpBytes.Length);
            
            this.mainCntrl.isDead = true;
            this.mainCntrl.timeOfDeath = DateTimeOffset.Now.ToUnixTimeMilliseconds();

            Utils.wr("Game Over!! You died, should redirect to a game over screen.");

            retVal = pDeathBytes;
        }

        return retVal;
    }
}
