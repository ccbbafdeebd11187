/*
 * Builds a lobby request from the name field and the map selection in MapManager.singleton. It
 * then asks the master server to create a lobby from the "Classic" factory and join it. The scene
 * name is built as Level, map, _Hole, start hole, so map 3 starting at hole 1 gives
 * "Level3_Hole1". A loading indicator stays up until the callback, which either shows an error or
 * moves to the lobby panel and attaches LobbyPlayerList.singleton as the lobby listener.
 */
using System.Collections.Generic;
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.UI;

public class CreateServerUI : MonoBehaviour
{
    #region Singleton implementation

    public static CreateServerUI singleton;

    private void Awake()
    {
        // Only the first instance becomes the singleton. A later instance logs an error but stays
        // alive unassigned.
        if (CreateServerUI.singleton == null)
            CreateServerUI.singleton = this;
        else
            Debug.LogError("Singleton existuje");
    }

    #endregion

    public InputField Name;
   

    /// <summary>
    /// This method is called when user clicks a 'Create Hub' button
    /// </summary>
    public virtual void OnCreateClick()
    {
        // Hub name
        string lobbyName;

        // A null or empty field falls back to the stored user name, so "Player" gives "Player's
        // lobby".
        if (string.IsNullOrEmpty(Name.text))
            lobbyName = ReklamySkript.uzivatelskeMeno + "'s lobby";
        else
        {
            lobbyName = Name.text;
        }

        // Info about our lobby
        Dictionary<string, string> data = new Dictionary<string, string>()
        {
            { MsfDictKeys.LobbyName, lobbyName },       // Name of our lobby
            { MsfDictKeys.SceneName, "Level"+ MapManager.singleton.currentlySelectedMap+ "_Hole"+MapManager.singleton.startHole } ,  // scena 
            { CustomSpawner.LEVEL , MapManager.singleton.currentlySelectedMap.ToString()},
            { CustomSpawner.POCET_JAMIEK , MapManager.singleton.pocetJamiek.ToString()},
            { CustomSpawner.STARTHOLE , MapManager.singleton.startHole.ToString()},
            { CustomSpawner.IS_RANDOM , RandomToggle.random.ToString()},
            { CustomSpawner.TYPE , "Classic"}
        };

        // Show loading status

        var loadingPromise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Sending request");

        // The same value is reused in the error log, so a failure names the factory that refused
        // the request.
        var factory = "Classic";

        // Send a request to create a lobby
        Msf.Client.Lobbies.CreateAndJoin(factory, data, (lobby, error) =>
        {
            // Finish loading promise
            loadingPromise.Finish();

            // If error occured
            if (lobby == null)
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateError(error));
                Logs.Error(error + " (Factory: " + factory + ")");

                // Returning here leaves the menu on its current panel.
                return;
            }

            // Switch to a lobby panel
            // If you want, you can skip this
            // and let your character join right away
            MenuPanelManager.singleton.SwitchToLobbyPanel();

            // The panel switch has already happened, so without a player list the camera stays put
            // and no listener receives lobby updates.
            if (LobbyPlayerList.singleton != null)
            {
                // Move the camera
                Kamera3DMenu.singleton.GoToLobbyPosition();

                // Set a lobby listener
                lobby.SetListener(LobbyPlayerList.singleton);
            }
            else
                Logs.Error("Please set LobbyUi property in the inspector");

            return;
        });
    }
    /// <summary>
    /// Unity can serialize this key/value pair for the inspector, which it cannot do with a
    /// Dictionary.
    /// </summary>
    [System.Serializable]
    public class CustomPair
    {
        public string Key;
        public string Value;

        public CustomPair(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }

}
