/*
 * Acts as the client's listener for the joined lobby and lays out a LobbyPlayer view for each
 * member. Initialize stores the lobby and calls Setup, which clears old views and fills the map
 * and random images from lobby properties. Setup also sends the local player's properties and
 * places views. Views of other players fill playerList children from the first slot through
 * positionIndex, and the local player always takes the last child. The server's member, ready,
 * master and state events then update those views. When the state becomes GameInProgress, it asks
 * for room access and hands it to MSFClientController.
 */
using UnityEngine.EventSystems;

using System.Collections.Generic;
using UnityEngine;
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LobbyPlayerList : MonoBehaviour, ILobbyListener
{
    /// <summary>
    /// Alpha out of 255 for the "random" icon when random is off; 80 is about 31% opacity.
    /// ServerListItemUI uses it too.
    /// </summary>
    public static byte disabledAlpha = 80;
    
	/// <summary>
	/// The first instance is kept; Awake destroys any later one.
	/// </summary>
	public static LobbyPlayerList singleton;

	public GameObject userPrefab;
	public Text lobbyName;
	public Text gameStatus;
	public Transform playerList;
	public Image map;
	public Image random;
	public Menu3DButton backButton;
	public Button ReadyButton;
	public Image ReadyButtonTick;
	/// <summary>
	/// Maps each username to its view. Members are added under their usernames, so a repeated name
	/// makes Add throw.
	/// </summary>
	protected Dictionary<string, LobbyPlayer> Users;
	protected bool IsReady;

	public JoinedLobby JoinedLobby { get; protected set; }
	public string CurrentUser { get; protected set; }

	/// <summary>
	/// Next free slot index under playerList for players other than the local one.
	/// </summary>
	private int positionIndex;
	
	private void Awake()
	{
		if (singleton != null)
		{
			Destroy (gameObject);
			Debug.LogError (GetType () + " | Awake() instancia singletonu uz existuje -> destroy novy singleton - " + gameObject.name);
			return;
		}

		singleton = this;

		backButton.OnClick.AddListener (OnLeaveClick);
	}

	private void InitializeCollections ()
	{
		// Users stays null until first used, so Reset calls this before touching it.
		Users = Users ?? new Dictionary<string, LobbyPlayer>();
	}

	private LobbyPlayer CreateUserView (LobbyMemberData data)
	{
		var isCurrentPlayer = data.Username == CurrentUser;

		var model = Instantiate (userPrefab);

		model.name = data.Username;
		
		// Example: three other members take children 0, 1 and 2, leaving positionIndex at 3, while
		// the local player goes to the last child whatever the count.
		if (!isCurrentPlayer)
		{
			model.transform.SetParent (playerList.GetChild (positionIndex), false);
			positionIndex++;
		}
		else model.transform.SetParent (playerList.GetChild (playerList.childCount - 1), false);
		
		var view = model.GetComponent<LobbyPlayer>();
		view.Reset();
		view.gameObject.SetActive(true);
		view.IsCurrentPlayer = isCurrentPlayer;

		// The second argument is true only when the local user is game master and this view is
		// someone else, which enables the kick button.
		view.Setup(data, JoinedLobby.Data.GameMaster == CurrentUser && !view.IsCurrentPlayer);
		
		if (data.Username == CurrentUser)
		{
			IsReady = data.IsReady;
		}
		
		return view;
	}

	private void Setup(JoinedLobby lobby)
	{
		// Destroys the views of any previous lobby before new ones are built.
		Reset();

		CurrentUser = lobby.Data.CurrentUserUsername;

		lobbyName.text = lobby.LobbyName;

		if (lobby.Properties.ContainsKey (CustomSpawner.IS_RANDOM))
		{
			// Matches the "true"/"false" options of the lobby's random control; off shows the icon
			// at disabledAlpha.
			bool isRandom = bool.Parse (lobby.Properties[CustomSpawner.IS_RANDOM]);
			random.color = isRandom ? new Color32(255, 255, 255, 255) : new Color32 (255, 255, 255, disabledAlpha);
		}


		if (lobby.Properties.ContainsKey (CustomSpawner.LEVEL))
		{
			// The level is a child index of MapManager.mapParent, whose Image sprite becomes the
			// map preview.
			int level = int.Parse (lobby.Properties[CustomSpawner.LEVEL]);
			map.sprite = MapManager.singleton.mapParent.GetChild (level).GetComponent<Image>().sprite;
		}

		Users.Clear();

		positionIndex = 0;
		
		// Sends the local player's properties without waiting for the answer; views are built at
		// once. On failure it shows a dialog and leaves the lobby.
		Msf.Client.Lobbies.SetMyProperties(LobbyInfo.properties, (success, error) =>
		{
			if (!success)
			{
				Debug.LogError (error);
				Msf.Events.Fire(Msf.EventNames.ShowDialogBox, 
					DialogBoxData.CreateError("Something went wrong, try again"));
				
				OnLeaveClick();
				
				return;
			}
		});
		
		foreach (var user in lobby.Members)
		{
			Users.Add(user.Key, CreateUserView(user.Value));
		}

		if (lobby.Members.ContainsKey(CurrentUser))
		{
			IsReady = (lobby.Members[CurrentUser].IsReady);
		}

		// Runs last, once every view exists, because UpdateReadyButton reads the local player's
		// view from Users. A lobby already in GameInProgress is joined straight away.
		OnLobbyStateChange(lobby.State);
		OnMasterChanged(lobby.Data.GameMaster);
		UpdateReadyButton();
		
	}

	public void Reset()
	{
		InitializeCollections();

		lobbyName.text = "Lobby";

		foreach (var player in Users)
		{
			player.Value.Reset();
		}

		Users.Clear();

		ClearSpawnPoints ();
	}

	/// <summary>
	/// Destroys every model under every slot; Unity destroys them at the end of the frame.
	/// </summary>
	private void ClearSpawnPoints ()
	{
		foreach (Transform spawnIndex in playerList)
		{
			foreach (Transform model in spawnIndex)
			{
				Destroy(model.gameObject);
			}
		}
	}

	public void OnStartClick()
	{
		StartGame();
	}

	public void OnBackClick()
	{
		OnLeaveClick();
	}

	/// <summary>
	/// Asks for the opposite of the cached state. IsReady itself changes only when the server
	/// reports it through OnMemberReadyStatusChanged.
	/// </summary>
	public virtual void OnReadyClick()
	{
		JoinedLobby.SetReadyStatus(!IsReady);
	}

	/// <summary>
	/// Store the ready state and update every users indicator status
	/// </summary>
	protected virtual void UpdatePlayerStates()
	{
		var showReadyState = AreUserReadyStatesVisible();

		foreach (var user in Users.Values)
		{
			user.SetReadyStatusVisibility(showReadyState);
		}
	}

	/// <summary>
	/// Ready indicators show only during Preparations and only when the lobby uses the ready
	/// system.
	/// </summary>
	protected bool AreUserReadyStatesVisible()
	{
		return JoinedLobby.State == LobbyState.Preparations && JoinedLobby.Data.EnableReadySystem;
	}
	
	private void StartGame ()
	{
		JoinedLobby.StartGame((successful, error) =>
		{
			if (!successful)
			{
				Logs.Error (error);
			}
		});
	}

	/// <summary>
	/// A null access means failure, which is logged; otherwise the access goes to
	/// OnRoomAccessReceived.
	/// </summary>
	public void JoinGame()
	{
		JoinedLobby.GetLobbyRoomAccess((access, error) =>
		{
			if (access == null)
			{
				Logs.Error("Failed: " + error);
				return;
			}
				
			OnRoomAccessReceived(access);
		});
	}

	public virtual void OnRoomAccessReceived(RoomAccessPacket access)
	{

		MSFClientController.singleton.GoToStateConnectingToGameServer(access);

	}

	/// <summary>
	/// The local player must already have a view in Users. The button shows only in Preparations
	/// with the ready system on, and the tick follows the local view's ready state.
	/// </summary>
	protected virtual void UpdateReadyButton () {
		var user = Users[CurrentUser];
		ReadyButton.gameObject.SetActive (JoinedLobby.Data.EnableReadySystem && JoinedLobby.State == LobbyState.Preparations);
		ReadyButtonTick.gameObject.SetActive (user.IsReady);
	}

	///
	/// ILobbyListener
	///

	public virtual void Initialize (JoinedLobby lobby)
	{
		JoinedLobby = lobby;
		Setup(lobby);
	}

	/// <summary>
	/// Only ball and trail index changes update a view; other properties are just stored. Users
	/// must hold the member's view, or the lookup throws.
	/// </summary>
	public virtual void OnMemberPropertyChanged (LobbyMemberData member, string property, string value)
	{	
		// update data to corect state in LobbyMemberData for other interactions
		member.Properties[property] = value;

		if (property == LobbyInfo.BALL_INDEX_PROPERTY)
		{
			Users[member.Username].SetBallIndex (int.Parse(value));
		}
		else if (property == LobbyInfo.TRAIL_INDEX_PROPERTY)
		{
			Users[member.Username].SetTrailIndex (int.Parse(value));
		}
	}
	
	public virtual void OnMemberJoined (LobbyMemberData member)
	{
		Users.Add (member.Username, CreateUserView(member));
	}

	/// <summary>
	/// Members with no view are ignored.
	/// </summary>
	public virtual void OnMemberLeft (LobbyMemberData member)
	{
		LobbyPlayer user;
		Users.TryGetValue (member.Username, out user);

		if (user == null)
		{
			return;
		}

		Users.Remove (member.Username);
		user.DestroyMe ();
		// Frees one slot index; the view in the last taken slot moves into the freed one, so the
		// next join gets a free slot.
		positionIndex--;
		// Example: slots 0, 1 and 2 are taken and positionIndex is 3; when the member in slot 1
		// leaves, positionIndex becomes 2 and the view in slot 2 moves into slot 1.
		foreach (var u in Users.Values)
			if (u.transform.parent == playerList.GetChild (positionIndex)) u.transform.SetParent (user.transform.parent, false);
	}

	public virtual void OnLobbyLeft()
	{
		Reset();
	}

	public virtual void OnChatMessageReceived (LobbyChatPacket packet) {}
	public virtual void OnLobbyPropertyChanged (string property, string value) {}

	/// <summary>
	/// Marks the view whose username matches as master. Kick is enabled on other players' views
	/// only when the local user is the new master.
	/// </summary>
	public virtual void OnMasterChanged (string masterUsername)
	{
		foreach (var user in Users.Values)
		{
			user.SetMaster(user.RawData.Username == masterUsername, masterUsername == CurrentUser && !user.IsCurrentPlayer);
		}
	}

	/// <summary>
	/// Only the local player's change updates the cached IsReady and the ready button.
	/// </summary>
	public virtual void OnMemberReadyStatusChanged (LobbyMemberData member, bool isReady)
	{
		LobbyPlayer user;
		Users.TryGetValue (member.Username, out user);

		if (user == null)
		{
			return;
		}

		user.SetReady (isReady);

		if (member.Username == CurrentUser)
		{
			IsReady = isReady;
			UpdateReadyButton ();
		}
	}

	public virtual void OnMemberTeamChanged (LobbyMemberData member, LobbyTeamData team) {}

	public virtual void OnLobbyStatusTextChanged (string statusText)
	{
		gameStatus.text = statusText;
	}

	/// <summary>
	/// When the game starts, joining follows at once.
	/// </summary>
	public virtual void OnLobbyStateChange (LobbyState state)
	{
		UpdateReadyButton ();
		UpdatePlayerStates ();
		if (state == LobbyState.GameInProgress)
		{
			JoinGame ();
		}
	}

	/// <summary>
	/// Detaches only when this object is still the lobby's listener, so the lobby no longer calls
	/// into a destroyed view.
	/// </summary>
	public void OnDestroy()
	{
		if (JoinedLobby != null && JoinedLobby.Listener.Equals (this))
		{
			JoinedLobby.SetListener (null);
		}
	}

	public virtual void OnLeaveClick()
	{
		// After leaving, the slot counter starts over and the back button returns to the play
		// menu.
		JoinedLobby.Leave (() =>
		{
			positionIndex = 0;
			backButton.LobbyToPlay();
		});
	}

	/// <summary>
	/// Acts only when the kicked username is the local player, whose view must be in Users. The
	/// dialog and panel switch happen at once, without waiting for the leave to finish.
	/// </summary>
	public void KickPlayer (string username)
	{
		if (Users[username].IsCurrentPlayer)
		{
			JoinedLobby.Leave (() =>
			{
				positionIndex = 0;
			});
			        
			Msf.Events.Fire(Msf.EventNames.ShowDialogBox, 
				DialogBoxData.CreateInfo("You have been kicked from lobby"));

			LobbyPanelManager.singleton.SwitchPanelTo (LobbyPanelManager.singleton.panels);
		}
	}
}
