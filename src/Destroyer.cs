/*
 * Destroys any collider tagged "Projectile" that enters this trigger. When a MainCntrl has been
 * set through SetMainCntrl, it also logs the bullet's marker and tells the controller to drop the
 * object from its scene tracking; otherwise the object is only destroyed.
 */
using UnityEngine;

public class Destroyer : MonoBehaviour {
    MainCntrl mainCntrl = null;
    
    public MainCntrl GetMainCntrl () {
        return this.mainCntrl;
    }
    
    public void SetMainCntrl (
        MainCntrl mc
    ) {
        this.mainCntrl = mc;
    }
    
    void Start () {
        
    }
    
    void Update () {
        
    }

    private void OnTriggerEnter (Collider other) {
        if (other != null) {
            if (this.mainCntrl != null) {
                if (other.gameObject.tag == "Projectile") {
                    GameObjectMarkerUnity gomu = other.gameObject.GetComponent<GameObjectMarkerUnity>();

                    // GameObject.Destroy is deferred to the end of the frame, so other.gameObject
                    // can still be passed to RemoveDestroyedObjectFromScene below.
                    GameObject.Destroy(other.gameObject);
                    
                    if (gomu != null) Utils.wr("Removing object from scene: " + gomu.gowu.GetId() + ", " + gomu.objName);

                    this.mainCntrl.RemoveDestroyedObjectFromScene(other.gameObject);
                }
            } else {
                if (other.gameObject.tag == "Projectile") GameObject.Destroy(other.gameObject);
            }
        }
    }
}
