/*
 * Drives whole games through MainCntrl in the example's scene by typing commands and stepping time
 * on Game objects, against a server on loopback that Arena starts. Each test either starts one
 * game (Started, InGame after Join) or joins two players to one Arena with Pair, then advances
 * frames with Arena.Run or Arena.RunUntil and checks game state, the HUD text from Screen, menus
 * and scene objects. The static helpers read shared scene state: the local marine, the other
 * marine and a port with nothing listening on it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using com.elbedex.Eds3;
using com.elbedex.Eds3.unity;
using UnityEngine;
using Xunit;

// The jobs, run through MainCntrl in the example's scene, against the server stand-in on loopback.
public class GameTests {
    /// <summary>
    /// A menu counts as shown when its canvas GameObject is active itself, whatever its parents
    /// are.
    /// </summary>
    static bool Showing (Canvas c) {
        return c.gameObject.activeSelf;
    }

    /// <summary>
    /// The local player's marine is the instance held by the playerCharGowu wrapper.
    /// </summary>
    static Transform Player (Game g) {
        return g.mainCntrl.playerCharGowu.GetInstance().transform;
    }

    // The other player's marine.
    static Transform Npc (Game g) {
        // Array.Find yields null when only the local marine exists, so call this only once the
        // remote marine is in the scene.
        return Array.Find(Arena.Marines(g), m => m.transform != Player(g)).transform;
    }

    static int FreePort () {
        // Port 0 lets the OS pick a free loopback port. It is released at once, so connecting to
        // it is expected to fail.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    [Fact]
    public void StartShowsTheMainMenuWithArenaAndSpawnPoints () {
        // No server listens on this port, so the game stays in its menus.
        Game g = Arena.Started(FreePort());
        MainCntrl mc = g.mainCntrl;

        Assert.Equal(MainCntrl.GameState.STATE_MENU_NEW_GAME, mc.gameStateCurrent);
        Assert.Equal("[screen] MenuNewGame", g.Screen());
        GameObject arena = mc.arenaGowu.GetInstance();
        Assert.NotSame(mc.arenaPrefab, arena);
        Assert.All(arena.GetComponentsInChildren<Destroyer>(), d => Assert.Same(mc, d.GetMainCntrl()));
        // All four Destroyer components in the arena instance point back at this MainCntrl.
        Assert.Equal(4, arena.GetComponentsInChildren<Destroyer>().Length);
        Assert.Equal(2, mc.spawnPointsGowu.GetInstance().transform.childCount);
        Assert.Equal(mc.menuCameraPosition, mc.cameraMain.transform.position);
        // After "quit", Step returns false and running is cleared.
        g.Type("quit");
        Assert.False(g.Step(0.02f));
        Assert.False(mc.running);
    }

    [Fact]
    public void NewGameGetsSeedAndSpawnIdFromTheServer () {
        using Arena arena = new Arena();
        Game g = Arena.InGame(arena.Join());
        Arena.Run(0.3, g);
        MainCntrl mc = g.mainCntrl;

        Assert.Equal(arena.server.GetSeed(), mc.dunGenSeed);
        // The first client to join gets player id 1.
        Assert.Equal(1, mc.playerId);
        Assert.Equal(Eds3Server.VERSION, mc.serverVersion);
        Assert.Equal(Eds3Client.VERSION, mc.clientVersion);
        Assert.StartsWith("[screen] MenuHUD | score 0000 | health ", g.Screen());
        Assert.EndsWith("| room " + arena.server.GetSeed() + " | player 1 | flash white", g.Screen());
        // The marine spawns at (0, floor, -20), and the main camera is parented under its
        // CameraMount.
        Assert.Equal(new Vector3(0, mc.floor, -20), Player(g).position);
        Assert.Same(Player(g).Find("CameraMount"), mc.cameraMain.transform.parent);
    }

    [Fact]
    public void NetworkErrorScreenWithoutServerAndItsButtonGoesToMainMenu () {
        Game g = Arena.Started(FreePort());
        g.Type("new");
        Assert.True(Showing(g.mainCntrl.menuConnecting));
        // "new" shows the connecting menu at once. With no server, the network error menu must
        // appear within the limit of 5.
        Arena.RunUntil(() => Showing(g.mainCntrl.menuNetworkError), 5, g);
        g.Type("menu");
        g.Step(0.02f);
        Assert.Equal("[screen] MenuNewGame", g.Screen());
    }

    [Fact]
    public void NetworkErrorWhenTheServerStopsInGame () {
        using Arena arena = new Arena();
        Game g = Arena.InGame(arena.Join());
        arena.server.Stop();
        Arena.RunUntil(() => Showing(g.mainCntrl.menuNetworkError), 5, g);
    }

    [Fact]
    public void NetworkErrorAfterTenSecondsConnecting () {
        // This listener is started but never accepts or answers, so the client waits while
        // connecting.
        TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        Game g = Arena.Started(((IPEndPoint)silent.LocalEndpoint).Port);
        g.Type("new");
        // 19 steps of 0.5 give 9.5, which is still connecting. One more step of 0.6 brings it to
        // 10.1, past ten seconds, and the error menu shows.
        for (int i = 0; i < 19; i++) g.Step(0.5f);
        Assert.True(Showing(g.mainCntrl.menuConnecting));
        g.Step(0.6f);
        Assert.True(Showing(g.mainCntrl.menuNetworkError));
        silent.Stop();
    }

    [Fact]
    public void MoveTurnAndJumpAreFollowedByTheOtherPlayer () {
        using Arena arena = new Arena();
        (Game p1, Game p2) = arena.Pair();
        Transform me = Player(p1);

        // "w" moves forward, so z rises from the spawn at -20. "d" turns, so forward gains x. "j"
        // jumps above 5 and lands back on the floor.
        p1.Type("w");
        Arena.Run(0.5, p1, p2);
        Assert.True(me.position.z > -19);
        p1.Type("d");
        Arena.Run(0.5, p1, p2);
        Assert.True(me.forward.x > 0.2f);
        p1.Type("j");
        Arena.RunUntil(() => me.position.y > 5, 2, p1, p2);
        Arena.RunUntil(() => me.position.y == p1.mainCntrl.floor, 10, p1, p2);
        // The extra 0.3 lets the last update reach p2, so its copy matches exactly.
        Arena.Run(0.3, p1, p2);

        Assert.Equal(me.position, Npc(p2).position);
        Assert.Equal(me.rotation, Npc(p2).rotation);
    }

    [Fact]
    public void RemotePlayerShowsAndIsRemovedWhenItLeaves () {
        using Arena arena = new Arena();
        (Game p1, Game p2) = arena.Pair();

        p2.Type("quit");
        Arena.RunUntil(() => Arena.Marines(p1).Length == 1, 5, p1, p2);
        // Once p2 has quit, p1 sees one marine, while p1's own wrapper is still in CREATE mode.
        Assert.Equal((int)GameObjectWrapperUnity.Mode.CREATE, p1.mainCntrl.playerCharGowu.GetMode());
    }

    [Fact]
    public void ShotGoesToTheOtherPlayerWhoFiresItOnce () {
        using Arena arena = new Arena();
        (Game p1, Game p2) = arena.Pair();

        p1.Type("k");
        // "k" gives p1 one outgoing network object and one Projectile-tagged object in the scene.
        Arena.RunUntil(() => p1.mainCntrl.GetGOM().GetNetworkGameObjects().Count == 1, 2, p1, p2);
        Assert.Single(Arena.Tagged(p1, "Projectile"));
        Arena.RunUntil(() => Arena.Tagged(p2, "Projectile").Length == 1, 2, p1, p2);
        Arena.Run(0.5, p1, p2);
        // After another 0.5, p2 has fired the received shot once, not once per frame.
        Assert.Single(p2.mainCntrl.prevBullets);
        Assert.Equal(1, p1.mainCntrl.bulletsFired);

        // More shots come in at once than MAX_GOW_OBJECTS, as after a lag: each is fired once.
        Dictionary<int, GameObjectWrapper> incoming = p1.mainCntrl.GetGOM().GetInNetworkGameObjects();
        // The fake shots are written under a lock on incoming.Values. Each new wrapper must get
        // its own GetId, or entries would overwrite each other.
        lock (incoming.Values) {
            // The loop runs from 0 through MAX_GOW_OBJECTS inclusive, which makes one more shot
            // than the limit.
            for (int i = 0; i <= MainCntrl.MAX_GOW_OBJECTS; i++) {
                GameObjectWrapperDefault shot = new GameObjectWrapperDefault(true, 2);
                shot.SetMode((int)GameObjectWrapperUnity.Mode.MOVE);
                shot.SetTypeId((int)MainCntrl.GameObjectWrapperUnityTypeId.PROJECTILE);
                incoming[shot.GetId()] = shot;
            }
        }
        p1.Step(0.02f);
        // A single step fires every queued shot, even past the limit.
        Assert.Equal(MainCntrl.MAX_GOW_OBJECTS + 1, p1.mainCntrl.prevBullets.Count);
    }

    [Fact]
    public void WallsRemoveProjectilesFromSceneAndManager () {
        using Arena arena = new Arena();
        Game p1 = Arena.InGame(arena.Join());
        // With no other player, the shot hits a wall. It must then leave the scene, the manager's
        // network objects and the name map.
        p1.Type("k");
        Arena.RunUntil(() => Arena.Tagged(p1, "Projectile").Length == 1, 2, p1);
        Arena.RunUntil(() => Arena.Tagged(p1, "Projectile").Length == 0, 2, p1);
        Assert.Empty(p1.mainCntrl.GetGOM().GetNetworkGameObjects());
        Assert.DoesNotContain(p1.mainCntrl.GetGOM().GetNameToGameObjectId().Keys, k => k.Contains("Projectile"));
    }

    [Fact]
    public void HitFlashesCostsHealthScoresAndRegenerates () {
        using Arena arena = new Arena();
        (Game p1, Game p2) = arena.Pair();
        // Health starts full, so the first drop can only come from the hit.
        p2.mainCntrl.health = MainCntrl.MAX_HEALTH;

        p1.Type("k");
        Arena.RunUntil(() => p2.Screen().Contains("flash red") && p2.mainCntrl.health < MainCntrl.MAX_HEALTH, 3, p1, p2);
        // The range leaves room for regeneration between the hit and this check.
        Assert.InRange(p2.mainCntrl.health, 75, 77);
        Arena.RunUntil(() => p1.Screen().Contains("score 0025"), 3, p1, p2);
        // Afterwards the flash returns to white and health climbs to at least 78.
        Arena.RunUntil(() => p2.Screen().Contains("flash white") && p2.mainCntrl.health >= 78, 3, p1, p2);
    }

    [Fact]
    public void DeathEndsTheGameAndRemovesTheMarine () {
        using Arena arena = new Arena();
        (Game p1, Game p2) = arena.Pair();
        // Health equal to one hit's damage means a single hit kills. Up to five shots are tried,
        // stopping once Game Over shows.
        p2.mainCntrl.health = Hit.ONE_HIT_DAMAGE;

        for (int i = 0; i < 5 && !Showing(p2.mainCntrl.menuGameOver); i++) {
            p1.Type("k");
            Arena.Run(0.6, p1, p2);
        }
        Assert.True(Showing(p2.mainCntrl.menuGameOver));
        Assert.Equal(0, p2.mainCntrl.score);
        // p1 loses the dead marine, and "menu" takes p2 back to the main menu.
        Arena.RunUntil(() => Arena.Marines(p1).Length == 1, 3, p1, p2);
        p2.Type("menu");
        p2.Step(0.02f);
        Assert.Equal("[screen] MenuNewGame", p2.Screen());
    }

    [Fact]
    public void ReportPrintsTheGameObjectManager () {
        using Arena arena = new Arena();
        Game p1 = Arena.InGame(arena.Join());
        // Logged captures the log output produced while the action runs.
        string log = Arena.Logged(() => {
            p1.Type("r");
            Arena.Run(0.4, p1);
        });
        Assert.Contains("PlayerChar: Set", log);
        Assert.Contains("---GameObjectCount: 2", log);
        // The report lists two game objects, with the name Player at index 3.
        Assert.Contains("NameToObjectId Idx: 3 Name: Player", log);
    }

    [Fact]
    public void PauseStopsSendingAndResumeGoesOn () {
        using Arena arena = new Arena();
        (Game p1, Game p2) = arena.Pair();
        // This is p2's copy of p1's marine.
        Transform marine = Npc(p2);

        p1.Type("pause");
        p1.Type("w");
        Arena.Run(0.5, p1, p2);
        // While paused, p1 moves, but p2 still sees the spawn z of -20.
        Assert.Equal(-20f, marine.position.z);
        p1.Type("resume");
        Arena.Run(0.3, p1, p2);
        // After resume, p2 catches up to p1's position.
        Assert.Equal(Player(p1).position.z, marine.position.z);

        p1.Type("e");
        Arena.Run(0.3, p1, p2);
        p1.Type("quit");
        // p2 must drop p1's marine once p1 quits.
        Arena.RunUntil(() => Arena.Marines(p2).Length == 1, 5, p1, p2);
    }
}
