/*
 * Moves one persistent menu camera between a lobby point, a shop point and the pose it had before
 * it left, stepping position and rotation by a fixed amount each frame. GoToLobbyPosition or
 * GoToShopPosition saves the current pose, turns the animator off so it stops driving the
 * transform, and sets a flag that Update follows until the camera is within 0.1 units and 1 degree
 * of the target. The Back methods set goingBack, which returns the camera to the saved pose and
 * turns the animator back on when it arrives. A duplicate camera from a later scene passes its
 * target points to the surviving singleton and then destroys itself.
 */
using UnityEngine;

public class Kamera3DMenu : MonoBehaviour {
    public static Kamera3DMenu singleton;

    public Transform lobbyPointForCamera;
    public Transform shopPointForCamera;
    public float rychlostPrePoziciu;
    public float rychlostPreRotaciu;
    public Animator animator;
    bool goingToLobby = false;
    bool goingToShop = false;
    bool goingBack = false;
    Vector3 LastPos = Vector3.zero;
    Quaternion LastRot = Quaternion.identity;


    public void Awake()
    {
        // The null-coalescing operator checks the C# reference, so an assigned Animator is kept
        // and only a missing one is replaced by the Animator on this object.
        animator = animator ?? gameObject.GetComponent<Animator>(); //ak je animator null skus mu nastavit komponent
        if (singleton != null) //ak tam uz je nejaky 3d kamera
        {
            // The surviving camera then steers toward the points of the newly loaded scene instead
            // of the old ones.
            SwapReferences();

            Destroy(this.gameObject);
            return;
        }

        DontDestroyOnLoad(this.gameObject);

        singleton = this;
    }

    void SwapReferences()
    {
        singleton.lobbyPointForCamera = lobbyPointForCamera;
        singleton.shopPointForCamera = shopPointForCamera;
    }

    public void Update()
    {
        if (goingToLobby) //ak ideme do lobby
        {
            if (Vector3.Distance(transform.position, lobbyPointForCamera.position) >= 0.1f) //ak sme este stale nedosli k cielu posunu
            {
                // The step is applied per frame and not scaled by Time.deltaTime, so the speed
                // follows the frame rate; for example, 0.5 at 60 fps moves 30 units per second.
                transform.position = Vector3.MoveTowards(transform.position, lobbyPointForCamera.position, rychlostPrePoziciu); //posun nas smerom k cielu
            }

            if (Vector3.Distance(transform.rotation.eulerAngles, lobbyPointForCamera.rotation.eulerAngles) >= 1f) //ak este nesedia rotacie
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, lobbyPointForCamera.rotation, rychlostPreRotaciu); //rotuj nas k ciellovej rotacii prislusnou rychlostou
            }

            // The flag clears only when both position and rotation, measured with
            // Quaternion.Angle, are within tolerance.
            if (Vector3.Distance(transform.position, lobbyPointForCamera.position) < 0.1f && Quaternion.Angle(transform.rotation, lobbyPointForCamera.rotation) < 1f) //ak sme uz skoro na mieste
            {
                goingToLobby = false;
            }
        }

        if (goingToShop) //ak ideme do shopu
        {
            if (Vector3.Distance(transform.position, shopPointForCamera.position) >= 0.1f) //ak sme este stale nedosli k cielu posunu
            {
                transform.position = Vector3.MoveTowards(transform.position, shopPointForCamera.position, rychlostPrePoziciu); //posun nas smerom k cielu
            }

            if (Vector3.Distance(transform.rotation.eulerAngles, shopPointForCamera.rotation.eulerAngles) >= 1f) //ak este nesedia rotacie
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, shopPointForCamera.rotation, rychlostPreRotaciu); //rotuj nas k ciellovej rotacii prislusnou rychlostou
            }

            if (Vector3.Distance(transform.position, shopPointForCamera.position) < 0.1f && Quaternion.Angle(transform.rotation, shopPointForCamera.rotation) < 1f) //ak sme uz skoro na mieste
            {
                goingToShop = false;
            }
        }

        if (goingBack) //ak sa vraciame spat
        {
            if (Vector3.Distance(transform.position, LastPos) >= 0.1f) //ak sme este stale nedosli k cielu posunu
            {
                transform.position = Vector3.MoveTowards(transform.position, LastPos, rychlostPrePoziciu); //posun nas smerom k cielu
            }

            if (Vector3.Distance(transform.rotation.eulerAngles, LastRot.eulerAngles) >= 1f) //ak este nesedia rotacie
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, LastRot, rychlostPreRotaciu); //rotuj nas k ciellovej rotacii prislusnou rychlostou
            }

            if (Vector3.Distance(transform.position, LastPos) < 0.1f && Quaternion.Angle(transform.rotation, LastRot) < 1f) //ak sme uz skoro na mieste
            {
                Debug.LogWarning("back end");

                goingBack = false;
                // The animator is turned back on only after the camera reaches the saved pose, so
                // the animation resumes from where the camera left it.
                animator.enabled = true;
            }
        }
    }

    public void SetEnabled(bool enable)
    {
        // Turning the animator on before hiding the object means it is already active when the
        // object is shown again.
        if(!enable) animator.enabled = true;
        this.gameObject.SetActive(enable);
    }

    public void GoToLobbyPosition() //ak ideme do lobby
    {
        // The saved pose is what goingBack returns to, and another Go call made before returning
        // overwrites it.
        LastPos = transform.position;
        LastRot = transform.rotation;

        animator.enabled = false;
        goingBack = false;
        goingToLobby = true;
    }

    public void BackFromLobbyPosition() //ak ideme od lobby naspat
    {
        // The camera returns to the pose saved by the last Go call; if no Go call was made,
        // LastPos is still the origin.
        goingToLobby = false;
        goingBack = true;
    }

    public void BackFromShopPoistion()
    {
        goingToShop = false;
        goingBack = true;
    }

    public void GoToShopPosition()
    {
        LastPos = transform.position;
        LastRot = transform.rotation;

        animator.enabled = false;
        goingBack = false;
        goingToShop = true;
    }

    public void GoToMainMenuPosition()
    {
    }
}
