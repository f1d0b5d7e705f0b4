/*
 * Shows one lobby member: name, ready sprite, master icon, and ball and trail looks taken from
 * shop items. Setup fills it from LobbyMemberData, and later calls to SetReady, SetMaster and the
 * index setters keep it current. Holding the pointer on another player's view long enough shows
 * its popup buttons. Kick and friend requests go to the master server, and a failure shows an
 * error dialog.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;

public class LobbyPlayer : MonoBehaviour
{
	public OnPointerUp removePlayerButton;
	public GameObject masterIcon;
	/// <summary>
	/// Child index under ShopManager's ballsParent; SetBallIndex keeps it in step with the ball
	/// material.
	/// </summary>
	public int ballIndex;
	/// <summary>
	/// Child index under ShopManager's trailsParent; SetTrailIndex keeps it in step with the trail
	/// material.
	/// </summary>
	public int trailIndex;
	public SpriteRenderer statusIndicator;
	public Sprite statusReady;
	public Sprite statusNotReady;
	public OnPointerUp addFriendButton;

	public GameObject popupButtons;
	public TextMesh playerName;

	public LobbyMemberData RawData { get; protected set; }
	public bool IsCurrentPlayer { get; set; }

	public bool IsMaster { get; set; }

	public bool IsReady { get; protected set; }

	private bool isPointerIn;
	/// <summary>
	/// Seconds the pointer has been held over this view; entering or leaving the view resets it to
	/// 0.
	/// </summary>
	private float timer;
	public float timeToShowPopup = 1f;

	/// <summary>
	/// isCurrentAndMaster decides whether the kick button is usable. The list passes true when the
	/// local user is game master and this view belongs to someone else.
	/// </summary>
	public void Setup (LobbyMemberData data, bool isCurrentAndMaster)
	{
		RawData = data;

		playerName.text = data.Username;

		SetReady (data.IsReady);

		masterIcon.SetActive (IsMaster && !IsCurrentPlayer);

		// Property values are read with int.Parse, so a value that is not a number throws
		// FormatException.
		if (data.Properties.ContainsKey (LobbyInfo.BALL_INDEX_PROPERTY))
		{
			SetBallIndex (int.Parse (data.Properties[LobbyInfo.BALL_INDEX_PROPERTY]));
		}

		if (data.Properties.ContainsKey (LobbyInfo.TRAIL_INDEX_PROPERTY))
		{
			SetTrailIndex (int.Parse (data.Properties[LobbyInfo.TRAIL_INDEX_PROPERTY]));
		}
		

		// remove button
		removePlayerButton.SetInteractable (isCurrentAndMaster);

		// add friend button
		if (IsCurrentPlayer)
		{
			return;
		}
		
		// The button is usable only for players who are not already friends of the local user.
		addFriendButton.SetInteractable (!ClientFriendsController.singleton.IsMyFriend(data.Username));
	}

	/// <summary>
	/// Unity calls this every frame while the mouse stays pressed after a press on this object's
	/// collider. Example: with timeToShowPopup 1 at 60 fps, the popup appears after about 60 frames
	/// of holding inside the view. Leaving the view resets the count.
	/// </summary>
	private void OnMouseDrag()
	{
		if (isPointerIn == false || IsCurrentPlayer)
		{
			return;
		}

		timer += Time.deltaTime;

		if (timer >= timeToShowPopup)
		{
			popupButtons.SetActive (true);
		}
	}

	private void OnMouseEnter()
	{
		isPointerIn = true;
		timer = 0f;
	}

	private void OnMouseExit()
	{
		isPointerIn = false;
		timer = 0f;
	}

	/// <summary>
	/// Copies texture and colour from the shop item at that child index. An index outside the
	/// children makes GetChild throw. Renderer.material gives this renderer its own material
	/// instance, so other views are not changed.
	/// </summary>
	public void SetTrailIndex(int trailIndex)
	{
		this.trailIndex = trailIndex;

		var trailInit = ShopManager.singleton.trailsParent.transform.GetChild(trailIndex).GetComponent<ShopElementsInit>();
		var trailTexture = trailInit.GetTrailTexture();
		var trailColor = trailInit.GetTrailColor();

		var trailMaterial = GetComponent<LineRenderer>().material;

		trailMaterial.mainTexture = trailTexture;
		trailMaterial.color = trailColor;

	}

	/// <summary>
	/// Works like SetTrailIndex, but uses the balls parent and the MeshRenderer's material.
	/// </summary>
	public void SetBallIndex(int ballIndex)
	{
		this.ballIndex = ballIndex;

		var ballInit = ShopManager.singleton.ballsParent.transform.GetChild(ballIndex).GetComponent<ShopElementsInit>();
		var ballTexture = ballInit.GetBallTexture();
		var ballColor = ballInit.GetBallColor();

		var ballMaterial = GetComponent<MeshRenderer>().material;

		ballMaterial.mainTexture = ballTexture;
		ballMaterial.color = ballColor;

	}

	public void SetReady (bool isReady)
	{
		IsReady = isReady;
		statusIndicator.sprite = IsReady ? statusReady : statusNotReady;
	}

	public void SetReadyStatusVisibility (bool isVisible)
	{
		if (gameObject == null)
		{
			return;
		}

		statusIndicator.gameObject.SetActive (isVisible);
	}

	public void Reset ()
	{
		playerName.text = string.Empty;
		SetReady (false);
	}

	public void DestroyMe ()
	{
		Destroy (gameObject);
	}

	/// <summary>
	/// A false enableKick leaves the kick button as it is; this method only ever turns it on.
	/// </summary>
	public void SetMaster (bool isMaster, bool enableKick)
	{
		IsMaster = isMaster;
		masterIcon.SetActive (isMaster);

		if (enableKick)
		{
			removePlayerButton.SetInteractable (enableKick);
		}
	}

	/// <summary>
	/// Uses the last joined lobby's id and this member's username. Success needs no local action
	/// here; a failure is logged and shown in a dialog.
	/// </summary>
	public void OnKickClick ()
	{
		// Send a request to a master to kick this user
		var msg = new LobbyKickMemberPacket
		{
			LobbyID = Msf.Client.Lobbies.LastJoinedLobby.Id,
			MemberName = RawData.Username
		};

		Msf.Client.Connection.SendMessage ((short) MsfOpCodes.KickMemberFromLobby, msg, (status, response) =>
		{
			if (status != ResponseStatus.Success)
			{
				Logs.Error ("Error during kicking player: " + response);
				Msf.Events.Fire (Msf.EventNames.ShowDialogBox,
					DialogBoxData.CreateError ("Can't kick player " + RawData.Username));
			}
		});
	}

	/// <summary>
	/// Friend1 is the logged-in account and Friend2 is this member. On failure the server's
	/// response text is shown in a dialog.
	/// </summary>
	public void OnAddFriendClick ()
	{
		var message = new FriendsPacket
		{
			Friend1 = Msf.Client.Auth.AccountInfo.Username,
			Friend2 = this.RawData.Username,
		};

		Msf.Client.Connection.SendMessage (Msf.Create.Message ((short) MsfOpCodes.FriendRequest, message), (status, response) =>
		{
			if (status != ResponseStatus.Success)
			{
				Msf.Events.Fire(Msf.EventNames.ShowDialogBox,
					DialogBoxData.CreateError(response.AsString()));

				Debug.LogError (GetType() + " | Problem with sending friend request - " + response.AsString());

				return;
			}
		});
	}
}
