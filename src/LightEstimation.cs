/*
 * Copies the AR light estimate from each camera frame onto the attached Light and onto the scene's
 * ambient probe. The frameReceived subscription is tied to the component's enabled state: OnEnable
 * adds it and OnDisable removes it. The cameraManager setter moves the handler from the old
 * manager to the new one and subscribes only while the component is enabled.
 */
using UnityEngine.XR.ARFoundation;
using UnityEngine;

[RequireComponent(typeof(Light))]
public class LightEstimation : MonoBehaviour
{
    [SerializeField]
    [Tooltip("The ARCameraManager which will produce frame events containing light estimation information.")]
    private ARCameraManager m_CameraManager;
    public ARCameraManager cameraManager
    {
        get { return m_CameraManager; }
        set
        {
            // Returning early for the same manager keeps FrameChanged from being subscribed twice.
            if (m_CameraManager == value)
                return;

            if (m_CameraManager != null)
                m_CameraManager.frameReceived -= FrameChanged;

            m_CameraManager = value;

            if ((m_CameraManager != null) && enabled)
                m_CameraManager.frameReceived += FrameChanged;
        }
    }
    private Light m_Light;

    void Awake()
    {
        // RequireComponent ensures a Light is present on this object.
        m_Light = GetComponent<Light>();
    }

    void OnEnable()
    {
        if (m_CameraManager != null)
            m_CameraManager.frameReceived += FrameChanged;
    }

    void OnDisable()
    {
        if (m_CameraManager != null)
            m_CameraManager.frameReceived -= FrameChanged;
    }

    /// <summary>
    /// Each estimate is applied only when the platform supplied it. A value that is missing leaves
    /// the previous setting in place.
    /// </summary>
    void FrameChanged(ARCameraFrameEventArgs args)
    {
        if (args.lightEstimation.averageBrightness.HasValue)
            m_Light.intensity = args.lightEstimation.averageBrightness.Value;

        if (args.lightEstimation.averageColorTemperature.HasValue)
            m_Light.colorTemperature = args.lightEstimation.averageColorTemperature.Value;

        if (args.lightEstimation.colorCorrection.HasValue)
            m_Light.color = args.lightEstimation.colorCorrection.Value;

        // When both are present, the main light color overwrites the color correction because it
        // is assigned later.
        if (args.lightEstimation.mainLightColor.HasValue)
            m_Light.color = args.lightEstimation.mainLightColor.Value;

        if (args.lightEstimation.ambientSphericalHarmonics.HasValue)
            RenderSettings.ambientProbe = args.lightEstimation.ambientSphericalHarmonics.Value;
    }
}
