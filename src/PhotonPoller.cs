using System;
using System.Collections.Generic;

/// <summary>
/// The game's side of the relay cloud: joins its master server, publishes the hosted game as a
/// room and joins rooms. No cloud is reachable from here, so every join and publish fails (on the
/// next game-thread update, as a cloud's answer would arrive) and LAN play goes on.
/// </summary>
public class PhotonPoller
{
    private readonly PhotonPlatformConfig _config;
    private readonly Queue<Action> _answers = new Queue<Action>();

    public PhotonPoller(PhotonPlatformConfig config)
    {
        _config = config;
    }

    public string CurrentRegion
    {
        get { return string.Empty; }
    }

    public int HostPlayerId
    {
        get { return 0; }
    }

    public bool IsInGameRoom(string roomName)
    {
        return false;
    }

    public void ServerJoinLocalMasterAsync(Action onDone, Action onError)
    {
        Answer(onError);
    }

    public void ServerCreateGameAsync(string roomName, int maxPlayers, Action onDone, Action onError)
    {
        Answer(onError);
    }

    public void ClientJoinRoomAsync(string region, string roomName, Action onDone, Action onError)
    {
        Answer(onError);
    }

    public void Disconnect()
    {
        _answers.Clear();
    }

    public void NetworkThreadUpdate()
    {
    }

    public void GameThreadUpdate()
    {
        while (_answers.Count > 0)
        {
            _answers.Dequeue()();
        }
    }

    private void Answer(Action answer)
    {
        UnityEngine.Debug.LogFormat("[net] relay cloud {0} not reachable", _config.RegionMaster);
        _answers.Enqueue(answer);
    }
}
