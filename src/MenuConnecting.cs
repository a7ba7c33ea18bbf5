/*
 * Holds a MainCntrl reference given through SetMainCntrl and does nothing more.
 */
using UnityEngine;

public class MenuConnecting : MonoBehaviour {
    MainCntrl mainCntrl = null;

    public void SetMainCntrl (
        MainCntrl mc
    ) {
        this.mainCntrl = mc;
    }
}
