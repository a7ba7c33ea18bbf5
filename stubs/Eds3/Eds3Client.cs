// Working replacement for the Eds3 networking library's client (com.elbedex.Eds3), which can't be had here.
// Start runs a thread over TCP: MODE_GET_GAMEOBJECTID (the room seed), MODE_CONNECTED_AUTHORIZED_INGAME (spawn id,
// client id, server version), then in game every TIMING_MS it sends the game object manager's network objects and
// takes in what the server relays. Each finished mode goes to HandleCurrentModeResult with a suggested next mode.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.elbedex.Eds3.unity;

namespace com.elbedex.Eds3 {
    public class Eds3Client {
        public enum Eds3ClientMode { MODE_GET_GAMEOBJECTID, MODE_CONNECTED_AUTHORIZED_INGAME, MODE_INGAME, MODE_ROOM_LEAVE_INGAME };

        public const string VERSION = "Eds3Client stand-in 1.0";
        public static bool MOCK_MODE_ON = false;    // set by the game; this replacement has no mock mode
        public static bool TIMING_MS_ON = false;    // set by the game; this replacement always waits TIMING_MS
        public static int TIMING_MS = 50;

        // Messages: payload length, type, payload.
        internal const int MSG_SEED = 1;
        internal const int MSG_JOIN = 2;
        internal const int MSG_DATA = 3;
        internal const int MSG_LEAVE = 4;
        internal const int MSG_ROOM_LEAVE = 5;

        string host;
        int port;
        HandleDebugOut hdo = null;
        HandleGameObjectManager hgom = null;
        HandleEds3ClientComm comm = null;
        bool debugOn = false;
        volatile bool paused = false;
        volatile bool stopped = false;
        volatile bool safeStop = false;
        Eds3ClientMode mode = Eds3ClientMode.MODE_GET_GAMEOBJECTID;
        Eds3ClientMode prevMode = Eds3ClientMode.MODE_GET_GAMEOBJECTID;
        int dunGenSeed = -1;
        int spawnId = -1;
        int clientId = -1;
        string serverVersion = "";
        TcpClient tcp = null;
        NetworkStream stream = null;
        Thread thread = null;

        public Eds3Client (string h, int p) {
            this.host = h;
            this.port = p;
        }

        public void SetHandleDebugOut (HandleDebugOut h) { this.hdo = h; }
        public void SetHandleGameObjectManager (HandleGameObjectManager h) { this.hgom = h; }
        public void SetCommHandler (HandleEds3ClientComm h) { this.comm = h; }
        public void SetDebugOn (bool b) { this.debugOn = b; }
        public void SetPaused (bool b) { this.paused = b; }
        public int GetDunGenSeed () { return this.dunGenSeed; }
        public int GetSpawnId () { return this.spawnId; }
        public int GetClientId () { return this.clientId; }
        public string GetServerVersion () { return this.serverVersion; }
        public string GetVersion () { return VERSION; }

        public void SetMode (Eds3ClientMode m) {
            this.prevMode = this.mode;
            this.mode = m;
        }

