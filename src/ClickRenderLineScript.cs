/*
 * Aims and shoots the golf ball in two control modes chosen by
 * ControlsController.actualControlsIndex. In mode 0 the player drags from an object tagged
 * Controls and releases. In mode 1 on-screen buttons and a power bar set the direction and power.
 * Update turns touches into screenDistance (power, from 0 to maxClamp/forceDivider) and
 * endPosition (the aim vector on the XZ plane), and draws the aim line from startPos along
 * endLajny. Releasing, or ShootClick, sets the shoot flag, and FixedUpdate applies force and
 * torque once and clears the line; after the ball slows below 0.5, button mode is reset and its
 * GUI shown again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(LineRenderer))]
[RequireComponent(typeof(SphereCollider))]
public class ClickRenderLineScript : MonoBehaviour
{
    /// <summary>
    /// Points to the first instance to wake; later instances leave it unchanged. CollisionEnter
    /// reaches the script through it.
    /// </summary>
    public static ClickRenderLineScript singleton;

    public GameObject ball;

    Rigidbody ballRigidBody;

    LineRenderer lineRenderer;

    public Camera mainCamera;

    public CameraFollow cameraFollowScript;

    private Vector3 startPos;

    private Vector3 endPosition;

    private Vector3 endLajny;

    /// <summary>
    /// Multiplier that turns the slope angle from AngleCalculator into extra upward force, see
    /// PridajYPodlaUhla.
    /// </summary>
    public float uholNasobitel = 0.2f;

    public Vector2 lastTouchPos;

    public Vector2 currentTouchPos;

    /// <summary>
    /// Set by ShootABall during Update and consumed by the next FixedUpdate, so the force is
    /// applied inside the physics step and only once.
    /// </summary>
    public bool shoot;

    /// <summary>
    /// Set when a second finger touches, so the release of that gesture does not shoot.
    /// </summary>
    public bool canceled;

    /// <summary>
    /// True only while a mode-0 drag that began on the controls object with the ball nearly still
    /// is in progress; it gates aiming and shooting.
    /// </summary>
    public bool wasDraged;


    public SoundManager soundManager;

    public Image powerBar;

    //uses screendistance as power of the shot

    private float screenDistance;

    public float shotForce;

    public PlayerNetworkStats playerStats;

    /// <summary>
    /// Half the ball collider's width, used to place startPos just above the bottom of the ball.
    /// </summary>
    float halfYSize;

    [Header("UI")] public float startWidth = 1.5f; // width of line at start 	
    public float endWidth = 1.5f; // width at end 	
    public Color lowForceColor = Color.green;
    public Color highForceColor = Color.red;

    [Space] public ForceMode shotMode = ForceMode.Impulse;

    public float yPercenta = 0.2f;

    public float forceDivider = 20f;

    public float minShotForce = 0.1f;

    [Space] [Header("Button control")] public float arrowRotation = 1f;

    /// <summary>
    /// Aim direction for button mode as a unit vector; RotateArrow turns it and UpdateLineEnd
    /// rebuilds endPosition from it.
    /// </summary>
    private Vector2 poziciaButtonControls;

    public float powerAddAmmount = 0.1f;

    /// <summary>
    /// Set while the ball moves so that the button controls are reset once, when it comes to rest.
    /// </summary>
    private bool resetNeeded;

    private bool paused;

    public bool controlsPressed;

    SphereCollider controlsCollider;

    public BallSlowing ballSlowing;

    /// <summary>
    /// Aim angle in radians after the camera yaw correction, kept between drag events for the line
    /// offset.
    /// </summary>
    float radiany;

    private bool inWater;
    private bool inSand;

    /// <summary>
    /// Cap, in pixels, on the drag distance counted as power.
    /// </summary>
    float maxClamp = 300f;

    /// <summary>
    /// Quarter turn that is added to or subtracted from atan2 angles, together with the camera's
    /// stupne, when converting between screen and world directions.
    /// </summary>
    private float polPi = (float) Math.PI / 2;

    /// <summary>
    /// Caches components. mainCamera must be assigned when cameraFollowScript is not, and ball
    /// needs both a Rigidbody and a Collider.
    /// </summary>
    private void Awake()
    {
        if (singleton == null) singleton = this;
        lineRenderer = GetComponent<LineRenderer>();
        //default to use worldspae
        lineRenderer.useWorldSpace = true;
        //setup line renderer to be visible at start
        SetupLineRenderer();
        if (cameraFollowScript == null) cameraFollowScript = mainCamera.GetComponent<CameraFollow>();
        ballRigidBody = ball.GetComponent<Rigidbody>();
        Collider collider = ball.GetComponent<Collider>();

        halfYSize = collider.bounds.size.x / 2f;

        // Hands the half size to any component on this object that has a NastavPolovice method.
        gameObject.SendMessage("NastavPolovice", halfYSize);
        powerBar = GUIReferences.powerBar;
        controlsPressed = false;
        controlsCollider = GetComponent<SphereCollider>();
    }

    /// <summary>
    /// Runs three passes each frame: a button-mode line refresh, power-bar touches in button mode,
    /// then drag gestures.
    /// </summary>
    private void Update()
    {
        //asi najdolezitejsi skript, riesi celu logiku strelenia loptickou
        if (ControlsController.actualControlsIndex == 1 && !paused)
        {
            // The ball counts as at rest below a speed of 0.5. Only then is the line redrawn, the
            // single pending reset run and the button GUI shown again.
            if (ballRigidBody.velocity == Vector3.zero || ballRigidBody.velocity.magnitude < 0.5f)
            {
                UpdateLine();
                if (resetNeeded)
                {
                    resetNeeded = false;
                    ResetControls();
             
                    ControlsGUI.singleton.ZapniOvladanie(true);
                }
            }
            else resetNeeded = true;
        }

        // In button mode, a single finger on the power bar sets the power from the touch position
        // and redraws the aim.
        if (ControlsController.actualControlsIndex == 1 && Input.touchCount == 1)
        {
            foreach (var touch in Input.touches)
            {         
                if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
                {
                    if (PowerBarFillControl.ContainsPos(touch.position))
                    {
                        SetPowerFillAmmountAndPower(PowerBarFillControl.GetFillAmmount());
                        controlsPressed = true;
                        UpdateLineEnd();
                    }
                }
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    controlsPressed = false;
                }
            }
        }


        foreach (Touch touch in Input.touches)
        {
            if (Input.touches.Length == 1)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    lastTouchPos = touch.position;
                    currentTouchPos = touch.position;
                    // The raycast only hits layer 8.
                    int layerMask = 1 << 8;

                    Ray ray = mainCamera.ScreenPointToRay(touch.position);
                    RaycastHit hit;

                    //zakazanie dragu za control panel alebo pri pohybe lopticky
                    if (Physics.Raycast(ray, out hit, 100f, layerMask))
                    {
                        // A drag starts only in mode 0, on an object tagged Controls that is not
                        // on the UI layer, with the ball nearly still. Touching anything else on
                        // layer 8 in mode 0, or missing everything, leaves wasDraged false.
                        if (ControlsController.actualControlsIndex == 0 && hit.collider.gameObject.layer != LayerMask.NameToLayer("UI") && hit.collider.tag == "Controls")
                        {
                            if (ballRigidBody.velocity == Vector3.zero ||
                                ballRigidBody.velocity.magnitude < 0.5f)
                            {
                                this.startPos = this.ball.transform.position;
                                wasDraged = true;
                            }
                        }
                        else if (ControlsController.actualControlsIndex == 0)
                        {
                            //ak som sa doteknul UI elementu
                            wasDraged = false;
                        }
                    }
                    else
                    {
                        wasDraged = false;
                    }
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    // The first move after a cancel restarts from the current point, so the
                    // earlier gesture does not count.
                    if (canceled)
                    {
                        canceled = false;
                        lastTouchPos = currentTouchPos;
                    }

                    currentTouchPos = touch.position;
                    if (ControlsController.actualControlsIndex == 0 && wasDraged)
                    {
                        // Takes the finger's angle around the ball on screen and rotates it by
                        // stupne degrees plus a quarter turn to get a world XZ direction. For
                        // example, a finger straight right of the ball (0 rad) with stupne 0 gives
                        // pi/2, so direction is (0, 1).
                        var ballScreenPos = (Vector2) Camera.main.WorldToScreenPoint(startPos);
                        var direction = currentTouchPos - ballScreenPos;

                        radiany = Mathf.Atan2(direction.y, direction.x);
                        var radian = radiany;

                        radiany += (Mathf.PI / 180f) * cameraFollowScript.stupne + polPi;
                        Debug.Log(radiany);
                        direction = new Vector2(Mathf.Cos(radiany),
                            Mathf.Sin(radiany));

                        // Power is the pixel distance from ball to finger, capped at 300 and then
                        // divided by 20: a 150 px drag gives 7.5, and a 400 px drag gives 15.
                        screenDistance = Vector2.Distance(mainCamera.WorldToScreenPoint(startPos), currentTouchPos);
                        screenDistance = Mathf.Clamp(screenDistance, 0, maxClamp);
                        screenDistance = screenDistance / forceDivider;
                        var pos = new Vector3(direction.x * screenDistance, 0, direction.y * screenDistance);
                        // Negated so the ball flies away from the finger, like pulling back a
                        // slingshot.
                        endPosition = -pos;

                        // Copies endPosition into endLajny so the drawn line and the slope raycast
                        // both use the new aim.
                        PrepocitajEndLajny(new Vector2(Mathf.Cos(radian),
                            Mathf.Sin(radian))); 

                        UpdateLine();
                    }
                }
                else if (touch.phase == TouchPhase.Canceled)
                {
                    // A system-cancelled touch drops the line and any drag in progress.
                    ClearLineRenderer();
                    canceled = false;
                    wasDraged = false;
                }
                else if (touch.phase == TouchPhase.Ended)
                {
                    // A release shoots only if the gesture was not cancelled, the mode is 0 and a
                    // valid drag started.
                    if (!canceled)
                    {
                        lastTouchPos = currentTouchPos;
                        if (ControlsController.actualControlsIndex == 0 && wasDraged) ShootABall();
                    }
                    else
                    {
                        canceled = false;
                        lastTouchPos = currentTouchPos;
                    }
                }
            }
            else if (Input.touches.Length > 1) //pouzite na cancel, ak pribud druhy prst na displej
            {
                // A second finger ends the drag and clears the line; canceled makes the next Moved
                // or Ended ignore the old gesture.
                canceled = true;
                wasDraged = false;
                ClearLineRenderer();
            }
        }
    }

    /// <summary>
    /// Stores the ball's pose before the shot in the sync components so a later reset can return
    /// there, counts a stroke, then applies the force once.
    /// </summary>
    private void FixedUpdate()
    {
        //strielanie lopticky
        if (shoot)
        {
            playerStats.GetComponent<PlayerSyncPosition>().ballLastPos = ball.transform.localPosition;
            playerStats.GetComponent<PlayerSyncRotation>().ballLastRot = ball.transform.localRotation;
            
            playerStats.AddOneStrokeOnActualLevel();
            float pridanaYSila = 0;
            float finalnaSila = 0;
            // finalnaSila maps screenDistance linearly from 0..maxClamp/forceDivider onto
            // minShotForce..maxForce. With shotForce 1 and the defaults, maxForce is 15:
            // screenDistance 0 gives 0.1, 7.5 gives 7.55 and 15 gives 15.
            float maxForce = maxClamp / forceDivider * shotForce;
            finalnaSila = (shotForce * screenDistance) / maxForce * (maxForce - minShotForce) + minShotForce;

            pridanaYSila += PridajYPodlaUhla();


            Rigidbody lopta = ball.GetComponent<Rigidbody>();
            
            // The force is the aim vector, whose length is also screenDistance, plus the slope
            // lift, all scaled by finalnaSila, so strength grows faster than linearly with drag.
            // The torque spins the ball about the horizontal axis perpendicular to the aim, plus a
            // spin about Y.
            lopta.AddForce(new Vector3(endPosition.x, pridanaYSila, endPosition.z) * finalnaSila, shotMode);
            lopta.AddTorque(endPosition.z * finalnaSila, finalnaSila, -endPosition.x * finalnaSila);

            // Clearing shoot prevents a second impulse; resetNeeded makes Update reset the button
            // aim once the ball stops.
            shoot = false;
            resetNeeded = true;
            ballSlowing.WasShooted();
            ClearLineRenderer();
        }
    }

    /// <summary>
    /// Extra upward force for shots up a slope. It applies only when AngleCalculator reports a
    /// positive angle and a raycast along endLajny from startPos hits an object tagged Draha. With
    /// angle 10 and uholNasobitel 0.2 it returns 2; otherwise it returns 0.
    /// </summary>
    float PridajYPodlaUhla()
    {
        var pridanaYSila = 0f;
        var uhol = ball.GetComponent<AngleCalculator>().GetAngle();

        RaycastHit hit;

        if (Physics.Raycast(startPos, endLajny, out hit)) //pouzitie EndLajny namiesto endPosition
        {
            if (uhol > 0 && hit.transform.tag == "Draha")
            {
                pridanaYSila = uhol * uholNasobitel;
            }
        }

        return  pridanaYSila; //nestrielame hore ale do hory
    }

    /// <summary>
    /// Only flags the shot; the physics happens in FixedUpdate. A different swing sound plays when
    /// the ball lies in sand.
    /// </summary>
    private void ShootABall()
    {
        ClearLineRenderer();
        shoot = true;
        wasDraged = false;
        if (soundManager != null)
        {
            if (!inSand)soundManager.PlaySwingSound();
            else soundManager.PlaySandSwingSound();
        }
    }

    /// <summary>
    /// The fill is screenDistance over its maximum, so 0 to 1. powerBar is looked up again in case
    /// it was not yet available in Awake.
    /// </summary>
    private void UpdateLine()
    {
        if (powerBar == null) powerBar = GUIReferences.powerBar;

        powerBar.fillAmount = screenDistance / (maxClamp / forceDivider);
        SetupLineRenderer();
    }

    /// <summary>
    /// Draws a two-point line from startPos to startPos plus endLajny, with both points shifted one
    /// unit opposite the radiany direction.
    /// </summary>
    private void SetupLineRenderer()
    {
        lineRenderer.positionCount = 2;

        var pozicia = startPos + endLajny;

        var offset = new Vector3(-Mathf.Cos(radiany), 0, -Mathf.Sin(radiany));

        lineRenderer.SetPositions(new Vector3[] {startPos  + offset, pozicia + offset});

    }

    /// <summary>
    /// Empties the line and leaves the power bar at a sliver instead of zero.
    /// </summary>
    private void ClearLineRenderer()
    {
        lineRenderer.positionCount = 0;
        powerBar.fillAmount = 0.01f;
    }

    /// <summary>
    /// Inverse of the fill in UpdateLine: with the defaults, a fill of 0.5 gives a screenDistance
    /// of 7.5.
    /// </summary>
    private void SetPowerFillAmmountAndPower(float ammount)
    {
        powerBar.fillAmount = ammount;
        screenDistance = ammount * (maxClamp / forceDivider);
    }

    /// <summary>
    /// Clears the aim. With pause true, it also stops the button-mode line refresh in Update until
    /// StartRender is called.
    /// </summary>
    public void ClearLineRenderer(bool pause)
    {
        ClearLineRenderer();
        paused = pause;
    }

   
    public void StartRender()
    {
        paused = false;
    }

    public void PrepocitajEndLajny(Vector2 vstup)
    {
       
        endLajny = endPosition;
    }

    public void PrepocitajEndLajnyButtons(Vector2 vstup)
    {
        vstup = -vstup;
        endLajny = endPosition;
    }

    /// <summary>
    /// Converts the button aim back to a screen-space direction by removing the camera yaw and the
    /// quarter turn, the inverse of the correction applied when dragging.
    /// </summary>
    public void PrepocitajEndLajnyButtons()
    {
        float f = (Mathf.Atan2(poziciaButtonControls.y, poziciaButtonControls.x) -
                   (Mathf.PI / 180f) * cameraFollowScript.stupne - polPi);
       
        var direction = new Vector2(Mathf.Cos(f), Mathf.Sin(f));

        PrepocitajEndLajnyButtons(direction);
    }

    /// <summary>
    /// Starts the button aim at 65 percent power along base angle pi/2 plus stupne and a quarter
    /// turn; 0.65 × 15 gives a screenDistance of 9.75. Here endPosition is not negated, because the
    /// aim is set directly rather than by pulling back.
    /// </summary>
    private void ResetControls()
    {
        startPos = GetStartPos();
        poziciaButtonControls = new Vector2(0, 1);

        float f = (Mathf.Atan2(poziciaButtonControls.y, poziciaButtonControls.x));
        float uhol = f + ((Mathf.PI / 180f) * cameraFollowScript.stupne + polPi);

        var direction = new Vector2(Mathf.Cos(uhol), Mathf.Sin(uhol));

      // different from point-and-shoot
        screenDistance = 0.65f * (maxClamp / forceDivider);
      
        var pos = new Vector3(direction.x * screenDistance, 0, direction.y * screenDistance);
        endPosition = pos;
        poziciaButtonControls = direction;
        PrepocitajEndLajnyButtons(new Vector2(Mathf.Cos(f), Mathf.Sin(f)));
    }

    /// <summary>
    /// The ball's centre lowered by halfYSize minus 0.1, so the point sits just above the bottom of
    /// the ball.
    /// </summary>
    private Vector3 GetStartPos()
    {
        return ball.transform.TransformPoint(Vector3.zero) +
               new Vector3(0,-halfYSize+0.1f, 0); //polovicuVyskyScleru zistujem v Awake
    }

    /// <summary>
    /// Rebuilds endPosition from the ball's current position as the button direction times
    /// screenDistance. Passing poziciaButtonControls through atan2 and then cos and sin normalises
    /// it.
    /// </summary>
    public void UpdateLineEnd()
    {
        startPos = GetStartPos();

        var f = Mathf.Atan2(poziciaButtonControls.y, poziciaButtonControls.x);
        var direction = new Vector2(Mathf.Cos(f), Mathf.Sin(f));
        var pos = new Vector3(direction.x * screenDistance, 0, direction.y * screenDistance);
        endPosition = pos;
        poziciaButtonControls = direction;
        f -= (Mathf.PI / 180f) * cameraFollowScript.stupne + polPi;
        
        PrepocitajEndLajnyButtons(new Vector2(Mathf.Cos(f), Mathf.Sin(f)));
    }


    /// <summary>
    /// Turns the button aim by a number of degrees: amount plus the held time squared, signed like
    /// amount and capped at ±20. With amount 1, holding 2 seconds turns 5 degrees per call and
    /// holding 5 seconds turns 20. UpdateLineEnd rebuilds the endPosition set here.
    /// </summary>
    public void RotateArrow(float ammount, float time)
    {
        float mnozstvo = 0;
        if (ammount < 0)
        {
            mnozstvo = ammount - time * time;
        }
        else
        {
            mnozstvo = ammount + time * time;
        }

        mnozstvo = Mathf.Clamp(mnozstvo, -20, 20);

        var uhol = Mathf.Atan2(poziciaButtonControls.y, poziciaButtonControls.x);
        uhol += (Mathf.PI / 180f) * mnozstvo;

        poziciaButtonControls = new Vector2(Mathf.Cos(uhol), Mathf.Sin(uhol));
        endPosition = poziciaButtonControls;

        UpdateLineEnd();
    }

    /// <summary>
    /// Changes power by amount plus a tenth of the held time squared, signed like amount and
    /// clamped to 0.01..15. With amount 0.1, holding 3 seconds adds 1.0 per call.
    /// </summary>
    public void AddPower(float ammount, float time)
    {
        float mnozstvo = 0;
        if (ammount < 0)
        {
            mnozstvo = ammount - time * time / 10f;
        }
        else
        {
            mnozstvo = ammount + time * time / 10f;
        }

        screenDistance += mnozstvo;
        screenDistance = Mathf.Clamp(screenDistance, 0.01f, (maxClamp / forceDivider));

        UpdateLineEnd();
    }

    public void ShootClick()
    {
        ShootABall();
        ClearLineRenderer();
    }

    public void ResetLine()
    {
        Debug.Log("reset");
        ResetControls();
    }

    public void EnableControlsCollider(bool enable)
    {
        controlsCollider.enabled = enable;
    }

    /// <summary>
    /// Does nothing while the ball is in water. Otherwise it re-enables this script and its
    /// collider, and the button controls when ButtonManagerScript exists.
    /// </summary>
    public void EnableControls()
    {
        if (inWater) return;
        enabled = true;
        EnableControlsCollider(true);
        if (!ButtonManagerScript.singleton) return;
        ButtonManagerScript.singleton.ZapniOvladanie();

    }
    /// <summary>
    /// Disabling the component stops Update and FixedUpdate, so no aiming or shooting happens until
    /// EnableControls.
    /// </summary>
    public void DisableControls()
    {
        enabled = false;
        EnableControlsCollider(false);
        if (!ButtonManagerScript.singleton) return;
        ButtonManagerScript.singleton.VypniOvladanie();
        ClearLineRenderer();
    }

    /// <summary>
    /// The water and sand flags are set from outside: water blocks EnableControls, and sand picks
    /// the swing sound.
    /// </summary>
    public void WaterEnter()
    {
        inWater = true;
    }
    public void WaterLeave()
    {
        inWater = false;
    }
    public void SandEnter()
    {
        inSand = true;
    }
    public void SandLeave()
    {
        inSand = false;
    }
}
