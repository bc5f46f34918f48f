/*
 * Turns mouse, keyboard and touch input into a target position for the camera rig and a target
 * depth for its zoom child. It keeps that position inside border values, and each frame moves both
 * transforms toward their targets through Delta.Transition. The targets, start pose and flip sign
 * are static, so every instance shares them. Awake records the scene pose as the start pose, and
 * FlipCamera mirrors that pose for sign -1. AnimateCamera tweens into the start pose and then
 * writes the reached pose back into the targets, so Update carries on from there.
 */
using UnityEngine;
using DigitalRuby.Tween;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Factor passed to Delta.Transition for both the rig and the zoom child on every frame.
    /// </summary>
    private const float DELTA_MOD_CAMERA = 0.8f;
    /// <summary>
    /// Keyboard pan speed in units per second: at 60 fps one frame moves the target about 24 ×
    /// 0.0167 ≈ 0.4 units.
    /// </summary>
    private const byte CAM_PAN_SPEED = 24;
    /// <summary>
    /// Zoom change per second while the scroll wheel reads nonzero; the ZoomTargetPos setter then
    /// clamps the result.
    /// </summary>
    private const byte CAM_ZOOM_SPEED = 80;
    private const float CAM_ANIM_TIME = 1.6f;

    /// <summary>
    /// Set by FlipCamera to 1 or -1. It multiplies the pan steps and the z border tests, so
    /// controls and limits stay screen-relative after the view is turned.
    /// </summary>
    static int cameraFlipMod = 1;
    static Vector3 cameraTargetPos;
    static Vector3 cameraTargetRot;
    /// <summary>Starting camera goal position at match.</summary>
	static Vector3 cameraStartPos;
	/// <summary>Starting camera goal rotation at match.</summary>
	static Vector3 cameraStartRot;

    static Vector2 refPos;
    static Vector3 dragStart;
    static Vector2[] touchStart = new Vector2[10];

    float zoomPrev = 0;
    float zoomDelta = 0;

    Vector2 debugTouch;
    Vector2 centrePos;
    Vector2 touch0;
    Vector2 touch1;
    Vector2 prevPos0;
    Vector2 prevPos1;

    Texture2D fade;

    [Tooltip("Defines how far the camera can horizontally pan.")]
    public float borderSide = 6f;
    public float borderTop = 5.2f;
    public float borderBottom = 3.5f;

    public Camera mainCamera;
    /// <summary>Camera angle control.</summary>
    public Transform angle;
    /// <summary>Distance control.</summary>
    public Transform zoom;
    /// <summary>Movement modifier.</summary>
    public float panMod = 0.0025f;
    public float zoomRange;
    //Zoom.
    static float zoomTargetPos = 0f;
    /// <summary>
    /// Every write goes through the clamp, so the zoom target stays in [0, zoomRange]: with
    /// zoomRange 10, adding 1.33 to 9.5 yields 10.
    /// </summary>
    float ZoomTargetPos
    {
        get 
        {
            return zoomTargetPos; 
        }
        set 
        {
            
            zoomTargetPos = Mathf.Clamp(value, 0f, zoomRange); 
        }
    }

    float alpha = 1f;
    public int startAngle = -12;

    private void Awake()
    {
        // Reads angle, so angle must be assigned in the inspector before Awake runs.
        cameraStartPos = transform.localPosition;
        cameraStartRot = angle.localEulerAngles;
        cameraTargetPos = cameraStartPos;
        cameraTargetRot = cameraStartRot;
    }

    /// <summary>Used to get different borders; used at game beginning and end.</summary>
    float GetBorder(float border)
    {
        // Returns the value unchanged; every border test in Update goes through this call.
        return border;
    }

    private Vector3 CursorToWorld()
    {
        // Casts up to 100 units from the mouse position. A miss returns Vector3.zero, which a
        // caller cannot tell apart from a hit at the origin.
        Ray terrainRay = mainCamera.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(terrainRay, out RaycastHit terrainHit, 100f))
        {
            return terrainHit.point;
        }
        return Vector3.zero;
    }

    void Update()
    {
        // Pressing the right button fixes a reference point. While the button is held, the target
        // moves each frame by the offset from that point times panMod, so a 200 px offset gives
        // 0.5 units per frame.
        if (Input.GetMouseButtonDown(1))
            centrePos = Input.mousePosition;
        if (Input.GetMouseButton(1))
        {
            Vector2 change = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - centrePos;

            change *= panMod;
            cameraTargetPos += new Vector3(change.x, 0, change.y) * cameraFlipMod;
        }
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
        {
            // The limit is tested before the step, so the target can pass the border by one step;
            // the clamp further down pulls it back.
            if (cameraTargetPos.x * cameraFlipMod > -GetBorder(borderSide))
                cameraTargetPos.x -= CAM_PAN_SPEED * cameraFlipMod * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
        {
            if (cameraTargetPos.x * cameraFlipMod < GetBorder(borderSide))
                cameraTargetPos.x += CAM_PAN_SPEED * cameraFlipMod * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
        {
            if (cameraTargetPos.z * cameraFlipMod < GetBorder(borderTop))
                cameraTargetPos.z += CAM_PAN_SPEED * cameraFlipMod * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
        {
            if (cameraTargetPos.z * cameraFlipMod > -GetBorder(borderBottom))
                cameraTargetPos.z -= CAM_PAN_SPEED * cameraFlipMod * Time.deltaTime;
        }
        if (Input.GetAxis("Mouse ScrollWheel") > 0f)
        {
            ZoomTargetPos += CAM_ZOOM_SPEED * Time.deltaTime;
        }
        else if (Input.GetAxis("Mouse ScrollWheel") < 0f)
        {
            ZoomTargetPos -= CAM_ZOOM_SPEED * Time.deltaTime;
        }

        if (Input.GetKey(KeyCode.Space))
        {
            // The rig then moves back to the recorded start pose over the following frames.
            cameraTargetPos = cameraStartPos;
        }

        bool doubleFinger = false;
        //Touch count.
        for (int i = 0; i < Input.touchCount; i++)//10 maximum.
        {
            // Records where each touch began, by its index in the touch list; the single-touch pan
            // measures from entry 0.
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                touchStart[i] = Input.GetTouch(i).position;
            }
        }

        //Touch pan.
        if (Input.touchCount == 1 && MeldaVik.FiendLegion.Managers.BoardManager.CurUnit == null &&
            DragDropCard.CurDragCard == null)
        {
            // Runs only when no unit is selected and no card is dragged. It pans by the distance
            // from where the finger went down, times 0.002, against the drag direction: with flip
            // sign 1, a 100 px drag right moves the target 0.2 units left on each frame the finger
            // is held.
            refPos = touchStart[0];
            centrePos = Input.GetTouch(0).position;
            Vector2 change = new Vector2(centrePos.x, centrePos.y) - refPos;

            change *= 0.002f;
            cameraTargetPos -= new Vector3(change.x, 0, change.y) * cameraFlipMod;
        }

        //Touch zoom-out.
        if (Input.touchCount == 2)
        {
            touch0 = Input.GetTouch(0).position;
            touch1 = Input.GetTouch(1).position;
            // When either finger has just gone down, the previous positions are set to the current
            // ones, so the first pinch frame yields no zoom jump.
            if (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(1).phase == TouchPhase.Began)
            {
                prevPos0 = touch0;
                prevPos1 = touch1;
            }
            centrePos = new Vector2((touch0.x + touch1.x) / 2, (touch0.y + touch1.y) / 2);
            doubleFinger = true;
        }

        if (doubleFinger)
        {
            // Example: fingers that were 300 px apart and are now 350 px apart give change -50,
            // which raises the zoom target by 1.
            float prevTouchDist = (prevPos0 - prevPos1).magnitude;
            float touchDist = (touch0 - touch1).magnitude;
            float change = prevTouchDist - touchDist;
            // Setting the pan target to the current position right after this stops any pending
            // pan motion while pinching.
            ZoomTargetPos -= 0.02f * change;
            //Recalc camera pos based on new zoom level.
            cameraTargetPos = transform.localPosition;
        }

        // Stored every frame, so the next frame's pinch measures against this frame's finger
        // positions.
        prevPos0 = touch0;
        prevPos1 = touch1;

        // The x limit is symmetric and ignores the flip sign, while the z limits use it. With sign
        // -1 and borders 5.2 and 3.5, the target z stays between -5.2 and 3.5.
        if (cameraTargetPos.x > GetBorder(borderSide))
            cameraTargetPos.x = GetBorder(borderSide);
        else if (cameraTargetPos.x < -GetBorder(borderSide))
            cameraTargetPos.x = -GetBorder(borderSide);

        if (cameraTargetPos.z * cameraFlipMod > GetBorder(borderTop))
            cameraTargetPos.z = GetBorder(borderTop) * cameraFlipMod;
        if (cameraTargetPos.z * cameraFlipMod < -GetBorder(borderBottom))
            cameraTargetPos.z = -GetBorder(borderBottom) * cameraFlipMod;

        transform.localPosition = Delta.Transition(transform.localPosition, cameraTargetPos, DELTA_MOD_CAMERA);

        zoom.localPosition = Delta.Transition(zoom.localPosition, new Vector3(0, 0, ZoomTargetPos), DELTA_MOD_CAMERA);

        // Change of the zoom target since the previous frame.
        zoomDelta = ZoomTargetPos - zoomPrev;
        zoomPrev = ZoomTargetPos;
    }

    /// <summary>Flips target position and angle depending on player.</summary>
    /// <param name="sign">The sign (i.e. blue is 1, red is -1).</param>
    public void FlipCamera(sbyte sign)
    {
        // Sign -1 also turns the rig 180° about its local z axis. Negating z mirrors the target,
        // and the rig jumps there at once instead of moving over frames. The result becomes the
        // start pose used by Space and AnimateCamera.
        cameraFlipMod = sign;
        if (sign == -1)
        {
            transform.Rotate(new Vector3(0, 0, 180));
        }
        cameraTargetPos.z *= sign;
        transform.localPosition = cameraTargetPos;

        cameraStartPos = cameraTargetPos;
        cameraStartRot = cameraTargetRot;
    }

    /// <summary>Animates camera at match start.</summary>
    public void AnimateCamera()
    {
        // Starts 3 units behind the start position along the rig's forward direction, pitched to
        // startAngle while keeping the start yaw and roll.
        Vector3 startPos = cameraStartPos - transform.forward * 3;
        Vector3 targetPos = cameraStartPos;
        Quaternion startRot = Quaternion.Euler(new Vector3(startAngle, cameraStartRot.y, cameraStartRot.z));
        Quaternion targetRot = Quaternion.Euler(cameraStartRot);

        // Eases over 1.6 s with QuadraticEaseInOut. The completion callback copies the reached
        // pose into the targets so that Update continues from it.
        gameObject.Tween("Cam", 0f, 1f, CAM_ANIM_TIME, TweenScaleFunctions.QuadraticEaseInOut, (t2) =>
        {
            transform.localPosition = Vector3.Lerp(startPos, targetPos, t2.CurrentProgress);
            angle.localRotation = Quaternion.Lerp(startRot, targetRot, t2.CurrentProgress);
        }, (t) =>
        {
            cameraTargetPos = transform.localPosition;
            cameraTargetRot = angle.localEulerAngles;
        });
    }
}
