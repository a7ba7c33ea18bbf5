/*
 * Implements the library's serialization hooks as pass-throughs. The Before and After hooks return
 * their input unchanged and the per-item iteration hooks do nothing, so these hooks alter no
 * serialized data.
 */
using System.Collections.Generic;
using com.elbedex.Eds3.unity;
using UnityEngine;

public class HandleGameObjectWrapperSerializationUnity : com.elbedex.Eds3.HandleGameObjectWrapperSerialization {
    MainCntrl mainCntrl = null;

    public MainCntrl GetMainCntrl () {
        return this.mainCntrl;
    }
    
    public void SetMainCntrl (
        MainCntrl mc
    ) {
        this.mainCntrl = mc;
    }

    public GameObjectWrapper AfterDeserializeGow(GameObjectWrapper gow) {
        return gow;
    }

    public byte[] AfterSerializeGow(byte[] b, GameObjectWrapper gow) {
        return b;
    }

    public byte[] BeforeDeserializeGow(byte[] b, GameObjectWrapper gow) {
        return b;
    }

    public GameObjectWrapper BeforeSerializeGow(GameObjectWrapper gow) {
        return gow;
    }

    /// <summary>
    /// Both DeserializeIteration overloads, for list and dictionary results, leave ret untouched.
    /// </summary>
    public void DeserializeIteration(GameObjectWrapper gow, byte[] b, List<GameObjectWrapper> ret, int pos) {
        
    }

    public void DeserializeIteration(GameObjectWrapper gow, byte[] b, Dictionary<int, GameObjectWrapper> ret, int pos) {
        
    }

    public void SerializeIteration(GameObjectWrapper gow, byte[] b, byte[] ret, int pos) {

    }

    public void SerializeIteration(GameObjectWrapper gow, byte[] b, List<byte[]> pRet, int pos) {

    }
}
