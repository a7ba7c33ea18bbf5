// Working replacement for the Eds3 networking library (com.elbedex.Eds3.unity), which can't be had here: the
// client's game objects, network game objects (sent each tick with the player character) and the in-network game
// objects that came in from the server, filled under a lock of their Values as MainCntrl.Update takes it.
using System;
using System.Collections.Generic;

namespace com.elbedex.Eds3.unity {
    public interface GameObjectManager {
        Dictionary<int, GameObjectWrapper> GetGameObjects ();
        Dictionary<int, GameObjectWrapper> GetNetworkGameObjects ();
        Dictionary<int, GameObjectWrapper> GetInNetworkGameObjects ();
        Dictionary<string, int> GetNameToGameObjectId ();
        void AddGameObject (GameObjectWrapper gow, bool isNet);
        void RegisterGameObjectName (string name, int id);
        void SetPlayerChar (GameObjectWrapper gow);
        void SetSerializationHandler (HandleGameObjectWrapperSerialization handler);
        byte[] SerializeNetworkGameObjects ();
        List<GameObjectWrapper> DeserializeInNetworkGameObjects (byte[] data, HandleGameObjectManager hgom);
    }

    public class GameObjectManagerDefault : GameObjectManager {
        Dictionary<int, GameObjectWrapper> gameObjects = new Dictionary<int, GameObjectWrapper>();
        Dictionary<int, GameObjectWrapper> networkGameObjects = new Dictionary<int, GameObjectWrapper>();
        Dictionary<int, GameObjectWrapper> inNetworkGameObjects = new Dictionary<int, GameObjectWrapper>();
        Dictionary<string, int> nameToGameObjectId = new Dictionary<string, int>();
        GameObjectWrapper playerChar = null;
        HandleGameObjectWrapperSerialization serializationHandler = null;

        public Dictionary<int, GameObjectWrapper> GetGameObjects () { return this.gameObjects; }
        public Dictionary<int, GameObjectWrapper> GetNetworkGameObjects () { return this.networkGameObjects; }
        public Dictionary<int, GameObjectWrapper> GetInNetworkGameObjects () { return this.inNetworkGameObjects; }
        public Dictionary<string, int> GetNameToGameObjectId () { return this.nameToGameObjectId; }

        public void AddGameObject (GameObjectWrapper gow, bool isNet) {
            if (isNet) {
                this.networkGameObjects[gow.GetId()] = gow;
            } else {
                this.gameObjects[gow.GetId()] = gow;
            }
        }

        public void RegisterGameObjectName (string name, int id) {
            this.nameToGameObjectId[name] = id;
        }

        public void SetPlayerChar (GameObjectWrapper gow) {
            this.playerChar = gow;
        }

        public void SetSerializationHandler (HandleGameObjectWrapperSerialization handler) {
            this.serializationHandler = handler;
        }

        // The player character and the network game objects, TOTAL_LENGTH bytes each.
        public virtual byte[] SerializeNetworkGameObjects () {
            List<GameObjectWrapper> gows = new List<GameObjectWrapper>(this.networkGameObjects.Values);
            if (this.playerChar != null) gows.Insert(0, this.playerChar);
            gows.RemoveAll(g => g == null);

            byte[] ret = new byte[gows.Count * GameObjectWrapperDefault.TOTAL_LENGTH];
            HandleGameObjectWrapperSerialization h = this.serializationHandler;
            for (int i = 0; i < gows.Count; i++) {
                GameObjectWrapper gow = h != null ? h.BeforeSerializeGow(gows[i]) : gows[i];
                byte[] b = gow.Serialize();
                if (h != null) b = h.AfterSerializeGow(b, gow);
                int pos = i * GameObjectWrapperDefault.TOTAL_LENGTH;
                Array.Copy(b, 0, ret, pos, GameObjectWrapperDefault.TOTAL_LENGTH);
                if (h != null) h.SerializeIteration(gow, b, ret, pos);
            }
            return ret;
        }

        // Fills the in-network game objects (id -> wrapper) from what came in, and returns what it read.
        public List<GameObjectWrapper> DeserializeInNetworkGameObjects (byte[] data, HandleGameObjectManager hgom) {
            List<GameObjectWrapper> read = new List<GameObjectWrapper>();
            HandleGameObjectWrapperSerialization h = this.serializationHandler;
            lock (this.inNetworkGameObjects.Values) {
                for (int pos = 0; pos + GameObjectWrapperDefault.TOTAL_LENGTH <= data.Length; pos += GameObjectWrapperDefault.TOTAL_LENGTH) {
                    GameObjectWrapper gow = hgom.GetEmptyGameObjectWrapper();
                    byte[] b = new byte[GameObjectWrapperDefault.TOTAL_LENGTH];
                    Array.Copy(data, pos, b, 0, b.Length);
                    if (h != null) b = h.BeforeDeserializeGow(b, gow);
                    gow.Deserialize(b);
                    if (h != null) {
                        gow = h.AfterDeserializeGow(gow);
                        h.DeserializeIteration(gow, b, this.inNetworkGameObjects, pos);
                    }
                    this.inNetworkGameObjects[gow.GetId()] = gow;
                    read.Add(gow);
                }
            }
            return read;
        }
    }
}
