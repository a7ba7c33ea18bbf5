/*
 * NewGame asks the MainCntrl given by SetMainCntrl to change to STATE_DUN_GEN_SEED; set it before
 * calling.
 */
using UnityEngine;

public class MenuNewGame : MonoBehaviour {
    MainCntrl mainCntrl = null;

    public void SetMainCntrl (
        MainCntrl mc
    ) {
        this.mainCntrl = mc;
    }

    public void NewGame () {
        this.mainCntrl.ChangeState(MainCntrl.GameState.STATE_DUN_GEN_SEED);
    }
}
