// Stand-in for PUN's PhotonPlayer, Room, RoomOptions and TypedLobby: the local player and the room
// it is in, as the in-process server of PhotonNetwork.cs keeps them.
using System;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    /// <summary>The player's nickname, as others see it.</summary>
    public string name = "";

    internal PhotonPlayer()
    {
        ID = -1;
    }

    /// <summary>The actor number in the room; -1 outside one.</summary>
    public int ID { get; internal set; }
}

public class RoomOptions
{
    public bool isVisible = true;
    public bool isOpen = true;
    public byte maxPlayers;
    public Hashtable customRoomProperties;
}

public class TypedLobby
{
}

public class Room
{
    internal Room(string roomName, RoomOptions options)
    {
        options = options ?? new RoomOptions();
        name = roomName;
        maxPlayers = options.maxPlayers;
        IsOpen = options.isOpen;
        customProperties = new Hashtable();
        if (options.customRoomProperties != null)
        {
            foreach (var p in options.customRoomProperties)
            {
                if (p.Key is string)
                {
                    customProperties[p.Key] = p.Value;
                }
            }
        }
    }

    public string name { get; private set; }

    /// <summary>The most players the room takes; 0 for no limit.</summary>
    public int maxPlayers { get; private set; }

    public bool IsOpen { get; set; }

    /// <summary>The room's custom properties (string keys only, as Photon keeps them).</summary>
    public Hashtable customProperties { get; private set; }
}
