/*
 * MainMenu calls ChangeStateMainMenu on the MainCntrl given by SetMainCntrl, which must come
 * first.
 */
using UnityEngine;

public class MenuGameOver : MonoBehaviour {
    MainCntrl mainCntrl = null;

    public void SetMainCntrl (
        MainCntrl mc
    ) {
        this.mainCntrl = mc;
    }

    public void MainMenu () {
        this.mainCntrl.ChangeStateMainMenu();
    }
}
