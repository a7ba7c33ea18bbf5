/*
 * Checks the rules under the game tests directly: SprenIncrement stepping and expiry, the burst
 * count at which HandleEds3ClientCommUnity switches to the network error state, and what
 * GameObjectManagerUnity serializes for queued hits and for a death. Started gives a MainCntrl
 * pointed at port 1 and no connection is made; each test builds its collaborators on it and calls
 * them directly.
 */
using System;
using System.Threading;
using com.elbedex.Eds3.unity;
using Xunit;

// The rules that the jobs rest on.
public class RulesTests {
    static MainCntrl Started () {
        // Port 1 is used as a port no server is expected on, and nothing here connects.
        return Arena.Started(1).mainCntrl;
    }

    [Fact]
    public void SprenIncrementStepsAndStops () {
        // index counts the whole 0.333 steps that have passed: 0.2 gives 0, 0.4 gives 1 and 0.8
        // gives 2. At index 2 the value reads 2.0.
        SprenIncrement regen = new SprenIncrement(0.333f, 1.0f);
        regen.StartTime(0);
        regen.UpdateTime(0.2f);
        Assert.Equal(0, regen.index);
        regen.UpdateTime(0.2f);
        Assert.Equal(1, regen.index);
        regen.UpdateTime(0.4f);
        Assert.Equal(2, regen.index);
        Assert.Equal(2.0f, regen.GetVal());

        SprenIncrement boost = new SprenIncrement();
        // With a 0.4 limit, the boost is still running at 0.3 and has stopped by 0.5, and it then
        // reads 0.
        boost.timeDurMax = 0.4f;
        boost.StartTime(0);
        boost.UpdateTime(0.3f);
        Assert.True(boost.started);
        boost.UpdateTime(0.2f);
        Assert.False(boost.started);
        Assert.Equal(0f, boost.GetVal());
    }

    [Fact]
    public void MoreThanTenNetworkErrorsCloseTogetherChangeTheState () {
        MainCntrl mc = Started();
        HandleEds3ClientCommUnity comm = new HandleEds3ClientCommUnity(mc);
        // Ten errors in a burst leave the state as it is.
        for (int i = 0; i < 10; i++) comm.HandleNetworkError(new Exception());
        UnityEngine.World.current.Step(0.02f);
        Assert.Equal(MainCntrl.GameState.STATE_MENU_NEW_GAME, mc.gameStateCurrent);

        // Sleeping past MAX_ERROR_THRESHOLD before the next burst. After the eleven errors that
        // follow, the state is still unchanged.
        Thread.Sleep((int)HandleEds3ClientCommUnity.MAX_ERROR_THRESHOLD + 50);
        for (int i = 0; i < 11; i++) comm.HandleNetworkError(new Exception());
        UnityEngine.World.current.Step(0.02f);
        Assert.Equal(MainCntrl.GameState.STATE_MENU_NEW_GAME, mc.gameStateCurrent);

        // One more error switches to NETWORK_ERROR on the next step, and nothing is logged as an
        // Update exception.
        comm.HandleNetworkError(new Exception());
        string log = Arena.Logged(() => UnityEngine.World.current.Step(0.02f));
        Assert.Equal(MainCntrl.GameState.STATE_NETWORK_ERROR, mc.gameStateCurrent);
        Assert.DoesNotContain("Exception in MainCntrl.Update", log);
    }

    [Fact]
    public void HitsAreSentThreeAtATimeAndTheRestKept () {
        MainCntrl mc = Started();
        mc.playerId = 2;
        mc.health = MainCntrl.MAX_HEALTH;
        GameObjectManagerUnity gom = new GameObjectManagerUnity(mc);
        // Five hits are queued on player 2.
        for (int i = 0; i < 5; i++) mc.AppendBulletHit(new Hit(1, 2));

        // One serialization sends three hit records, keeps two and takes three hits' damage from
        // health.
        Assert.Equal(3 * GameObjectWrapperDefault.TOTAL_LENGTH, gom.SerializeNetworkGameObjects().Length);
        Assert.Equal(2, mc.GetBulletHits().Count);
        Assert.Equal(MainCntrl.MAX_HEALTH - 3 * Hit.ONE_HIT_DAMAGE, mc.health);

        // The next call sends the remaining two.
        byte[] rest = gom.SerializeNetworkGameObjects();
        Assert.Empty(mc.GetBulletHits());
        GameObjectWrapperDefault hit = new GameObjectWrapperDefault();
        byte[] one = new byte[GameObjectWrapperDefault.TOTAL_LENGTH];
        Array.Copy(rest, one, one.Length);
        hit.Deserialize(one);
        // A record is marked HIT and carries the Hit's first value as the player id and its second
        // as X.
        Assert.Equal((int)Gun.Event.HIT, hit.GetMode());
        Assert.Equal(1, hit.GetPlayerId());
        Assert.Equal(2f, hit.GetX());
    }

    [Fact]
    public void DeathRecordIsSentOnce () {
        MainCntrl mc = Started();
        mc.playerId = 2;
        // Health at zero makes the manager emit one DEAD record with the local player id. The
        // second call returns nothing.
        mc.health = 0;
        GameObjectManagerUnity gom = new GameObjectManagerUnity(mc);

        byte[] first = gom.SerializeNetworkGameObjects();
        Assert.Equal(GameObjectWrapperDefault.TOTAL_LENGTH, first.Length);
        GameObjectWrapperDefault dead = new GameObjectWrapperDefault();
        dead.Deserialize(first);
        Assert.Equal((int)Gun.Event.DEAD, dead.GetMode());
        Assert.Equal(2, dead.GetPlayerId());
        Assert.Empty(gom.SerializeNetworkGameObjects());
    }
}
