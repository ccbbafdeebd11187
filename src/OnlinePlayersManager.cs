/*
 * Shows the online users in a scroll view and reloads the list each time the component is enabled.
 * Refresh clears the old rows. If an account is logged in, it sends a request with the username.
 * On success it reads a list of UserPacket from the response bytes and builds one row per user.
 * The loading panel is hidden on every reply path, and the no-players panel appears when the list
 * is empty.
 */
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;


public class OnlinePlayersManager : MonoBehaviour
{

	public static OnlinePlayersManager singleton;


	public GameObject onlinePlayerPrefab;
	public GameObject loadingPanel;
	public GameObject noPlayersPanel;
	public Transform scrollView;
	public Text onlineCount;



	private void Awake()
	{
		if (singleton)
		{
			// Destroy(this) removes only this component; the first instance stays the singleton.
			Destroy(this);
			return;
		}
		singleton = this;
	}


	private void OnEnable()
	{
		Refresh();
	}


	public void Refresh()
	{
		ClearList();
		if (Msf.Client.Auth.AccountInfo == null)
		{
			// Not logged in: the list stays empty and neither panel changes.
			return;
		}
		ShowLoading(true);
		ShowNoPlayers(false);
		var msg = Msf.Create.Message(MsgOperationCode.FRIENDS_REQUEST_ONLINE_USERS, Msf.Client.Auth.AccountInfo.Username);
		Msf.Client.Connection.SendMessage(msg, (status, response) =>
		{
			if (status != ResponseStatus.Success)
			{
				Debug.LogError(GetType() + " | Response from server was not success");
				ShowLoading(false);
				return;
			}
			if (response == null)
			{
				Debug.LogError(GetType() + " | Response from server was null");
				ShowLoading(false);
				return;
			}
			var userPackets = new System.Collections.Generic.List<UserPacket>().FromBytes(response.AsBytes());
			FillList(userPackets);
			ShowLoading(false);
		});
	}

	void ShowLoading(bool show)
	{
		loadingPanel.SetActive(show);
	}
	void ShowNoPlayers(bool show)
	{
		noPlayersPanel.SetActive(show);
	}

	private void FillList(System.Collections.Generic.List<UserPacket> list)
	{
		onlineCount.text = "(" + list.Count + ")";
		if (list.Count == 0)
		{
			ShowNoPlayers(true);
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			var userPacket = list[i];
			GameObject go = Instantiate(onlinePlayerPrefab, scrollView, false);
			go.GetComponent<UserElement>().Setup(userPacket.Username);
			// Even rows (0, 2, 4…) get their first child's image alpha raised by 20/255 for
			// striping; for example, an alpha of 100/255 becomes 120/255.
			if (i % 2 == 0)
			{
				var img = go.transform.GetChild(0).GetComponent<Image>();
				var c = img.color;
				c.a += 20 / 255f;
				img.color = c;
			}
		}
	}


	private void ClearList()
	{

		foreach (Transform tr in scrollView)
		{
			// Unity defers Destroy to the end of the frame, so the children being enumerated are
			// not removed mid-loop.
			Destroy(tr.gameObject);
		}
	}
}
