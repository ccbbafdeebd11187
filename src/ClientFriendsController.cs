/*
 * Keeps the signed-in player's friends list and pending friend requests in step with the master
 * server and shows them as prefab-built UI elements. Awake must run before login: it claims the
 * singleton, makes the two dictionaries and subscribes to LoggedIn. OnLoggedIn registers the
 * friend, lobby-invite and challenge message handlers, then asks the server for the friend list
 * and pending invites, and each list is rebuilt from its reply. Later server messages add or
 * remove single entries, update statuses or pass challenges and invites to the popup, challenge
 * and waiting panels. The running counters and header texts are updated on each of these changes.
 */
using System.Collections.Generic;
using System.Linq;
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;

public class ClientFriendsController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static ClientFriendsController singleton;

    public Transform friendsParent;

    public GameObject friendElementPrefab;

    public Transform requestParent;

    public GameObject requestElementPrefab;

    public Transform lobbyPanel;

    public PopupPanelManager popupPanel;

    public CreateGamePanel challengePanel;

    public WaitingPanel waitingPanel;

    [Header("References")]
    public Text usernameText;

    public Text onlineText;

    public Text requestsText;

    public Text requestsCircleText;

    public Text onlineCircleText;

    public Text statusText;

    public Button addFriendButton;

    /// <summary>
    /// Keyed by username and matched one-to-one with the elements under friendsParent; IsMyFriend
    /// and the status handler look friends up here.
    /// </summary>
    private Dictionary<string, FriendElement> friends;

    private Dictionary<string, RequestElement> requests;

    /// <summary>
    /// Number of entries in friends whose status is not Offline; AddFriend, RemoveFriend and
    /// OnFriendStatusChanged change it, and ClearFriendList resets it.
    /// </summary>
    private int onlineCount = 0;

    /// <summary>
    /// Kept equal to requests.Count by AddRequest, RemoveRequest and ClearRequestsList.
    /// </summary>
    private int requestsCount = 0;

    /// <summary>
    /// Local player's own status; it starts at the enum's default value until ChangeMyStatus is
    /// called.
    /// </summary>
    private FriendStatus status;

    [Header("Status colors")]
    public Color readyColor = new Color32(0, 201, 26, 255);
    public Color inGameColor = new Color32(18, 97, 174, 255);
    public Color awayColor = new Color32(246, 104, 4, 255);
    public Color offlineColor = new Color32(191, 0, 0, 255);

    public FriendStatus oldStatus = FriendStatus.Online;

    private void Awake()
    {
        // Returning here skips the LoggedIn subscription, so a duplicate controller never adds a
        // second handler.
        if (singleton != null)
        {
            Debug.LogWarning(GetType() + " | Singleton uz existuje, nicim");
            Destroy(gameObject);
            return;
        }

        singleton = this;

        Msf.Client.Auth.LoggedIn += OnLoggedIn;


        friends = new Dictionary<string, FriendElement>();
        requests = new Dictionary<string, RequestElement>();
    }


    /// <summary>
    /// Only updates local state and UI and sends nothing to the server; the add-friend button is
    /// usable only while Online, and a status other than the three handled here changes just status
    /// and oldStatus.
    /// </summary>
    public void ChangeMyStatus(FriendStatus newStatus)
    {
        oldStatus = status;
        status = newStatus;

        if (newStatus == FriendStatus.Online)
        {
            statusText.text = "Online";
            statusText.color = readyColor;
            addFriendButton.interactable = true;
        }
        else if (newStatus == FriendStatus.Away)
        {
            statusText.text = "Away";
            statusText.color = awayColor;
            addFriendButton.interactable = false;
        }
        else if (newStatus == FriendStatus.Offline)
        {
            statusText.text = "Offline";
            statusText.color = offlineColor;
            addFriendButton.interactable = false;
        }
    }

    public void ShowChallengePanel(ChallengePacket packet)
    {
        challengePanel.ShowChallenge(packet);
    }

    private void OnLoggedIn()
    {
        var username = ReklamySkript.uzivatelskeMeno;

        Msf.Connection.SetHandler(MsgOperationCode.FRIENDS_CHANGE_STATUS, OnFriendStatusChanged);
        Msf.Connection.SetHandler(MsgOperationCode.FRIENDS_REQUEST_ACCEPTED, OnAddFriend);
        Msf.Connection.SetHandler(MsgOperationCode.FRIENDS_REMOVE, OnRemoveFriend);

        Msf.Connection.SetHandler(MsgOperationCode.FRIENDS_PARTY_INVITE, OnLobbyInvite);
        Msf.Connection.SetHandler(MsgOperationCode.FRIENDS_SEND_REQUEST, OnFriendRequest);

        Msf.Connection.SetHandler(MsgOperationCode.FRIENDS_CHALLENGE,OnChallengeReceived);
        Msf.Connection.SetHandler(MsgOperationCode.FRIENDS_CHALLENGE_ACCEPT,OnChallengeAccepted);
        Msf.Connection.SetHandler(MsgOperationCode.FRIENDS_CHALLENGE_DECLINE,OnChallengeDeclined);

        Msf.Connection.SetHandler(MsgOperationCode.FRIENDS_CHALLENGE_CANCEL, OnChallengeCanceled);

        // The list and invite requests run independently, and each success callback replaces its
        // whole list; on failure the existing list is left as it is.
        var msg = Msf.Create.Message(MsgOperationCode.FRIENDS_REQUEST_LIST, username);
        Msf.Client.Connection.SendMessage(msg, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Debug.LogError(GetType() + " | Response from server was not success");
                return;
            }

            //Pokud se nam vratily data ze serveru
            var friends = new List<UserPacket>().FromBytes(response.AsBytes());
            //Nacist data z nasi odpovedi
            InitializeFriendList(friends, username);
        });

        msg = Msf.Create.Message(MsgOperationCode.FRIENDS_REQUEST_INVITES, username);
        Msf.Client.Connection.SendMessage(msg, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Debug.LogError(GetType() + " | Response from server was not success");
                return;
            }

            //Pokud se nam vratily data ze serveru
            var senders = new List<string>().FromBytes(response.AsBytes());
            //Nacist data z nasi odpovedi
            InitializeRequestsList(senders, username);
        });
    }


    private void OnChallengeCanceled(IIncommingMessage message)
    {
        var packet = message.Deserialize<ChallengePacket>(new ChallengePacket());

        popupPanel.RemoveChallenge(packet);
    }

    private void OnChallengeReceived(IIncommingMessage message)
    {
        var packet = message.Deserialize<ChallengePacket>(new ChallengePacket());

        popupPanel.ShowChallenge(packet);
    }

    private void OnChallengeAccepted(IIncommingMessage message)
    {
        var username = message.AsString();

        waitingPanel.AcceptedShow(username);
    }

    private void OnChallengeDeclined(IIncommingMessage message)
    {
        var username = message.AsString();

        waitingPanel.DeclineShow(username);
    }

    private void OnLobbyInvite(IIncommingMessage message)
    {
        var packet = message.Deserialize<LobbyInvitePacket>(new LobbyInvitePacket());

        popupPanel.ShowLobbyInvite(packet);
    }

    private void OnFriendRequest(IIncommingMessage message)
    {
        var name = message.AsString();
        AddRequest(name);
    }

    private void OnRemoveFriend(IIncommingMessage message)
    {
        var username = message.AsString();

        RemoveFriend(username);
    }

    /// <summary>
    /// A pending request from the same user is removed first, so the user does not stay listed as
    /// both a request and a friend.
    /// </summary>
    private void OnAddFriend(IIncommingMessage message)
    {
        var friend = message.Deserialize<UserPacket>(new UserPacket());
        if (requests.ContainsKey(friend.Username))
        {
            RemoveRequest(friend.Username);
        }
        AddFriend(friend);
    }

    public bool IsMyFriend(string username)
    {
        return friends.ContainsKey(username);
    }

    //Pri nacitani
    private void InitializeRequestsList(List<string> senders, string username)
    {
        ClearRequestsList();

        foreach (var sender in senders)
        {
            AddRequest(sender);
        }

        SetRequestsText();

    }

    /// <summary>
    /// Duplicate names are ignored, so a request both in the initial invite list and in a live
    /// message is shown once.
    /// </summary>
    private void AddRequest(string name)
    {
        if (requests.ContainsKey(name))
            return;
        var obj = Instantiate(requestElementPrefab, requestParent, false);

        var requestElement = obj.GetComponent<RequestElement>();

        requestElement.Initialize(name);

        requestsCount++;

        requests.Add(name, requestElement);

        SetRequestsText();
    }

    /// <summary>
    /// The indexer throws KeyNotFoundException for an unknown name, so callers must check the key
    /// first, as OnAddFriend does.
    /// </summary>
    public void RemoveRequest(string name)
    {
        Destroy(requests[name].gameObject);
        requests.Remove(name);
        requestsCount--;
        SetRequestsText();
    }

    /// <summary>
    /// For example, a count of 2 gives "Requests (2)" and a badge of "2"; at zero the request
    /// container and the badge's parent are hidden.
    /// </summary>
    private void SetRequestsText()
    {
        requestsText.text = "Requests (" + requestsCount + ")";
        requestsCircleText.text = requestsCount.ToString();
        requestParent.gameObject.SetActive(requestsCount > 0);
        requestsCircleText.transform.parent.gameObject.SetActive(requestsCount > 0);
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, which does not matter here because callers add
    /// new elements only after this clears the dictionary.
    /// </summary>
    private void ClearRequestsList()
    {
        requests.Clear();
        requestsCount = 0;
        foreach (Transform child in requestParent)
        {
            Destroy(child.gameObject);
        }
    }


    //Pri nacitani
    private void InitializeFriendList(List<UserPacket> friends,string username)
    {
        usernameText.text = username;
        ClearFriendList();
        foreach (var friend in friends)
        {
            AddFriend(friend);
        }

        SetOnlineText();
    }

    /// <summary>
    /// Duplicates are ignored; a friend counts as online when their status is anything but Offline.
    /// </summary>
    private void AddFriend(UserPacket friend)
    {
        if (friends.ContainsKey(friend.Username))
        {
            return;
        }

        var obj = Instantiate(friendElementPrefab, friendsParent, false);

        var friendElement = obj.GetComponent<FriendElement>();

        friendElement.Initialize(friend.Username, friend.Status);

        if (friend.Status != FriendStatus.Offline)
            onlineCount++;

        // If the friend is in the lobby the player has joined and not left, that member's
        // add-friend button is disabled so they cannot be added twice.
        if (Msf.Client.Lobbies.LastJoinedLobby!=null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft)
        {
            var lobby = Msf.Client.Lobbies.LastJoinedLobby;

            if (lobby.Members.ContainsKey(friend.Username))
            {
                if(lobbyPanel == null)
                {
                    // The lobby panel is found lazily by name; First throws if no LobbyPlayer has
                    // a matching name.
                    lobbyPanel = GameObject.Find("SpawnPoints").transform;
                }
                
                lobbyPanel.GetComponentsInChildren<LobbyPlayer>(true).First(p => p.name == friend.Username).addFriendButton.SetInteractable(false);
            }
        }

        friends.Add(friend.Username, friendElement);

        SetOnlineText();
    }

    /// <summary>
    /// Throws for a name not in friends; reading the status right after Destroy still works because
    /// Unity destroys the object at the end of the frame.
    /// </summary>
    public void RemoveFriend(string name)
    {
        Destroy(friends[name].gameObject);
        if (friends[name].status != FriendStatus.Offline)
            onlineCount--;
        friends.Remove(name);
        // Mirrors AddFriend: a removed friend who is still in the joined lobby gets their
        // add-friend button enabled again.
        if (Msf.Client.Lobbies.LastJoinedLobby!=null && !Msf.Client.Lobbies.LastJoinedLobby.HasLeft)
        {
            var lobby = Msf.Client.Lobbies.LastJoinedLobby;

            if (lobby.Members.ContainsKey(name))
            {
                if (lobbyPanel == null)
                {
                    lobbyPanel = GameObject.Find("SpawnPoints").transform;
                }

                lobbyPanel.GetComponentsInChildren<LobbyPlayer>(true).First(p => p.name == name).addFriendButton.SetInteractable(true);
            }
        }
        SetOnlineText();
    }

    private void SetOnlineText()
    {
        // For example, 3 online friends out of 5 gives "Friends (3/5)" and a badge of "3".
        onlineText.text = "Friends (" + onlineCount + "/" + friends.Count + ")";
        onlineCircleText.text = onlineCount.ToString();
    }

    private void ClearFriendList()
    {
        friends.Clear();
        onlineCount = 0;
        foreach (Transform child in friendsParent)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// The online count changes only when the status crosses Offline: Offline to Away adds one,
    /// Online to Offline subtracts one, and Away to Online leaves it unchanged.
    /// </summary>
    private void OnFriendStatusChanged(IIncommingMessage message)
    {
        var friend = message.Deserialize<UserPacket>(new UserPacket());
        if (!friends.ContainsKey(friend.Username))
        {
            // A status update for an unknown user is logged and ignored, and nothing is created
            // for it.
            Debug.LogError("Friend '" + friend.Username + "' is not my friend? Dictionary does not contain it, why i received this packet?");
            return;
        }

        if (friends[friend.Username].status == FriendStatus.Offline && friend.Status != FriendStatus.Offline)
        {
            onlineCount++;
        }
        else if (friends[friend.Username].status != FriendStatus.Offline && friend.Status == FriendStatus.Offline)
        {
            onlineCount--;
        }

        friends[friend.Username].SetStatus(friend.Status);

        SetOnlineText();
    }


    /// <summary>
    /// User clicked on add player button.
    /// </summary>
    public void OnAddPlayerUsernameClick()
    {

        // Opens a text-input dialog; the text the user enters is passed to FindAndAddPlayer.
        Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateTextInput("Enter friend's username:", FindAndAddPlayer, "ADD"));
    }

    /// <summary>
    /// Sends a friend request to the player with the given username
    /// </summary>
    /// <param name="username"></param>
    private void FindAndAddPlayer(string username)
    {
        // The sender's name comes from the authenticated account info, and the name the user typed
        // is sent as the target.
        var packet = new FriendsPacket
        {
            Friend1 = Msf.Client.Auth.AccountInfo.Username,
            Friend2 = username
        };

        var msg = Msf.Create.Message(MsgOperationCode.FRIENDS_SEND_REQUEST, packet);
        // A successful reply changes nothing locally; the friend list changes only through the
        // handlers registered in OnLoggedIn.
        Msf.Client.Connection.SendMessage(msg, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                // The server's error text is shown to the user in a dialog and also logged.
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Debug.LogError(GetType() + " | Response from server was not success " + response.AsString());
                return;
            }
        });
    }
}
