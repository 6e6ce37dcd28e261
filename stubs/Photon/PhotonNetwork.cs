// Stands in for Photon PUN 1 (PhotonNetwork and the types the game passes to it), the game's
// duel server. No server exists here: connecting fails at once, and PUN's message
// OnFailedToConnectToPhoton(DisconnectCause) reaches every MonoBehaviour in the scene through
// SendMessage, as PUN delivers its callbacks. Calls made while offline change nothing.
using System.Collections.Generic;
using UnityEngine;

public enum ConnectionState { Disconnected, Connected }

public enum PeerState { Disconnected, Joined }

public enum DisconnectCause { ExceptionOnConnect }

public enum EventCaching { DoNotCache, AddToRoomCache, RemoveFromRoomCache }

public class AuthenticationValues
{
	public string UserId { get; set; }
}

public class RoomOptions
{
	public bool isOpen = true;
	public bool isVisible = true;
	public byte maxPlayers;
}

public class TypedLobby
{
}

public class RaiseEventOptions
{
	public static readonly RaiseEventOptions Default = new RaiseEventOptions();

	public EventCaching CachingOption;
}

public class Room
{
	public string name { get; private set; }
	public int playerCount { get; private set; }
}

public class PhotonPlayer
{
	/// <summary>The player's properties; the local player keeps them while offline.</summary>
	public ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable();

	public void SetCustomProperties(ExitGames.Client.Photon.Hashtable propertiesToSet, ExitGames.Client.Photon.Hashtable expectedValues = null, bool webForward = false)
	{
		foreach (var pair in propertiesToSet)
		{
			customProperties[pair.Key] = pair.Value;
		}
	}
}

public static class PhotonNetwork
{
	public delegate void EventCallback(byte eventCode, object content, int senderId);

	/// <summary>Raised for each event another player raises; never, with no server.</summary>
	public static EventCallback OnEventCall;

	public static AuthenticationValues AuthValues { get; set; }

	public static readonly PhotonPlayer player = new PhotonPlayer();

	public static Room room
	{
		get { return null; }
	}

	public static ConnectionState connectionState
	{
		get { return ConnectionState.Disconnected; }
	}

	public static PeerState connectionStateDetailed
	{
		get { return PeerState.Disconnected; }
	}

	public static bool connected
	{
		get { return false; }
	}

	public static bool connectedAndReady
	{
		get { return false; }
	}

	/// <summary>The server cannot be reached: the failure is sent at once and false returned.</summary>
	public static bool ConnectUsingSettings(string gameVersion)
	{
		Debug.Log("Photon: no server to connect to (game version " + gameVersion + ")");
		HashSet<GameObject> receivers = new HashSet<GameObject>();
		foreach (Object found in Object.FindObjectsOfType(typeof(MonoBehaviour)))
		{
			receivers.Add(((MonoBehaviour)found).gameObject);
		}
		foreach (GameObject receiver in receivers)
		{
			receiver.SendMessage("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect, SendMessageOptions.DontRequireReceiver);
		}
		return false;
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		return false;
	}

	public static bool JoinRoom(string roomName)
	{
		return false;
	}

	public static bool LeaveRoom()
	{
		return false;
	}

	public static void Disconnect()
	{
	}

	public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
	{
		return false;
	}
}
