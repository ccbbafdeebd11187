/*
 * Shows one user name in a list and, on challenge, builds a packet from the logged-in account to
 * that user and hands it to the friends controller.
 */
using UnityEngine;
using UnityEngine.UI;
using Barebones.MasterServer;

public class UserElement : MonoBehaviour 
{
	public Text usernameText;

	public void Setup(string username)
	{
		usernameText.text = username;
	}

	public void Challenge()
	{
		ChallengePacket packet = new ChallengePacket();
		packet.UserFrom = Barebones.MasterServer.Msf.Client.Auth.AccountInfo.Username;
		packet.UserTo = usernameText.text;

		ClientFriendsController.singleton.ShowChallengePanel(packet);
	}
}
