// Working replacement for the Eds3 networking library (com.elbedex.Eds3), which can't be had here: the handler
// interfaces that the game implements, with the members that the replacement's client calls.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using com.elbedex.Eds3.unity;

namespace com.elbedex.Eds3 {
    public interface HandleDebugOut {
        void wr (string s);
        void wrErr (string s);
    }

    public interface HandleEds3ClientComm {
        void HandleEds3ClientInit (Eds3Client eds3client);
        void HandleCurrentModeResult (bool error, Eds3Client eds3client, Eds3Client.Eds3ClientMode mode, Eds3Client.Eds3ClientMode prevMode, Eds3Client.Eds3ClientMode suggMode);
        void HandleDeserializeGameObjectWrapper (int objsLen, int spawnId, byte[] dataIn, int offset, int objsCnt, Eds3Client eds3client, GameObjectWrapper gow);
        void HandleProcessModeUnknown (byte[] receiveData, Socket clientSocket, Eds3Client eds3client);
        void HandleNetworkError (Exception e);
        void HandleSafeStopComplete ();
    }

    public interface HandleGameObjectManager {
        GameObjectManager GetGameObjectManager ();
        GameObjectWrapper GetEmptyGameObjectWrapper ();
    }

    public interface HandleGameObjectWrapperSerialization {
        GameObjectWrapper BeforeSerializeGow (GameObjectWrapper gow);
        byte[] AfterSerializeGow (byte[] b, GameObjectWrapper gow);
        void SerializeIteration (GameObjectWrapper gow, byte[] b, byte[] ret, int pos);
        byte[] BeforeDeserializeGow (byte[] b, GameObjectWrapper gow);
        GameObjectWrapper AfterDeserializeGow (GameObjectWrapper gow);
        void DeserializeIteration (GameObjectWrapper gow, byte[] b, Dictionary<int, GameObjectWrapper> ret, int pos);
    }
}

// Present only so that the game's using line compiles.
namespace com.elbedex.Eds3.Events {
    public class Eds3Event {
    }
}
