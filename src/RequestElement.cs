/*
 * Shows one pending friend request in a list and keeps the list sorted by username as each row is
 * initialized. It sends accept or decline messages to the master server with the request's
 * username and the logged-in account's name. Either action reports a failure with an error dialog
 * and a log line. A successful decline also asks ClientFriendsController to remove the request.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;

public class RequestElement : MonoBehaviour {
    public Text usernameText;

    private string username;

    /// <summary>
    /// The username is stored before FindPosition runs because the sorting compares this row's
    /// username with its siblings' usernames.
    /// </summary>
    public void Initialize(string username) {
        usernameText.text = username;
        this.username = username;
        FindPosition();
    }

    /// <summary>
    /// Works as an insertion step. It expects every earlier sibling to be a RequestElement already
    /// in order. Starting from the previous sibling, it walks back while that sibling's name sorts
    /// after this one, then moves this row just past where it stopped. Example: with "ann", "cat"
    /// and a new "bob" at index 2, the walk starts at 1, passes "cat" because it sorts after "bob",
    /// stops at "ann" at index 0, and places "bob" at index 1.
    /// </summary>
    private void FindPosition() {

        int myIndex = transform.GetSiblingIndex();
        Transform parent = transform.parent;

        // At index 0 there is no previous sibling, so the loop compares the row with itself.
        // CompareTo returns 0, which ends the loop at once.
        myIndex = myIndex != 0 ? myIndex - 1 : myIndex;

        for (; myIndex >= 0 && parent.GetChild(myIndex).GetComponent<RequestElement>().username.CompareTo(username) > 0; myIndex--) { }

        myIndex++;

        transform.SetSiblingIndex(myIndex);
    }

    public void OnAcceptClick() {
        if (string.IsNullOrEmpty(username)) {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Unknown username"));
            Debug.LogError(GetType() + " | Problem with accepting request - Unknown username on request (NULL or '')");
            return;
        }

        // Friend1 is the user who sent the request shown on this row. Friend2 is the logged-in
        // account answering it.
        FriendsPacket packet = new FriendsPacket() {
            Friend1 = username,
            Friend2 = Msf.Client.Auth.AccountInfo.Username
        };

        var msg = Msf.Create.Message(MsgOperationCode.FRIENDS_ACCEPT_REQUEST, packet);
        // The callback only handles failure. Nothing is done locally when the accept succeeds.
        Msf.Client.Connection.SendMessage(msg, (status, response) => {
            if(status != ResponseStatus.Success) {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Debug.LogError(GetType() + " | Problem with accepting request - " + response.AsString());
                return;
            }
        });
    }

    public void OnDeclineClick() {
        if (string.IsNullOrEmpty(username)) {
            Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError("Unknown username"));
            Debug.LogError(GetType() + " | Problem with accepting request - Unknown username on request (NULL or '')");
            return;
        }

        FriendsPacket packet = new FriendsPacket() {
            Friend1 = username,
            Friend2 = Msf.Client.Auth.AccountInfo.Username
        };

        var msg = Msf.Create.Message(MsgOperationCode.FRIENDS_DECLINE_REQUEST, packet);
        Msf.Client.Connection.SendMessage(msg, (status, response) => {
            if (status != ResponseStatus.Success) {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(response.AsString()));
                Debug.LogError(GetType() + " | Problem with declining request - " + response.AsString());
                return;
            }

            // This runs only on a successful reply, so a failed decline leaves the request in
            // place.
            ClientFriendsController.singleton.RemoveRequest(username);
        });
    }
}
