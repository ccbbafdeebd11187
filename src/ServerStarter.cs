/*
 * Master-server start UI that reads players per match and an edition count from two input fields,
 * copies them into the matchmaker, and starts the server on the port from the Port field when the
 * start button is clicked. The button is shown only while no master server is running.
 */
using UnityEngine;
using UnityEngine.UI;
using Barebones.MasterServer;

public class ServerStarter : BasicsMsfStarterUi
{

    public InputField hraci;
    public InputField edicie;
    public CustomMatchmaker matchmaker;

    int hraciPocet;
    int ediciePocet;

    // Use this for initialization
    void Start()
    {
        // Start only compares these values with the matchmaker's and logs any mismatch; the input
        // values take effect in OnClick. int.Parse throws on non-numeric text.
        hraciPocet = int.Parse(hraci.text);
        ediciePocet = int.Parse(edicie.text);

        if (hraciPocet != matchmaker.PlayersPerMatch)
        {
            Debug.LogError(this.GetType() + " | Start() - pocet hracov pre zapas sa nezhoduje, pouzije sa z inputfieldu");
        }

        if (ediciePocet != matchmaker.pocetEdicii)
        {
            Debug.LogError(this.GetType() + " | Start() - pocet edicii sa nezhoduje, pouzije sa z inputfieldu");
        }


        StartMasterButton.onClick.AddListener(OnClick);
    }

    // Update is called once per frame
    void Update()
    {
        StartMasterButton.gameObject.SetActive(MasterServerBehaviour.IsMasterRunning == false);
    }

    void OnClick()
    {
        hraciPocet = int.Parse(hraci.text);
        ediciePocet = int.Parse(edicie.text);
        matchmaker.PlayersPerMatch = hraciPocet;
        matchmaker.pocetEdicii = ediciePocet;

        MasterServerBehaviour server = FindObjectOfType<MasterServerBehaviour>();
        server.StartServer(int.Parse(Port.text));
    }
}