        public void Start () {
            this.thread = new Thread(this.Run);
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        // Closes at once.
        public void Stop () {
            this.stopped = true;
            this.Close();
        }

        // Tells the server that it leaves, then HandleSafeStopComplete.
        public void SafeStop () {
            this.safeStop = true;
            if (this.thread != null) this.thread.Join(2000);
        }

        void Run () {
            this.comm.HandleEds3ClientInit(this);
            while (!this.stopped) {
                try {
                    if (this.safeStop) {
                        if (this.stream != null) Write(this.stream, MSG_LEAVE, new byte[0]);
                        this.Close();
                        this.comm.HandleSafeStopComplete();
                        return;
                    }
                    if (this.stream == null) this.Connect();
                    this.Step();
                } catch (Exception e) {
                    if (this.stopped) return;
                    this.Close();
                    this.hdo.wrErr("Eds3Client: " + e.Message);
                    this.comm.HandleNetworkError(e);
                    Thread.Sleep(TIMING_MS);
                }
            }
        }

        void Connect () {
            TcpClient t = new TcpClient();
            t.NoDelay = true;
            t.ReceiveTimeout = 5000;
            t.Connect(this.host, this.port);
            this.tcp = t;
            this.stream = t.GetStream();
            this.mode = Eds3ClientMode.MODE_GET_GAMEOBJECTID;
            if (this.debugOn) this.hdo.wr("Eds3Client: connected to " + this.host + ":" + this.port);
        }

        void Step () {
            if (this.mode == Eds3ClientMode.MODE_GET_GAMEOBJECTID) {
                Write(this.stream, MSG_SEED, new byte[0]);
                this.dunGenSeed = BitConverter.ToInt32(this.Expect(MSG_SEED), 0);
                this.Finish(Eds3ClientMode.MODE_CONNECTED_AUTHORIZED_INGAME);
            } else if (this.mode == Eds3ClientMode.MODE_CONNECTED_AUTHORIZED_INGAME) {
                Write(this.stream, MSG_JOIN, Encoding.UTF8.GetBytes(VERSION));
                byte[] r = this.Expect(MSG_JOIN);
                this.spawnId = BitConverter.ToInt32(r, 0);
                this.clientId = BitConverter.ToInt32(r, 4);
                this.serverVersion = Encoding.UTF8.GetString(r, 8, r.Length - 8);
                this.Finish(Eds3ClientMode.MODE_INGAME);
            } else {
                if (!this.paused) Write(this.stream, MSG_DATA, this.hgom.GetGameObjectManager().SerializeNetworkGameObjects());
                while (this.stream.DataAvailable) {
                    (int type, byte[] payload) = Read(this.stream);
                    this.Receive(type, payload);
                }
                if (this.tcp.Client.Poll(0, SelectMode.SelectRead) && this.tcp.Client.Available == 0) {
                    throw new IOException("The server closed the connection.");
                }
                Thread.Sleep(TIMING_MS);
            }
        }

        void Finish (Eds3ClientMode suggMode) {
            if (this.debugOn) this.hdo.wr("Eds3Client: finished " + this.mode + ", suggested " + suggMode);
            this.comm.HandleCurrentModeResult(false, this, this.mode, this.prevMode, suggMode);
        }

        byte[] Expect (int type) {
            while (true) {
                (int t, byte[] payload) = Read(this.stream);
                if (t == type) return payload;
                this.comm.HandleProcessModeUnknown(payload, this.tcp.Client, this);
            }
        }

        void Receive (int type, byte[] payload) {
            if (type != MSG_DATA && type != MSG_ROOM_LEAVE) {
                this.comm.HandleProcessModeUnknown(payload, this.tcp.Client, this);
                return;
            }
            var gows = this.hgom.GetGameObjectManager().DeserializeInNetworkGameObjects(payload, this.hgom);
            for (int i = 0; i < gows.Count; i++) {
                this.comm.HandleDeserializeGameObjectWrapper(gows.Count, this.spawnId, payload, i * GameObjectWrapperDefault.TOTAL_LENGTH, i, this, gows[i]);
            }
            if (type == MSG_ROOM_LEAVE) {
                this.SetMode(Eds3ClientMode.MODE_ROOM_LEAVE_INGAME);
                this.Finish(Eds3ClientMode.MODE_INGAME);
            }
        }

        void Close () {
            TcpClient t = this.tcp;
            this.tcp = null;
            this.stream = null;
            if (t != null) t.Close();
        }

        internal static void Write (NetworkStream s, int type, byte[] payload) {
            byte[] b = new byte[8 + payload.Length];
            BitConverter.GetBytes(payload.Length).CopyTo(b, 0);
            BitConverter.GetBytes(type).CopyTo(b, 4);
            payload.CopyTo(b, 8);
            lock (s) {
                s.Write(b, 0, b.Length);
            }
        }

        internal static (int, byte[]) Read (NetworkStream s) {
            byte[] head = new byte[8];
            s.ReadExactly(head, 0, 8);
            byte[] payload = new byte[BitConverter.ToInt32(head, 0)];
            s.ReadExactly(payload, 0, payload.Length);
            return (BitConverter.ToInt32(head, 4), payload);
        }
    }
}
