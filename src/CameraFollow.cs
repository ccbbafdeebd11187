/*
 * Keeps the camera at a fixed offset from the ball, orbiting it by touch drag deltas read from
 * ClickRenderLineScript and always looking at the ball. After every rotation both offset and the
 * horizontal angle stupne are recalculated, and SetRotation uses stupne to turn the camera behind
 * a given direction.
 */
using UnityEngine;


public class CameraFollow : MonoBehaviour
{
    public ClickRenderLineScript clickScript;
    public Transform ball;
    public float stupne;
    public float distance = 20.0f;
    private Vector3 offset;

    public void Awake()
    {
        CameraSensitivityControl.Initialize();
        offset = (transform.position - ball.position).normalized * distance;
        // Called here so the camera is placed and aimed before the first frame.
        LateUpdate();
    }

    // Use this for initialization
    void Start()
    {


    }

    // Update is called once per frame
    void Update()
    {

    }

    void LateUpdate()
    {
        transform.position = ball.position + offset;
        if (!clickScript.wasDraged && !clickScript.canceled && !clickScript.controlsPressed)
        {
            // Previous minus current touch position is the drag since last frame; storing current
            // as last afterwards makes each frame apply only new movement.
            CameraRotation(clickScript.lastTouchPos.x - clickScript.currentTouchPos.x, clickScript.lastTouchPos.y - clickScript.currentTouchPos.y);
            clickScript.lastTouchPos = clickScript.currentTouchPos;
        }
        transform.LookAt(ball);
    }

    float Angle2D(float x1, float y1, float x2, float y2)
    {
        return Mathf.Atan2(y2 - y1, x2 - x1) * 180 / Mathf.PI;
    }

    public void CameraRotation(float xvalue, float yvalue)
    {

        float xValue = xvalue * Mathf.Deg2Rad * CameraSensitivityControl.GetSensitivity();
        float yValue = yvalue * Mathf.Deg2Rad * CameraSensitivityControl.GetSensitivity();

        transform.RotateAround(ball.position, transform.up, -xValue);
        RotateYWithCheck(yValue);

        offset = transform.position - ball.position;
        stupne = Angle2D(ball.position.x, ball.position.z, transform.position.x, transform.position.z);

        if (ControlsController.actualControlsIndex == 1)
            clickScript.PrepocitajEndLajnyButtons();

    }

    void RotateYWithCheck(float rotation)
    {
        Vector3 starting = transform.position;
        transform.RotateAround(ball.position, transform.right, rotation);
        float horizontalDistance = Vector2.Distance(new Vector2(ball.position.x, ball.position.z), new Vector2(transform.position.x, transform.position.z));
        // The vertical rotation is undone if the camera would come within 3 units horizontally of
        // the ball, keeping it from tipping over the top.
        if (horizontalDistance < 3)
        {
            transform.position = starting;
        }
    }

    public void SetRotation(Vector3 direction)
    {
        transform.position = ball.position + offset;

        Vector3 d = direction + ball.position;

        float target = Angle2D(ball.position.x, ball.position.z, d.x, d.z);
        // Subtracting 180 targets the side of the ball opposite the direction; the difference is
        // rounded to whole degrees and wrapped by adding 360 and taking the remainder, e.g. stupne
        // 10 and target 100 give -90, then 270.
        target -= 180;
        float rotation = stupne - target;

        rotation = Mathf.RoundToInt(rotation); // zaokruhlim aby sa nerotovalo na desatine iba po stupnoch
        rotation += 360;
        rotation %= 360;

        this.transform.RotateAround(ball.position, Vector3.up, rotation);

        offset = transform.position - ball.position;
        stupne = Angle2D(ball.position.x, ball.position.z, transform.position.x, transform.position.z);
    }
}
