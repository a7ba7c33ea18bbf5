/*
 * Supplies the library with its game object manager and keeps the local player's character
 * wrapper. The manager is a GameObjectManagerUnity created in the constructor, sharing the
 * MainCntrl passed there. Report writes the player character and the contents of the manager's
 * four collections to Utils.wr.
 */
using com.elbedex.Eds3.unity;
using UnityEngine;

public class HandleGameObjectManagerUnity : com.elbedex.Eds3.HandleGameObjectManager {
    GameObjectManagerUnity gom = null;
    GameObjectWrapperUnity playerChar = null;
    MainCntrl mainCntrl = null;

    public MainCntrl GetMainCntrl () {
        return this.mainCntrl;
    }
    
    public void SetMainCntrl (
        MainCntrl mc
    ) {
        // Changes only this handler's reference; the manager created in the constructor keeps the
        // MainCntrl it was given, or null.
        this.mainCntrl = mc;
    }

    public HandleGameObjectManagerUnity (
        MainCntrl mc
    ) {
        this.mainCntrl = mc;
        this.gom = new GameObjectManagerUnity(mc);
    }

    public HandleGameObjectManagerUnity () {
        // The manager starts without a MainCntrl, so it appends no hits or death records until its
        // own SetMainCntrl is called.
        this.gom = new GameObjectManagerUnity();
    }
    
    public GameObjectManager GetGameObjectManager () {
        return this.gom;
    }
    
    /// <summary>
    /// Returns the same object as GetPlayerCharUnity, typed as the library interface.
    /// </summary>
    public GameObjectWrapper GetPlayerChar () {
        return this.playerChar;
    }
    
    public GameObjectWrapperUnity GetPlayerCharUnity () {
        return this.playerChar;
    }
    
    public void SetPlayerChar (GameObjectWrapperUnity inGowu) {
        this.playerChar = inGowu;
    }

    public void Report () {
        GameObjectWrapper go = null;
        int i = 0;
        
        // Null until SetPlayerChar is called, which this method reports as Not Set.
        go = this.GetPlayerChar();
        
        if (go != null) {
            Utils.wr("PlayerChar: Set");
            Utils.wr(
                "PlayerChar PlayerId: " + go.GetPlayerId()
                + " Id: " + go.GetId()
                + " PlayerId: " + go.GetPlayerId()
                + " X: " + go.GetX()
                + " Y: " + go.GetY()
                + " Z: " + go.GetZ()
            );
        } else {
            Utils.wr("PlayerChar: Not Set");
        }
        
        // Lists game objects, network game objects, incoming network game objects and the
        // name-to-id map, each with its count, 1-based indices and a trailing blank line.
        if (this.gom != null) {
            Utils.wr("---GameObjectCount: " + this.gom.GetGameObjects().Count);
            
            i = 1;

            foreach (GameObjectWrapper gow in this.gom.GetGameObjects().Values) {
                Utils.wr(
                    "GameObject Idx: " + i
                    + " Id: " + gow.GetId()
                    + " PlayerId: " + gow.GetPlayerId()
                    + " X: " + gow.GetX()
                    + " Y: " + gow.GetY()
                    + " Z: " + gow.GetZ()
                );
                
                i++;
            }

            Utils.wr("");
            Utils.wr("---NetworkGameObjectCount: " + this.gom.GetNetworkGameObjects().Count);

            i = 1;

            foreach (GameObjectWrapper gow in this.gom.GetNetworkGameObjects().Values) {
                Utils.wr(
                    "NetworkGameObject Idx: " + i
                    + " Id: " + gow.GetId()
                    + " PlayerId: " + gow.GetPlayerId()
                    + " X: " + gow.GetX()
                    + " Y: " + gow.GetY()
                    + " Z: " + gow.GetZ()
                );
                
                i++;
            }

            Utils.wr("");
            Utils.wr("---InNetworkGameObjectCount: " + this.gom.GetInNetworkGameObjects().Count);
            
            i = 1;

            foreach (GameObjectWrapper gow in this.gom.GetInNetworkGameObjects().Values) {
                Utils.wr(
                    "InNetworkGameObject Idx: " + i
                    + " Id: " + gow.GetId()
                    + " PlayerId: " + gow.GetPlayerId()
                    + " X: " + gow.GetX()
                    + " Y: " + gow.GetY()
                    + " Z: " + gow.GetZ()
                );
                
                i++;
            }

            Utils.wr("");
            Utils.wr("---NameToObjectIdCount: " + this.gom.GetNameToGameObjectId().Count);
            
            i = 1;

            foreach (string key in this.gom.GetNameToGameObjectId().Keys) {
                Utils.wr(
                    "NameToObjectId Idx: " + i
                    + " Name: " + key
                    + " Value: " + this.gom.GetNameToGameObjectId()[key]
                );
                
                i++;
            }

            Utils.wr("");
        }
    }

    public GameObjectWrapper GetEmptyGameObjectWrapper () {
        // Hands out a plain GameObjectWrapperDefault, not a GameObjectWrapperUnity, so objects
        // created through it carry no Unity references.
        return new GameObjectWrapperDefault();
    }
}
