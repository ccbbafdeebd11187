using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;

/// <summary>
/// View for a single lobby player in lobby scene
/// </summary>
public class LobbyPlayer : MonoBehaviour
{
	public OnPointerUp removePlayerButton;
	public GameObject masterIcon;
	public int ballIndex; //uchova poradove cislo aktualne vybranej gulicky
	public int trailIndex; //uchova poradove cislo aktualne vybranej stopy
	public SpriteRenderer statusIndicator;
	public Sprite statusReady;
	public Sprite statusNotReady;

	public OnPointerUp addFriendButton;
	public GameObject popupButtons;
	public TextMesh playerName;

	private bool isPointerIn = false;
	private float timer = 0f;

	public float timeToShowPopup = 1f;

	public LobbyMemberData RawData { get; protected set; }
	public bool IsCurrentPlayer {get;set;}
	public bool IsMaster {get;set;}
    public bool IsReady { get; protected set; }

    /// <summary>
    /// Setup member attributes
    /// </summary>
    /// <param name="data"></param>
    public void Setup(LobbyMemberData data, bool isCurrentAndMaster)
	{
		RawData = data;
		// Set name
		playerName.text = data.Username;

		SetReady(data.IsReady);
        
		masterIcon.SetActive(IsMaster && !IsCurrentPlayer);

		// Update ball and trail indexes (it needs to be set even if it already has its index bcs
		// x-axis positioning update)
		if (data.Properties.ContainsKey(LobbyInfo.BALL_INDEX_PROPERTY))
			SetBallIndex(int.Parse(data.Properties[LobbyInfo.BALL_INDEX_PROPERTY]));

		if (data.Properties.ContainsKey(LobbyInfo.TRAIL_INDEX_PROPERTY))
			SetTrailIndex(int.Parse(data.Properties[LobbyInfo.TRAIL_INDEX_PROPERTY]));

		removePlayerButton.SetInteractable(isCurrentAndMaster); // button aktivny iba pre mastra

		// Setup add friend button, ak ide o hraca koho sme display, tak button doesnt make sense
		if (!IsCurrentPlayer)
			addFriendButton.SetInteractable(!ClientFriendsController.singleton.IsMyFriend(data.Username));		
	}

	private void OnMouseDrag()
	{
		if (!(isPointerIn && !IsCurrentPlayer))
			return;

		timer += Time.deltaTime;
		if (timer >= timeToShowPopup)
			popupButtons.SetActive(true);
	}

	private void OnMouseEnter()
	{
		isPointerIn = true;
		timer = 0;
	}

	private void OnMouseExit()
	{
		isPointerIn = false;
		timer = 0;
	}

	public void SetTrailIndex(int trailIndex)
	{
		this.trailIndex = trailIndex;
		ShopElementsInit trail = ShopManager.singleton.trailsParent.transform.GetChild(trailIndex).GetComponent<ShopElementsInit>();
		Texture trailTex = trail.GetTrailTexture();
		Color trailColor = trail.GetTrailColor();

		Material m = GetComponent<LineRenderer>().material;
		m.mainTexture = trailTex;
		m.color = trailColor;
	}

	public void SetBallIndex(int ballIndex)
	{
		this.ballIndex = ballIndex;
		ShopElementsInit ball = ShopManager.singleton.ballsParent.transform.GetChild(ballIndex).GetComponent<ShopElementsInit>();
		Texture ballTex = ball.GetBallTexture();
		Color ballColor = ball.GetBallColor();

		Material m = GetComponent<MeshRenderer>().material;
		m.mainTexture = ballTex;
		m.color = ballColor;
	}

	public void SetReady(bool isReady)
	{
		IsReady = isReady;
		statusIndicator.sprite = IsReady ? statusReady : statusNotReady;
	}

	public void SetReadyStatusVisibility(bool isVisible)
	{
		// If the gameobject was destroyed
		if (gameObject == null) return;
        
		statusIndicator.gameObject.SetActive(isVisible);
	}

	/// <summary>
	/// Clears the ui, back to defaults
	/// </summary>
	public void Reset()
	{
		playerName.text = string.Empty;
		SetReady(false);
	}

	public void DestroyMe()
	{
		Destroy(gameObject);
	}

	public void SetMaster(bool isMaster, bool enableKick)
	{
		IsMaster = isMaster;
		masterIcon.SetActive(isMaster);

		// toaster buttons for master
		removePlayerButton.SetInteractable(enableKick);
	}

	public void OnKickClick()
	{
		var packet = new LobbyKickMemberPacket
		{
			LobbyID = Msf.Client.Lobbies.LastJoinedLobby.Id,
			MemberName = RawData.Username
		};

		Msf.Client.Connection.SendMessage(MessageHelper.Create(MsgOperationCode.LOBBY_KICK_MEMBER, packet), (status, response) =>
		{
			if (status != ResponseStatus.Success)
			{
				Logs.Error("Error during kicking player: " + response);
				Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Can't kick player " + RawData.Username));
			}
		});
	}

	public void OnAddFriendClick()
	{
		// Vytvori packet na registraciu eventu
		var request = new FriendsPacket()
		{
			Friend1 = Msf.Client.Auth.AccountInfo.Username,
			Friend2 = RawData.Username
		};

		// Dispatch spravu so serverom + ocakavanie callbacku
		Msf.Client.Connection.SendMessage(Msf.Create.Message(MsgOperationCode.FRIENDS_SEND_REQUEST, request),
			(status, response) =>
			{
				if (status != ResponseStatus.Success)
				{
					Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
					Debug.LogError(GetType() + " | Problem with sending friend request - " + response.AsString());
					return;
				}
			}
		);
	}

	void OnDestroy()
	{
		LobbyPlayerList.singleton.RemoveUser(RawData.Username, this);
	}
}
