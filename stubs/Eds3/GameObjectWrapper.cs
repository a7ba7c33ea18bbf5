// Working replacement for the Eds3 networking library (com.elbedex.Eds3.unity), which can't be had here: the
// wrapper of one networked game object, serialized to TOTAL_LENGTH bytes and back.
using System;
using System.IO;

namespace com.elbedex.Eds3.unity {
    public interface GameObjectWrapper {
        int GetId ();
        int GetPlayerId ();
        int GetMode ();
        int GetTypeId ();
        float GetX ();
        float GetY ();
        float GetZ ();
        float GetRotX ();
        float GetRotY ();
        float GetRotZ ();
        float GetRotW ();
        bool GetIsNetworkObject ();
        bool GetIsPlayerCharacter ();
        long GetLastSerTimeStamp ();
        byte[] Serialize ();
        void Deserialize (byte[] b);
    }

    public class GameObjectWrapperDefault : GameObjectWrapper {
        public enum Mode { CREATE = 0, MOVE = 1, DELETE = 2, INSTANTIATE_REQUEST = 3, LEVEL_GEN = 4 };
        public enum GameObjectWrapperMode { CREATE = 0, MOVE = 1, DELETE = 2, INSTANTIATE_REQUEST = 3, LEVEL_GEN = 4 };

        // id, player id, mode, type id, x, y, z, rotation x, y, z, w, network and player-character flags, serialization time
        public const int TOTAL_LENGTH = 4 * 4 + 7 * 4 + 2 + 8;

        int id = 0;
        int playerId = -1;
        int mode = 0;
        int typeId = 0;
        float x = 0f;
        float y = 0f;
        float z = 0f;
        float rotX = 0f;
        float rotY = 0f;
        float rotZ = 0f;
        float rotW = 1f;
        bool isNetworkObject = false;
        bool isPlayerCharacter = false;
        long lastSerTimeStamp = 0L;

        // A new wrapper gets a random id, so that two clients' ids don't meet.
        public GameObjectWrapperDefault () {
            this.id = Random.Shared.Next(1, int.MaxValue);
        }

        public GameObjectWrapperDefault (bool isNet) : this () {
            this.isNetworkObject = isNet;
        }

        public GameObjectWrapperDefault (bool isNet, int pId) : this (isNet) {
            this.playerId = pId;
        }

        public GameObjectWrapperDefault (GameObjectWrapper gow) {
            this.id = gow.GetId();
            this.playerId = gow.GetPlayerId();
            this.mode = gow.GetMode();
            this.typeId = gow.GetTypeId();
            this.x = gow.GetX();
            this.y = gow.GetY();
            this.z = gow.GetZ();
            this.rotX = gow.GetRotX();
            this.rotY = gow.GetRotY();
            this.rotZ = gow.GetRotZ();
            this.rotW = gow.GetRotW();
            this.isNetworkObject = gow.GetIsNetworkObject();
            this.isPlayerCharacter = gow.GetIsPlayerCharacter();
            this.lastSerTimeStamp = gow.GetLastSerTimeStamp();
        }

        public static int Mode2Int (GameObjectWrapperMode m) {
            return (int)m;
        }

        // Called after the attributes are read from bytes, for subclasses to fill their own.
        public virtual void PopulateAttrs () {

        }

        public byte[] Serialize () {
            this.lastSerTimeStamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            byte[] b = new byte[TOTAL_LENGTH];
            using (BinaryWriter w = new BinaryWriter(new MemoryStream(b))) {
                w.Write(this.id);
                w.Write(this.playerId);
                w.Write(this.mode);
                w.Write(this.typeId);
                w.Write(this.x);
                w.Write(this.y);
                w.Write(this.z);
                w.Write(this.rotX);
                w.Write(this.rotY);
                w.Write(this.rotZ);
                w.Write(this.rotW);
                w.Write(this.isNetworkObject);
                w.Write(this.isPlayerCharacter);
                w.Write(this.lastSerTimeStamp);
            }
            return b;
        }

        public void Deserialize (byte[] b) {
            using (BinaryReader r = new BinaryReader(new MemoryStream(b))) {
                this.id = r.ReadInt32();
                this.playerId = r.ReadInt32();
                this.mode = r.ReadInt32();
                this.typeId = r.ReadInt32();
                this.x = r.ReadSingle();
                this.y = r.ReadSingle();
                this.z = r.ReadSingle();
                this.rotX = r.ReadSingle();
                this.rotY = r.ReadSingle();
                this.rotZ = r.ReadSingle();
                this.rotW = r.ReadSingle();
                this.isNetworkObject = r.ReadBoolean();
                this.isPlayerCharacter = r.ReadBoolean();
                this.lastSerTimeStamp = r.ReadInt64();
            }
            this.PopulateAttrs();
        }

        public int GetId () { return this.id; }
        public void SetId (int i) { this.id = i; }
        public int GetPlayerId () { return this.playerId; }
        public void SetPlayerId (int p) { this.playerId = p; }
        public int GetMode () { return this.mode; }
        public void SetMode (int m) { this.mode = m; }
        public int GetTypeId () { return this.typeId; }
        public void SetTypeId (int t) { this.typeId = t; }
        public float GetX () { return this.x; }
        public void SetX (float f) { this.x = f; }
        public float GetY () { return this.y; }
        public void SetY (float f) { this.y = f; }
        public float GetZ () { return this.z; }
        public void SetZ (float f) { this.z = f; }
        public float GetRotX () { return this.rotX; }
        public void SetRotX (float f) { this.rotX = f; }
        public float GetRotY () { return this.rotY; }
        public void SetRotY (float f) { this.rotY = f; }
        public float GetRotZ () { return this.rotZ; }
        public void SetRotZ (float f) { this.rotZ = f; }
        public float GetRotW () { return this.rotW; }
        public void SetRotW (float f) { this.rotW = f; }
        public bool GetIsNetworkObject () { return this.isNetworkObject; }
        public void SetIsNetworkObject (bool b) { this.isNetworkObject = b; }
        public bool GetIsPlayerCharacter () { return this.isPlayerCharacter; }
        public void SetIsPlayerCharacter (bool b) { this.isPlayerCharacter = b; }
        public long GetLastSerTimeStamp () { return this.lastSerTimeStamp; }
    }
}
