// Plain stand-in for the Eds3 game server, which is not rebuilt: one room with a random seed, spawn ids 1, 2, ...
// in joining order, each client's objects relayed to the others. When a client leaves or drops, the others get
// MODE_ROOM_LEAVE_INGAME with a DESTROYED record of its player id. Started by `dotnet run --project stubs/Eds3 [port]`.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.elbedex.Eds3.unity;

namespace com.elbedex.Eds3 {
    public class Eds3Server {
        public const string VERSION = "Eds3Server stand-in 1.0";
        public const int DEFAULT_PORT = 50006;
        public const int MODE_DESTROYED = 8;    // the game's Gun.Event.DESTROYED

        class Conn {
            public TcpClient tcp;
            public NetworkStream stream;
            public int clientId;
            public int spawnId = -1;
        }

        TcpListener listener;
        int seed;
        int nextSpawnId = 1;
        int nextClientId = 1;
        List<Conn> room = new List<Conn>();

        public Eds3Server (int port) {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.seed = Random.Shared.Next(1, 100000);
        }

        public int GetPort () {
            return ((IPEndPoint)this.listener.LocalEndpoint).Port;
        }

        public int GetSeed () {
            return this.seed;
        }

        public void Start () {
            this.listener.Start();
            new Thread(this.Accept) { IsBackground = true }.Start();
        }

        public void Stop () {
            this.listener.Stop();
            lock (this.room) {
                foreach (Conn c in this.room) c.tcp.Close();
            }
        }

        void Accept () {
            while (true) {
                Conn c = new Conn();
                try {
                    c.tcp = this.listener.AcceptTcpClient();
                } catch (Exception) {
                    return;
                }
                c.tcp.NoDelay = true;
                c.stream = c.tcp.GetStream();
                c.clientId = Interlocked.Increment(ref this.nextClientId) - 1;
                new Thread(() => this.Serve(c)) { IsBackground = true }.Start();
            }
        }

        void Serve (Conn c) {
            try {
                while (true) {
                    (int type, byte[] payload) = Eds3Client.Read(c.stream);
                    if (type == Eds3Client.MSG_SEED) {
                        Eds3Client.Write(c.stream, Eds3Client.MSG_SEED, BitConverter.GetBytes(this.seed));
                    } else if (type == Eds3Client.MSG_JOIN) {
                        lock (this.room) {
                            c.spawnId = this.nextSpawnId++;
                            this.room.Add(c);
                        }
                        byte[] version = Encoding.UTF8.GetBytes(VERSION);
                        byte[] r = new byte[8 + version.Length];
                        BitConverter.GetBytes(c.spawnId).CopyTo(r, 0);
                        BitConverter.GetBytes(c.clientId).CopyTo(r, 4);
                        version.CopyTo(r, 8);
                        Eds3Client.Write(c.stream, Eds3Client.MSG_JOIN, r);
                        Console.WriteLine("Eds3Server: client " + c.clientId + " (" + Encoding.UTF8.GetString(payload) + ") joined as player " + c.spawnId);
                    } else if (type == Eds3Client.MSG_DATA) {
                        this.Relay(c, Eds3Client.MSG_DATA, payload);
                    } else if (type == Eds3Client.MSG_LEAVE) {
                        break;
                    }
                }
            } catch (Exception) {
            }
            c.tcp.Close();
            bool joined;
            lock (this.room) {
                joined = this.room.Remove(c);
            }
            if (joined) {
                GameObjectWrapperDefault gow = new GameObjectWrapperDefault();
                gow.SetPlayerId(c.spawnId);
                gow.SetMode(MODE_DESTROYED);
                this.Relay(c, Eds3Client.MSG_ROOM_LEAVE, gow.Serialize());
                Console.WriteLine("Eds3Server: player " + c.spawnId + " left the room");
            }
        }

        void Relay (Conn from, int type, byte[] payload) {
            List<Conn> others;
            lock (this.room) {
                others = this.room.FindAll(o => o != from);
            }
            foreach (Conn o in others) {
                try {
                    Eds3Client.Write(o.stream, type, payload);
                } catch (Exception) {
                }
            }
        }

        public static string GetLocalIPAddressStat () {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()) {
                foreach (UnicastIPAddressInformation a in ni.GetIPProperties().UnicastAddresses) {
                    if (a.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a.Address)) return a.Address.ToString();
                }
            }
            return IPAddress.Loopback.ToString();
        }

        public static void Main (string[] args) {
            Eds3Server server = new Eds3Server(args.Length > 0 ? int.Parse(args[0]) : DEFAULT_PORT);
            server.Start();
            Console.WriteLine("Eds3Server: listening on 127.0.0.1:" + server.GetPort() + ", room seed " + server.GetSeed());
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
