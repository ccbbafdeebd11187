/*
 * Sets up a networked player: only on the owning client does it enable the controls and camera,
 * create the GUI and register the controls with it, while other clients' copies get a ball without
 * slowing or gravity, and no custom state is synced.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerNetworkSetup : NetworkBehaviour {


    public GameObject controls;
    public GameObject thisCamera;

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();

        controls.SetActive(true);

        thisCamera.SetActive(true);
        Physics.IgnoreLayerCollision(9, 9, true);

        // The || means this runs on any non-server client, and also on the server whenever the
        // client controller singleton exists.
        if (!UnetNetworkManager.sSingleton.isServer || MSFClientController.singleton != null)
        {
            GameObject.Instantiate(MSFClientController.singleton.GUIPrefab);
            PlayerReferences.localPlayer = this.gameObject;
        }
        ControlsGUI.singleton.SetReference(controls.GetComponent<ClickRenderLineScript>());
    }

    private void Start()
    {
        // Only copies owned by other clients are changed.
        if (!isLocalPlayer)
        {
            GameObject ball = this.transform.Find("Ball").gameObject;
            Destroy( ball.GetComponent<BallSlowing>());
            ball.GetComponent<Rigidbody>().useGravity = false;
        }
    }

    void UNetVersion()
    {

    }
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        // Returning false reports that nothing was written, so OnDeserialize has nothing to read.
        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {

    }
}
