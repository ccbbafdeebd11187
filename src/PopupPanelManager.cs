/*
 * A queue of invite popups for lobby invites and challenges. Each Show call adds a PanelData entry
 * and tries ShowPanel. ShowPanel displays the oldest entry only while the popup is inactive and
 * its parent is active. The popup slides in with the "dole" trigger and out with "hore". Update
 * notices when it has moved off screen, deactivates it and shows the next entry. Accept and
 * Decline run the current entry's action and then close the popup.
 */
using Barebones.MasterServer;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupPanelManager : MonoBehaviour
{
    public Text inviteText;
    public Text playerNameText;
    public Button acceptButton;
    public Button declineButton;
    public GameObject lobbyPanel;
    public GameObject challengePanel;
    [Header("Lobby panel")]
    public string lobbyInviteString = "Invited you to lobby:";
    public Text lobbyNameText;
    [Header("Challenge panel")]
    public string challengeString = "Wanna challenge you:";
    public Image mapImage;
    public Image randomImage;
    public Text holeText;

    private List<PanelData> panelQueue = new List<PanelData>();
    private PanelData data;
    private Animator anim;
    private RectTransform trans;
    private bool isVisible;
    private bool wasVisible;

    private enum PanelType
    {
        LobbyInvite,
        ChallengeInvite
    }

    private class PanelData
    {
        public PanelType Type;
        public string InviteText;
        public string PlayerNameText;
        public Action AcceptAction;
        public Action DeclineAction;
        public LobbyInvitePacket LobbyPacket;
        public ChallengePacket ChallengePacket;
    }

    private void Start()
    {
        acceptButton.onClick.AddListener(OnAcceptClick);
        declineButton.onClick.AddListener(OnDeclineClick);
        anim = GetComponent<Animator>();
        // Hidden at start; ShowPanel treats an inactive object as free to show the next entry.
        gameObject.SetActive(false);
        trans = GetComponent<RectTransform>();
    }

    private void CreateAndShow(PanelData data)
    {
        gameObject.SetActive(true);
        anim.SetTrigger("dole");
        lobbyPanel.SetActive(data.Type == PanelType.LobbyInvite);
        challengePanel.SetActive(data.Type == PanelType.ChallengeInvite);
        playerNameText.text = data.PlayerNameText;
        inviteText.text = data.InviteText;
        // Kept as the current entry so the button handlers and RemoveChallenge act on it.
        this.data = data;
        if (data.Type == PanelType.ChallengeInvite)
        {
            // The map preview is the sprite of MapManager's map child at MapIndex.
            mapImage.sprite = MapManager.singleton.mapParent.GetChild(data.ChallengePacket.MapIndex).GetComponent<Image>().sprite;
            randomImage.color = data.ChallengePacket.IsRandom ? new Color32(0, 0, 0, 255) : new Color32(0, 0, 0, LobbyPlayerList.disabledAlpha);
            // Shows "All" when PocetJamiek is 18; otherwise it shows the packet's HoleIndex.
            holeText.text = data.ChallengePacket.PocetJamiek != 18 ? data.ChallengePacket.HoleIndex.ToString() : "All";
        }
        else if(data.Type == PanelType.LobbyInvite)
        {
            lobbyNameText.text = data.LobbyPacket.LobbyName;
        }
    }

    private void Update()
    {
        isVisible = IsOnScreen();
        // The change from on screen to off screen marks the end of the close animation, and
        // deactivating here frees the popup for the next queued entry.
        if (wasVisible && !isVisible)
        {
            gameObject.SetActive(false);
            ShowPanel();
        }

        wasVisible = isVisible;
    }

    private bool IsOnScreen()
    {
        // Screen.height / 2 is integer division; for example, a height of 1080 and a panel height
        // of 200 give a limit of 640.
        return trans.anchoredPosition.y < (Screen.height / 2 +(trans.rect.height/2));
    }

    private void ShowPanel()
    {

        // If the parent is inactive, entries stay queued until a later Show call or a close
        // retries.
        if (!gameObject.activeSelf && transform.parent.gameObject.activeSelf && panelQueue.Count > 0)
        {
            var data = panelQueue[0];
            panelQueue.RemoveAt(0);
            CreateAndShow(data);
        }
    }


    public void ShowLobbyInvite(LobbyInvitePacket packet)
    {
        panelQueue.Add(new PanelData
        {
            Type = PanelType.LobbyInvite,
            InviteText = lobbyInviteString,
            PlayerNameText = packet.UserFrom,
            LobbyPacket = packet,
            AcceptAction = OnAcceptLobbyInviteClick,
            DeclineAction = OnDeclineLobbyInviteClick
        });
        ShowPanel();
    }

    private void OnDeclineLobbyInviteClick()
    {

    }

    private void OnAcceptLobbyInviteClick()
    {
        MSFClientController.singleton.JoinLobby(data.LobbyPacket.LobbyID, false);
    }

    public void ShowChallenge(ChallengePacket packet)
    {
        panelQueue.Add(new PanelData {
            Type = PanelType.ChallengeInvite,
            InviteText = challengeString,
            PlayerNameText = packet.UserFrom,
            ChallengePacket = packet,
            AcceptAction = OnAcceptChallengeClick,
            DeclineAction = OnDeclineChallengeClick
        });
        ShowPanel();
    }

    public void RemoveChallenge(ChallengePacket packet)
    {
        if (packet == null)
        {
            Debug.LogError(GetType() + " | Packet is null");
            return;
        }
        // Challenges match on sender and recipient only, so any queued challenge between the same
        // two users counts as the same one.
        if (data != null && data.ChallengePacket != null && CompareChallengePackets(data.ChallengePacket, packet))
        {
            // Cleared before closing so clicks during the exit animation do nothing.
            data = null;
            Close();
            
            return;
        }
        for (int i = 0; i < panelQueue.Count; i++)
        {
            if (panelQueue[i].ChallengePacket != null && CompareChallengePackets(panelQueue[i].ChallengePacket, packet))
            {
                panelQueue.RemoveAt(i);
                // Steps back after RemoveAt so the entry shifted into slot i is checked too.
                i--;
            }
        }
    }

    private bool CompareChallengePackets(ChallengePacket p1, ChallengePacket p2)
    {
        return p1.UserFrom == p2.UserFrom && p1.UserTo == p2.UserTo;
    }


    private void OnDeclineChallengeClick()
    {
        MSFClientController.singleton.DeclineChallenge(data.ChallengePacket);
    }

    private void OnAcceptChallengeClick()
    {
        MSFClientController.singleton.AcceptChallenge(data.ChallengePacket);
    }

    private void OnAcceptClick()
    {
        // Ignores clicks after the entry has been handled or removed while the popup is still
        // animating out.
        if (data == null)
            return;
        if (data.AcceptAction != null)
            data.AcceptAction();
        AfterClick();
    }

    private void OnDeclineClick()
    {
        if (data == null)
            return;
        if (data.DeclineAction != null)
            data.DeclineAction();
        AfterClick();
    }

    private void AfterClick()
    {
        data = null;
        Close();
    }

    private void Close()
    {
        anim.SetTrigger("hore");
    }
}
