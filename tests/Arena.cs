using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using com.elbedex.Eds3;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A server stand-in on a loopback port, and the example's scenes run frame by frame against it.
public class Arena : IDisposable {
    /// <summary>
    /// Port 0 lets the system pick a free loopback port, read back with GetPort, so tests don't
    /// need 50006 to be free.
    /// </summary>
    public Eds3Server server = new Eds3Server(0);
    List<Game> games = new List<Game>();

    public Arena () {
        this.server.Start();
    }

    public Game Join () {
        Game g = Started(this.server.GetPort());
        this.games.Add(g);
        return g;
    }

    // The example's scene after its first frame, at the main menu.
    public static Game Started (int port) {
        Game g = new Game("127.0.0.1", port);
        g.Step(0.02f);
        return g;
    }

    // Runs the games' frames until the condition holds; fails after the given seconds.
    public static void RunUntil (Func<bool> done, double seconds, params Game[] games) {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done()) {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            foreach (Game g in games) g.Step(0.02f);
            Thread.Sleep(10);
        }
    }

    public static void Run (double seconds, params Game[] games) {
        Stopwatch clock = Stopwatch.StartNew();
        // The timeout is five seconds past the wait, so only a stalled game fails the assert.
        RunUntil(() => clock.Elapsed.TotalSeconds >= seconds, seconds + 5, games);
    }

    public static Game InGame (Game g, params Game[] others) {
        g.Type("new");
        Game[] all = new Game[others.Length + 1];
        all[0] = g;
        others.CopyTo(all, 1);
        RunUntil(() => g.mainCntrl.gameStateCurrent == MainCntrl.GameState.STATE_IN_GAME && g.mainCntrl.playerCharGowu.GetInstance() != null, 10, all);
        return g;
    }

    // Two players in game, each showing the other's marine.
    public (Game, Game) Pair () {
        Game p1 = InGame(this.Join());
        Game p2 = InGame(this.Join(), p1);
        // Each game counts its own marine and the other's, so 2 in both means each sees the other.
        RunUntil(() => Marines(p1).Length == 2 && Marines(p2).Length == 2, 5, p1, p2);
        return (p1, p2);
    }

    // What the action writes to the console (the log).
    public static string Logged (Action action) {
        // Console.Out is process-wide, which is why tests don't run in parallel; finally puts it
        // back even when the action throws.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try {
            action();
        } finally {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    public static GameObject[] Marines (Game g) {
        return Tagged(g, "Marine");
    }

    public static GameObject[] Tagged (Game g, string tag) {
        // Set first so that the tag search looks in this game's world.
        World.current = g.world;
        return GameObject.FindGameObjectsWithTag(tag);
    }

    public void Dispose () {
        foreach (Game g in this.games) {
            // Each game gets one frame to act on quit before the server stops.
            g.Type("quit");
            g.Step(0.02f);
        }
        this.server.Stop();
    }
}
