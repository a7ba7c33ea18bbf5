/*
 * Component added to each fired bullet, keeping its wrapper and a name that Destroyer logs.
 */
using UnityEngine;

public class GameObjectMarkerUnity : MonoBehaviour {
    public GameObjectWrapperUnity gowu = null;
    public string objName = "";
}
