/*
 * Asks the master server for its game version and compares it with the app's version, both parsed
 * as floats with '.' as the decimal point in any locale. A mismatch shows an error dialog whose
 * Update button opens the store page and then checks again. A failed request or an unparsable
 * reply shows a dialog whose Try again button reruns Check.
 */
using System.Globalization;
using Barebones.MasterServer;
using Barebones.Networking;
using UnityEngine;

public class VersionChecker : MonoBehaviour
{
    public static void Check()
    {
        Msf.Client.Connection.SendMessage(MsgOperationCode.VERSION_CHECK, (status,message) =>
        {
            if(status == ResponseStatus.Success)
            {
                float versionFromServer = 0f;
                if (float.TryParse(message.AsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out versionFromServer))
                {
                    Debug.Log("Kontrola verzie  " + Application.version + "(client) vs " + versionFromServer);
                    float versionClient = 0f;
                    float.TryParse(Application.version, NumberStyles.Float, CultureInfo.InvariantCulture, out versionClient);
                    // Both sides are floats, so a server reply of "1.1" and an app version of
                    // "1.10" count as equal and no dialog appears. Only a numeric difference
                    // triggers the dialog; an app version that is no number (e.g. "1.2.3") differs.
                    if (versionClient != versionFromServer)
                    {
                        Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateErrorWithCallback("Your actual version of the game does not match the version on server!\n\nPlease check for updates on Google Play!","Update",TlacidloUpdate));
                                            
                    }

                }
                else
                {
                    Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateErrorWithCallback("Incorrect info from the server", "Try again", Check));
                }
            }
            else
            {
                Msf.Events.Fire(Msf.EventNames.ShowDialogBox, DialogBoxData.CreateErrorWithCallback("Can't get info from the server","Try again",Check));
            }
          
        });
    }
    public static void TlacidloUpdate()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.ZenmeTor.GolfWithFriends");
        Check();
    }
}
