/*
 * Pairs a library game object wrapper with Unity-side references: the GameObject, a separate
 * instance object, its Rigidbody and a Gun. Each is held through plain getters and setters with no
 * further logic.
 */
using UnityEngine;

public class GameObjectWrapperUnity : com.elbedex.Eds3.unity.GameObjectWrapperDefault {
    GameObject go = null;
    GameObject instance = null;
    Rigidbody rigidbody = null;
    Gun gun = null;
    
    public GameObjectWrapperUnity (
        GameObject inGo,
        bool isNet
    ) : base (isNet) {
        // Sets the network flag again after passing it to the base constructor.
        this.SetIsNetworkObject(isNet);
        this.go = inGo;
    }

    public GameObjectWrapperUnity (
        GameObject inGo,
        bool isNet,
        int pId
    ) : base (isNet, pId) {
        this.go = inGo;
    }

    /// <summary>
    /// GameObjectManagerUnity builds its bare HIT and DEAD records with this constructor.
    /// </summary>
    public GameObjectWrapperUnity () : base () {
        
    }

    public GameObjectWrapperUnity (
        com.elbedex.Eds3.unity.GameObjectWrapper gow
    ) : base (gow) {

    }

    public Gun GetGun () {
        return this.gun;
    }

    public void SetGun (Gun g) {
        this.gun = g;
    }

    /// <summary>
    /// Does nothing here, so no attributes are filled from the Unity objects.
    /// </summary>
    public override void PopulateAttrs () {
        
    }
    
	public GameObject GetGO () {
        return this.go;
    }

    public void SetGO (GameObject inGo) {
        this.go = inGo;
    }

    public GameObject GetInstance () {
        return this.instance;
    }

    public void SetInstance (GameObject inInst) {
        this.instance = inInst;
    }

    public Rigidbody GetRigidbody () {
        return this.rigidbody;
    }

    public void SetRigidbody (Rigidbody rBody) {
        this.rigidbody = rBody;
    }
}
