/*
 * Orbits and pans this camera around the world origin in response to gestures. Start and SetCamera
 * record a base pose as a direction and distance from the origin. Each gesture adds to spin,
 * offset or zoom, and UpdateCamera rebuilds the transform from the base pose every time instead of
 * changing the current transform. Because of this, Reset only has to clear those accumulators.
 * Awake stores this component in the static instance field.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour, IGestureEvent
{
    /// <summary>
    /// Holds whichever CameraManager ran Awake last.
    /// </summary>
    public static CameraManager instance;
    private Vector3 point;
    private Vector3 cameraPosition;
    private Vector3 cameraDirection;

    private Vector3 cameraOffset;
    private Vector3 cameraSpin;
    private Quaternion cameraRotation;
    private float cameraDistance;

    public float RotationAngle = 3.0f;
    public float MovementScale = 80f;
    public float ZoomSpeed = 0.03f;
    public float ZMin = 0.01f;
    public float ZMax = 5f;

    private float cameraZoom;

    private GestureRecognizer recognizer;
    private float _movementSpeed;

    void Awake()
    {
        instance = this;
    }

    public void Start()
    {
        this.point = Vector3.zero;
        this.recognizer = new GestureRecognizer(this);

		this.cameraZoom = 1f;

        this.cameraPosition = this.gameObject.transform.position;
        this.cameraRotation = this.gameObject.transform.rotation;
        this.cameraDirection = (this.cameraPosition - this.point).normalized;
        this.cameraDistance = Vector3.Distance(this.cameraPosition, this.point);

        // The pan step scales with the base distance. For example, at distance 8 with
        // MovementScale 80, a gesture value of 1 moves the camera 0.1 units.
        this._movementSpeed = this.cameraDistance / this.MovementScale;

        this.Reset();
    }

#region Unity

    public void Update()
    {
        this.recognizer.Update();
    }

#endregion

#region IGestureEvent

    // parameter: value between -1 and 1
    void IGestureEvent.OnGestureEvent(GestureState state, Vector2 value)
    {
        // Tap changes nothing but still re-applies the camera. Any state not listed returns
        // without updating.
        switch (state)
        {
            case GestureState.Drag:
                this.cameraSpin.x += value.x * this.RotationAngle;
                this.cameraSpin.y += value.y * this.RotationAngle;
                break;

            case GestureState.Move:
                // The offset is on world x and y and is not turned to follow the camera's
                // rotation.
                cameraOffset.x += value.x * -this._movementSpeed;
                cameraOffset.y += value.y * -this._movementSpeed;
                break;

            case GestureState.Zoom:
                this.cameraZoom += value.x * this.ZoomSpeed;
                // Zoom stays within [ZMin, ZMax]. For example, 4.99 plus a value of 1 times 0.03
                // gives 5.02, which is clamped to 5, putting the camera five times its base
                // distance from the origin.
                this.cameraZoom = Mathf.Min(Mathf.Max(this.ZMin, this.cameraZoom), this.ZMax);
                break;

            case GestureState.Tap:
                break;

            default:
                return;
        }

        this.UpdateCamera();
    }
#endregion


    private void UpdateCamera()
    {
        // With base distance 10 and zoom 0.5, the camera sits 5 units from the origin along the
        // base direction, shifted by the offset.
        this.gameObject.transform.SetPositionAndRotation(
                    (this.point + 
                    this.cameraDirection * (this.cameraDistance * this.cameraZoom) + 
                    cameraOffset),
                    this.cameraRotation);

        // The rotations run after placement, so the offset rotates with the camera. Vertical spin
        // is applied about world left before horizontal spin about world up, and swapping the two
        // changes the result.
        this.gameObject.transform.RotateAround(this.point, Vector3.left, cameraSpin.y);
        this.gameObject.transform.RotateAround(this.point, Vector3.up, cameraSpin.x);
    }

    public void Reset()
    {
        this.cameraSpin = Vector3.zero;

        this.cameraZoom = 1.0f;

        this.cameraOffset = Vector3.zero;

        this.UpdateCamera();
    }

    public void SetCamera(Vector3 position, Vector3 direction)
    {
        // After the pose is set, the base values are derived again from the transform just as in
        // Start, and Reset then re-applies them with zoom, spin and offset cleared.
        this.gameObject.transform.SetPositionAndRotation(position, Quaternion.LookRotation(direction));
        this.cameraPosition = this.gameObject.transform.position;
        this.cameraRotation = this.gameObject.transform.rotation;
        this.cameraDirection = (this.cameraPosition - this.point).normalized;
        this.cameraDistance = Vector3.Distance(this.cameraPosition, this.point);
        this._movementSpeed = this.cameraDistance / this.MovementScale;
        this.Reset();
    }
}
