/*
 * Places an AR model with a tap and then scales, spins and shifts it with gestures. Start finds
 * the object tagged "Model", records its rotation and the inspector Scale as bases, and hides the
 * model. A tap that hits a trackable puts the model at the first hit, resets the accumulators and
 * shows the model. UpdateModel rebuilds the transform from these values each time, and it shows
 * plane visuals only while the model is hidden. DoReset hides the model again, and SwitchToNormal
 * loads the "Viewer" scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;


public class InputManager : MonoBehaviour, IGestureEvent
{
    public ARRaycastManager raycastManager;
    public ARPlaneManager planeManager;
    public float RotationAngle = 3.0f;
    public float ZoomSpeed = 0.02f;

    public float Scale = 0.08f;
    public float MovementSpeed = 0.01f;
    public Camera arCam;
    public float ZMin = 0.01f;
    public float ZMax = 5.0f;

    /// <summary>
    /// Each Raycast refills this list, and the Tap case places the model at element 0.
    /// </summary>
    private readonly List<ARRaycastHit> m_Hits = new List<ARRaycastHit>();
    private GestureRecognizer recognizer;

    private Vector2 spin;
    private Vector3 offset;
    /// <summary>
    /// Each update starts from this rotation, so spin always counts from the model's starting
    /// orientation.
    /// </summary>
    private Quaternion baseTotation;
    private Vector3 position;
    private GameObject model;

    private float baseScale;

    void Start()
    {
        this.recognizer = new GestureRecognizer(this);
        this.model = GameObject.FindGameObjectWithTag("Model");
        this.spin = Vector2.zero;
        this.offset = Vector3.zero;
        // Tap and DoReset restore Scale from this copy of the inspector value.
        this.baseScale = this.Scale;

        this.baseTotation = this.model.transform.rotation;

        this.model.SetActive(false);
    }

    void Update()
    {
        this.recognizer.Update();
    }

    public void DoReset()
    {
        this.Scale = this.baseScale;
        this.spin = Vector3.zero;
        this.offset = Vector3.zero;
        this.model.SetActive(false);
        // With the model hidden, this call only turns the plane visuals back on and leaves the
        // transform unchanged.
        this.UpdateModel();
    }

    public void SwitchToNormal()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Viewer");
    }

    #region GestureEvent Interface

    // parameter: value between -1 and 1
    public void OnGestureEvent(GestureState state, Vector2 value)
    {
        switch (state)
        {
            case GestureState.Tap:
                {
                    // For Tap the value is passed to Raycast as a screen point. When nothing is
                    // hit, the model keeps its current placement.
                    if (!raycastManager.Raycast(value, m_Hits, TrackableType.AllTypes)) break;

                    this.position = m_Hits[0].pose.position;
                    this.Scale = this.baseScale;
                    this.spin = Vector3.zero;
                    this.offset = Vector3.zero;
                    this.model.SetActive(true);
                    this.UpdateModel();
                }
                break;
            case GestureState.Zoom:
                {
                    // Zoom has the opposite sign from CameraManager: with Scale 0.08, value 1 and
                    // ZoomSpeed 0.02, the scale drops to 0.06. It is then clamped to [ZMin, ZMax].
                    this.Scale += -value.x * this.ZoomSpeed;
                    this.Scale = Mathf.Min(Mathf.Max(this.ZMin, this.Scale), this.ZMax);
                    this.UpdateModel();
                }
                break;

            case GestureState.Drag:
                {
                    this.spin.x -= value.x * this.RotationAngle;
                    this.spin.y -= value.y * this.RotationAngle;
                    this.UpdateModel();
                }
                break;

            case GestureState.Move:
                {
                    this.offset.x += value.x * this.MovementSpeed;
                    // Gesture y moves the model along world z, so panning stays in the horizontal
                    // plane.
                    this.offset.z += value.y * this.MovementSpeed;
                    this.UpdateModel();
                }
                break;
        }
    }

    private void UpdateModel()
    {
        // Plane Manager が生成する平面とプレハブの平面の表示/非表示切替え
        this.planeManager.SetTrackablesActive(!this.model.activeSelf);
        // Toggling the prefab as well means planes spawned later follow the same shown or hidden
        // state as the existing ones.
        this.planeManager.planePrefab.SetActive(!this.model.activeSelf);

        if (this.model.activeSelf)
        {
            // RotateAround also moves the model, but the position assignment at the end overwrites
            // that, so in effect only the rotation it produces is kept.
            this.model.transform.localScale = new Vector3(this.Scale, this.Scale, this.Scale);
            this.model.transform.rotation = this.baseTotation;
            this.model.transform.RotateAround(this.position, Vector3.left, this.spin.y);
            this.model.transform.RotateAround(this.position, Vector3.up, this.spin.x);
            this.model.transform.position = this.position + this.offset;
        }
    }
}
#endregion
