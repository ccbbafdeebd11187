/*
 * Runs an overhead map camera that the player toggles with two GUI buttons. One finger pans it
 * inside a bounding collider, two fingers zoom by changing its height, and a GUI marker follows
 * the local player's ball on screen. Start and Update wait until both the local player's "Ball"
 * child and the GUI buttons exist, wire the buttons, and then deactivate the object so it starts
 * hidden. Showing and hiding swap this camera with the one in the static lastPlayerCamera, which
 * SetLastPlayerCamera has to set before either button is used.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneCameraScript: MonoBehaviour {

    public float moveSpeed = 0.3f;
    [Tooltip("najdalsie mozne priblizenie, najvyssia Y hodnota")]
    public float minimalnyZoom;
    [Tooltip("najblizsie mozne priblizenie, najnizsia Y hodnota")]
    public float maximalnyZoom = 45f;
    public float rychlostZoomu = 0.5f;
    public Button sceneCameraOn;
    public Button sceneCameraOff;

    Vector2 touchPos = Vector3.zero;
    Vector2 previousTouchPos;
    Vector3 newCameraPos;

    public BoxCollider ohranicujuciCollider;
    Camera thisCam;
    GameObject ball;
	/// <summary>
	/// These flags record which dependency was missing at Start. The object is deactivated only
	/// once both are cleared.
	/// </summary>
	bool waitForSpawn;
	bool waitForGUI;

	public static GameObject lastPlayerCamera;

    // Use this for initialization
    void Start () {
		// The highest allowed height is 5 units above the starting height. The camera can never go
		// below maximalnyZoom.
		minimalnyZoom = transform.position.y + 5;
		thisCam = GetComponent<Camera>();

		if ( PlayerReferences.localPlayer != null ) {
			ball = PlayerReferences.localPlayer.transform.Find( "Ball" ).gameObject;
		} else {
			waitForSpawn = true;
		}

		if ( GUIReferences.ballCameraButton != null ) {
			HandleSceneCameraStart();
		} else {
			waitForGUI = true;
		}

		// When both dependencies are ready, the camera is hidden immediately. Otherwise it stays
		// active so Update keeps polling, and Update hides it when the last dependency arrives.
		if ( !waitForSpawn && !waitForGUI ) {
			gameObject.SetActive( false );
		}

		if ( GUIReferences.positionImage != null ) {
			GUIReferences.positionImage.SetActive( false );
		}

    }

	/// <summary>
	/// Clears old listeners before adding new ones, so repeated setup does not stack handlers. The
	/// off button pairs HideSceneCamera with ButtonManagerScript.ZapniOvladanie, and the on button
	/// pairs ShowSceneCamera with VypniOvladanie.
	/// </summary>
	void HandleSceneCameraStart() {
		sceneCameraOff = GUIReferences.ballCameraButton;
		sceneCameraOn = GUIReferences.cameraButton;

		sceneCameraOff.gameObject.SetActive( false );
		sceneCameraOn.gameObject.SetActive( true );

		sceneCameraOff.onClick.RemoveAllListeners();
		sceneCameraOn.onClick.RemoveAllListeners();

		sceneCameraOff.onClick.AddListener( HideSceneCamera );
		sceneCameraOff.onClick.AddListener( ButtonManagerScript.singleton.ZapniOvladanie );
		sceneCameraOn.onClick.AddListener( ShowSceneCamera );
		sceneCameraOn.onClick.AddListener( ButtonManagerScript.singleton.VypniOvladanie );
	}

	void Update () {
		if ( waitForSpawn ) {
			if ( PlayerReferences.localPlayer != null ) {
				ball = PlayerReferences.localPlayer.transform.Find( "Ball" ).gameObject;
				waitForSpawn = false;
				if ( !waitForGUI ) {
					gameObject.SetActive( false );
				}
			}
		}
		if ( waitForGUI ) {
			if ( GUIReferences.ballCameraButton != null ) {
				HandleSceneCameraStart();
				waitForGUI = false;
				if ( !waitForSpawn ) {
					gameObject.SetActive( false );
				}
			}
		}
	}

    void LateUpdate() {

        if (Input.touches.Length == 1) { //gestá pre jeden prst, iba na posun kamery po mape
            foreach (Touch t in Input.touches) { //v tomto cykle len pre istotu, fakt len prvy touch
                if (t.phase == TouchPhase.Began) { //zaznam pozicie pri stlaceni
                    previousTouchPos = t.position;
                } else if (t.phase == TouchPhase.Moved) { //ak pohne, vypocita novu pozicu

                    touchPos = t.position;

                    // The pan is the finger movement reversed, with screen x mapped to world x and
                    // screen y mapped to world z. For example, dragging 10 pixels right at
                    // moveSpeed 0.3 moves the camera 3 units toward -x.
                    newCameraPos = new Vector3((previousTouchPos - touchPos).x * moveSpeed, 0f, (previousTouchPos - touchPos).y * moveSpeed);

					RepositionPositionImage();

					// Each axis is checked against the collider bounds on its own, so a move
					// blocked on one axis still applies on the other. A step that would cross a
					// bound is dropped whole rather than clamped.
					if ( transform.position.x + newCameraPos.x <= ohranicujuciCollider.bounds.max.x ) {
						if ( transform.position.x + newCameraPos.x >= ohranicujuciCollider.bounds.min.x ) {
							transform.position += new Vector3( newCameraPos.x, 0, 0 );
						}
					}

					if ( transform.position.z + newCameraPos.z <= ohranicujuciCollider.bounds.max.z ) {
						if ( transform.position.z + newCameraPos.z >= ohranicujuciCollider.bounds.min.z ) {
							transform.position += new Vector3( 0, 0, newCameraPos.z );
						}
					}

					previousTouchPos = touchPos; //ulozi sa pozicia pred presunom
                }
            }
        } else if (Input.touches.Length == 2) { //gestá pre dva prsty, na zoom
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            // Each touch's previous-frame position is found by subtracting its deltaPosition.
            Vector2 touchZeroLastPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOneLastPos = touchOne.position - touchOne.deltaPosition;

            float oldTouchDistance = (touchZeroLastPos - touchOneLastPos).magnitude;
            float currentTouchDistance = (touchZero.position - touchOne.position).magnitude;

            // Pinching the fingers together gives a positive value and raises the camera;
            // spreading them lowers it. For example, a distance change from 200 to 180 gives 20,
            // and at rychlostZoomu 0.5 the camera rises by 10.
            float deltaDistance = oldTouchDistance - currentTouchDistance;

            // The zoom is applied only if the new height stays between maximalnyZoom (the lowest
            // point) and minimalnyZoom (the highest point). Otherwise this frame's zoom is
            // dropped.
            if (transform.position.y + deltaDistance * rychlostZoomu <= minimalnyZoom) {
                if (transform.position.y + deltaDistance * rychlostZoomu >= maximalnyZoom) {
                    transform.position += new Vector3(0f, deltaDistance * rychlostZoomu, 0);

                    RepositionPositionImage();
                }
            }
        }
    }

    public void ShowSceneCamera() {

		gameObject.SetActive( true );

		// lastPlayerCamera has to be assigned through SetLastPlayerCamera before this runs.
		lastPlayerCamera.SetActive( false );
		gameObject.SetActive( true );
		ShowPositionImage( true );

		sceneCameraOff.gameObject.SetActive( true );
        sceneCameraOn.gameObject.SetActive(false);
    }

    public void HideSceneCamera() {
		// Deactivating this object stops its Update and LateUpdate, so panning and zoom do nothing
		// while it is hidden.
		gameObject.SetActive( false );

		lastPlayerCamera.SetActive(true);
        gameObject.SetActive(false);
		ShowPositionImage( false );

		sceneCameraOff.gameObject.SetActive( false );
		sceneCameraOn.gameObject.SetActive( true );
	}

	public void ShowPositionImage(bool show ) {
		if ( show ) {
			RepositionPositionImage();
			GUIReferences.positionImage.SetActive( true );
		} else {
			GUIReferences.positionImage.SetActive( false );
		}
	}

	public void RepositionPositionImage() {
		// When the network manager is the server and no MSFClientController singleton exists, this
		// returns early and the marker is left where it is.
		if ( UnetNetworkManager.sSingleton.isServer && MSFClientController.singleton == null ) {
			return;
		}


		if ( ball == null ) {
			Debug.Log( "nemam lopticku" );
			return;
		}
		// Converts the ball's world position to screen pixels; storing it in a Vector2 drops the
		// depth component.
		Vector2 screenPosition = thisCam.WorldToScreenPoint( ball.transform.position );
		GUIReferences.positionImage.transform.position = screenPosition;
	}

	/// <summary>
	/// The field is static, so every SceneCameraScript shares the same player camera.
	/// </summary>
	public static void SetLastPlayerCamera(GameObject cam) {
		lastPlayerCamera = cam;
	}
}
