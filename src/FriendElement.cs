using UnityEngine;
using Barebones.Networking;
using Barebones.MasterServer;

public class FriendElement : MonoBehaviour
{
    public UnityEngine.UI.Text usernameText;
    public FriendStatus status;

    public GameObject buttonsPanel;
    public UnityEngine.UI.Button challengeButton;
    public UnityEngine.UI.Button inviteButton;

    public UnityEngine.UI.Image onlineImg;

    private string username;
    private bool isCollapsed = true;

    /// <summary>
    /// Inicializacia elementu - priradenie mena a jeho statusu
    /// </summary>
    /// <param name="username">Prezývka hráča</param>
    /// <param name="status">Stav hráča</param>
    public void Initialize(string username, FriendStatus status)
    {
        usernameText.text = username;
        this.username = username;
        SetStatus(status);
    }

    /// <summary>
    /// Click na hráča na zobrazenie prípadných tlačidiel na výzvu a na pozvanie
    /// </summary>
    public void OnFriendClick()
    {
        isCollapsed = !isCollapsed;
        buttonsPanel.SetActive(!isCollapsed);
    }

    /// <summary>
    /// Click na challenge button - otvorenie panelu ChallengePanel
    /// </summary>
    public void OnChallengeClick()
    {
        ChallengePacket packet = new ChallengePacket()
        {
            UserFrom = Msf.Client.Auth.AccountInfo.Username,
            UserTo = username
        };

        ClientFriendsController.singleton.ShowChallengePanel(packet);
    }

    /// <summary>
    /// Click na remove hráča - poslanie requestu na odstranenie z priateľov
    /// </summary>
    public void OnRemoveClick()
    {
        FriendsPacket packet = new FriendsPacket()
        {
            Friend1 = Msf.Client.Auth.AccountInfo.Username,
            Friend2 = username
        };

        IMessage message = Msf.Create.Message(MsgOperationCode.FRIENDS_REMOVE, packet);
        Msf.Client.Connection.SendMessage(message, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Something went wrong. Can't remove friend, try again later"));
                Debug.LogError(GetType() + " | Problem with sending remove friend request - " + response.AsString());
                return;
            }

            ClientFriendsController.singleton.RemoveFriend(username);
        });
    }

    /// <summary>
    /// Click na invitation hráča - poslanie requestu s pozvaním do lobby
    /// </summary>
    public void OnInviteClick()
    {
        if (Msf.Client.Lobbies.LastJoinedLobby == null || Msf.Client.Lobbies.LastJoinedLobby.HasLeft)
        {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("You are not in lobby, join or create one, then invite your friend"));
            return;
        }

        LobbyInvitePacket packet = new LobbyInvitePacket()
        {
            UserFrom = Msf.Client.Auth.AccountInfo.Username,
            UserTo = username,
            LobbyID = Msf.Client.Lobbies.LastJoinedLobby.Id,
            LobbyName = Msf.Client.Lobbies.LastJoinedLobby.LobbyName
        };

        IMessage message = Msf.Create.Message(MsgOperationCode.FRIENDS_PARTY_INVITE, packet);
        Msf.Client.Connection.SendMessage(message, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Debug.LogError(GetType() + " | Problem with sending invite request - " + response.AsString());
                return;
            }
        });
    }

    /// <summary>
    /// Nastavovanie stavu hráča
    /// </summary>
    /// <param name="status">Stav hráča</param>
    public void SetStatus(FriendStatus status)
    {
        FindPosition(this.status, status);

        //na zaklade ziadaneho stavu sa nastavi pozicia v hierarchií
        this.status = status;

        //na zaklade stavu sa zobrazi prip. nezobrazi tlacidlo na challenge prip. invite
        challengeButton.gameObject.SetActive(status == FriendStatus.Online);
        inviteButton.gameObject.SetActive(status == FriendStatus.Online);

        switch (status)
        {
            case FriendStatus.Online:
                onlineImg.color = ClientFriendsController.singleton.readyColor;
                break;
            case FriendStatus.InGame:
                onlineImg.color = ClientFriendsController.singleton.inGameColor;
                break;
            case FriendStatus.Offline:
                onlineImg.color = ClientFriendsController.singleton.offlineColor;
                break;
            case FriendStatus.Away:
                onlineImg.color = ClientFriendsController.singleton.awayColor;
                break;
            default:
                Debug.LogError(GetType() + " | Unknown status");
                break;

        }
    }

    /// <summary>
    /// Funkcia na zistenie spravnej pozicie prvku v list viewri podla jeho stavu - dochadza k ratiu indexu hraca v hierarchii
    /// </summary>
    /// <param name="previousStatus">Stav hraca pred zmenou</param>
    /// <param name="actualStatus">Aktuálny stav hráča</param>
    private void FindPosition(FriendStatus previousStatus, FriendStatus actualStatus)
    {
        int selfIndex;

        //do vacsieho - blizsie k vychodiskovemu index u
        if (((int)actualStatus - (int)previousStatus) < 0)
        {
            selfIndex = transform.GetSiblingIndex();
            Transform listView = transform.parent;
            selfIndex = (selfIndex + 1) != listView.childCount ? (selfIndex + 1) : selfIndex;

            while (selfIndex < listView.childCount && (int)listView.GetChild(selfIndex).GetComponent<FriendElement>().status > (int)actualStatus)
            {
                selfIndex++;
            }
            while (selfIndex < listView.childCount && listView.GetChild(selfIndex).GetComponent<FriendElement>().status == actualStatus && (listView.GetChild(selfIndex).GetComponent<FriendElement>().username.CompareTo(username) < 0))
            {
                selfIndex++;
            }
            selfIndex--;
        }
        //je to rovnake - radenie podla abecedy
        else if (((int)actualStatus - (int)previousStatus) == 0)
        {
            selfIndex = transform.GetSiblingIndex();
            Transform listView = transform.parent;
            selfIndex--;

            while (selfIndex >= 0 && listView.GetChild(selfIndex).GetComponent<FriendElement>().username.CompareTo(username) > 0)
            {
                selfIndex--;
            }
            selfIndex++;           
        }
        //do mensieho - vzdalenejsie od vychodiskoveho indexu 0
        else
        {
            selfIndex = transform.GetSiblingIndex();
            Transform listView = transform.parent;
            selfIndex = selfIndex != 0 ? (selfIndex - 1) : selfIndex;

            while (selfIndex >= 0 && (int)listView.GetChild(selfIndex).GetComponent<FriendElement>().status < (int)actualStatus)
            {
                selfIndex--;
            }
            while (selfIndex >= 0 && (listView.GetChild(selfIndex).GetComponent<FriendElement>().status == actualStatus && (listView.GetChild(selfIndex).GetComponent<FriendElement>().username.CompareTo(username) > 0)))
            {
                selfIndex--;
            }
            selfIndex++;
        }

        transform.SetSiblingIndex(selfIndex);
    }
}
