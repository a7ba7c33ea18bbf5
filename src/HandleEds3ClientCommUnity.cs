/*
 * Receives callbacks from an Eds3Client and turns them into messages for MainCntrl. Mode results
 * set player and version fields and queue arena, player character and game-state changes, while
 * bursts of network errors queue a switch to STATE_NETWORK_ERROR. The message wrappers are built
 * once in the constructor and reused, with mmwChangeState's single argument overwritten before
 * each AddMessage. Without a MainCntrl (the parameterless constructor), mode results only pass the
 * suggested mode back to the client, and errors are counted but never reported.
 */
using System;
using System.Net.Sockets;
using com.elbedex.Eds3;
using com.elbedex.Eds3.unity;
using UnityEngine;

public class HandleEds3ClientCommUnity : HandleEds3ClientComm {
    /// <summary>
    /// An error is reported once more than this many errors have arrived in a row, each within
    /// MAX_ERROR_THRESHOLD milliseconds of the one before.
    /// </summary>
    public static int MAX_NETWORK_ERRORS = 10;
    public static long MAX_ERROR_THRESHOLD = 1000;

    MainCntrl mainCntrl = null;

    MethodMessageWrapper mmwAddArena = null;
    MethodMessageWrapper mmwAddPlayerChar = null;
    MethodMessageWrapper mmwNetworkError = null;
    MethodMessageWrapper mmwChangeState = null;

    int networkErrorCount = 0;
    /// <summary>
    /// Unix millisecond time of the previous error; -1 until the first one.
    /// </summary>
    long networkErrorLast = -1;
    long networkErrorCurrent = -1;

    public HandleEds3ClientCommUnity () {
        this.mmwAddArena = new MethodMessageWrapper("AddArenaToScene");
        this.mmwAddPlayerChar = new MethodMessageWrapper("AddPlayerCharToScene");
        this.mmwNetworkError = new MethodMessageWrapper("ChangeState", new object[] { MainCntrl.GameState.STATE_NETWORK_ERROR });
        this.mmwChangeState = new MethodMessageWrapper("ChangeState", new object[] { MainCntrl.GameState.STATE_SETTINGS });
    }

    public HandleEds3ClientCommUnity (
        MainCntrl inMain
    ) {
        this.mmwAddArena = new MethodMessageWrapper("AddArenaToScene");
        this.mmwAddPlayerChar = new MethodMessageWrapper("AddPlayerCharToScene");
        this.mmwNetworkError = new MethodMessageWrapper("ChangeState", new object[] { MainCntrl.GameState.STATE_NETWORK_ERROR });
        this.mmwChangeState = new MethodMessageWrapper("ChangeState", new object[] { MainCntrl.GameState.STATE_SETTINGS });
        this.mainCntrl = inMain;
    }

    public void HandleDeserializeGameObjectWrapper (
        int objsLen,
        int spawnId,
        byte[] dataIn,
        int offset,
        int objsCnt,
        Eds3Client eds3client,
        GameObjectWrapper gow
    ) {
        
    }
    
    public void HandleCurrentModeResult (
        bool error,
        Eds3Client eds3client,
        Eds3Client.Eds3ClientMode mode,
        Eds3Client.Eds3ClientMode prevMode,
        Eds3Client.Eds3ClientMode suggMode
    ) {
        if (this.mainCntrl != null) {
            if (mode == Eds3Client.Eds3ClientMode.MODE_GET_GAMEOBJECTID) {
                this.mainCntrl.dunGenSeed = eds3client.GetDunGenSeed();
                // Once a game object id is obtained, copies the client's GetDunGenSeed value and
                // moves to the title state.
                this.mmwChangeState.args[0] = MainCntrl.GameState.STATE_TITLE;
                this.mainCntrl.AddMessage(this.mmwChangeState);
            } else if (mode == Eds3Client.Eds3ClientMode.MODE_CONNECTED_AUTHORIZED_INGAME) {
                // Copies ids and versions from the client, then queues the arena, the player
                // character and STATE_IN_GAME in that order.
                this.mainCntrl.playerId = eds3client.GetSpawnId();
                this.mainCntrl.clientId = eds3client.GetClientId();
                this.mainCntrl.serverVersion = eds3client.GetServerVersion();
                this.mainCntrl.clientVersion = eds3client.GetVersion();

                this.mainCntrl.AddMessage(this.mmwAddArena);
                this.mainCntrl.AddMessage(this.mmwAddPlayerChar);

                this.mmwChangeState.args[0] = MainCntrl.GameState.STATE_IN_GAME;
                this.mainCntrl.AddMessage(this.mmwChangeState);
            } else if (mode == Eds3Client.Eds3ClientMode.MODE_ROOM_LEAVE_INGAME) {
                // After leaving a room, a player character still in MOVE mode is put back to
                // CREATE.
                if (this.mainCntrl.playerCharGowu.GetMode() == (int)GameObjectWrapperUnity.Mode.MOVE) {
                    this.mainCntrl.playerCharGowu.SetMode((int)GameObjectWrapperUnity.Mode.CREATE);
                }

                if (this.mainCntrl.gameStateCurrent != MainCntrl.GameState.STATE_IN_GAME) {
                    this.mmwChangeState.args[0] = MainCntrl.GameState.STATE_IN_GAME;
                    this.mainCntrl.AddMessage(this.mmwChangeState);
                }
            }
        }
        
        // Runs even without a MainCntrl, handing the client the mode it suggested.
        eds3client.SetMode(suggMode);
    }

    public void HandleSafeStopComplete () {
        Utils.wr("HandleSafeStopComplete");
    }

    public void HandleNetworkError (Exception e) {
        // The first error seeds the previous time with now, so its gap is 0 and it counts as 1.
        if (this.networkErrorLast == -1) this.networkErrorLast = DateTimeOffset.Now.ToUnixTimeMilliseconds();

        this.networkErrorCurrent = DateTimeOffset.Now.ToUnixTimeMilliseconds();

        // Example: with errors 200 ms apart, each one raises the count by one; the eleventh
        // exceeds MAX_NETWORK_ERRORS and queues the error state, and every further quick error
        // queues it again. A gap of 1000 ms or more resets the count to 0.
        if ((this.networkErrorCurrent - this.networkErrorLast) >= MAX_ERROR_THRESHOLD) {
            this.networkErrorCount = 0;
        } else {
            this.networkErrorCount++;
        }

        this.networkErrorLast = this.networkErrorCurrent;

        if (this.networkErrorCount > MAX_NETWORK_ERRORS && this.mainCntrl != null) {
            this.mainCntrl.AddMessage(this.mmwNetworkError);
        }
    }

    public void HandleProcessModeUnknown (
        byte[] receiveData,
        Socket clientSocket,
        Eds3Client eds3client
    ) {
        // Only logs; the received data and the socket are not read.
        Utils.wr("HandleProcessModeUnknown");
    }

    public void HandleEds3ClientInit (
        Eds3Client eds3client
    ) {
        Utils.wr("HandleEds3ClientInit");
    }
}
