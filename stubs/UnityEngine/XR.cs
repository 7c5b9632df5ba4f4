// Stand-in for Unity's AR Foundation (UnityEngine.XR.ARFoundation, UnityEngine.XR.ARSubsystems): a
// plain device. Whether it supports AR, the planes it tracks and its light estimation frames are
// set by the host or a test; a raycast hits a tracked plane where the camera's ray meets it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;
using UnityEngine.XR.ARSubsystems;

namespace UnityEngine.XR.ARSubsystems
{
    [Flags]
    public enum TrackableType { None = 0, PlaneWithinPolygon = 1, PlaneWithinBounds = 2, PlaneWithinInfinity = 4, Planes = 7, AllTypes = -1 }
}

namespace UnityEngine.XR.ARFoundation
{
    public enum ARSessionState { None, Unsupported, CheckingAvailability, NeedsInstall, Installing, Ready, SessionInitializing, SessionTracking }

    public class ARSession : MonoBehaviour
    {
        /// <summary>Whether this device supports AR; false unless the host or a test says so.</summary>
        public static bool deviceSupported;

        public static ARSessionState state { get; private set; }

        public static IEnumerator CheckAvailability()
        {
            state = ARSessionState.CheckingAvailability;
            yield return null;
            state = deviceSupported ? ARSessionState.Ready : ARSessionState.Unsupported;
        }

        public static IEnumerator Install()
        {
            state = ARSessionState.Installing;
            yield return null;
            state = deviceSupported ? ARSessionState.Ready : ARSessionState.NeedsInstall;
        }
    }

    public struct ARRaycastHit
    {
        public Pose pose;
        public float distance;
    }

    public class ARPlane : MonoBehaviour { }

    public class ARPlaneManager : MonoBehaviour
    {
        readonly List<ARPlane> planes = new List<ARPlane>();
        bool trackablesActive = true;

        public GameObject planePrefab;
        public IEnumerable<ARPlane> trackables => planes.Where(p => p != null);

        /// <summary>A plane the device has found: a copy of planePrefab, or a bare object.</summary>
        public ARPlane AddPlane(Vector3 position, Quaternion rotation)
        {
            var go = planePrefab != null ? Instantiate(planePrefab, position, rotation) : new GameObject("ARPlane");
            go.transform.SetPositionAndRotation(position, rotation);
            go.transform.parent = transform;
            go.SetActive(trackablesActive);
            var plane = go.GetComponent<ARPlane>() ?? go.AddComponent<ARPlane>();
            planes.Add(plane);
            return plane;
        }

        public void SetTrackablesActive(bool active)
        {
            trackablesActive = active;
            foreach (var p in trackables) p.gameObject.SetActive(active);
        }
    }

    public class ARRaycastManager : MonoBehaviour
    {
        /// <summary>
        /// This stub ignores the trackableTypes argument and treats each tracked plane as endless,
        /// so a ray hits it anywhere along its surface. AR Foundation filters hits by
        /// trackableTypes, and for PlaneWithinPolygon it keeps only hits inside the plane's
        /// boundary.
        /// </summary>
        public bool Raycast(Vector2 screenPoint, List<ARRaycastHit> hitResults, TrackableType trackableTypes = TrackableType.AllTypes)
        {
            hitResults.Clear();
            var camera = Camera.main;
            var manager = GetComponent<ARPlaneManager>();
            if (camera == null || manager == null) return false;
            var ray = camera.ScreenPointToRay(screenPoint);
            foreach (var plane in manager.trackables)
            {
                var t = plane.transform;
                if (new Plane(t.rotation * Vector3.up, t.position).Raycast(ray, out float d))
                    hitResults.Add(new ARRaycastHit { pose = new Pose(ray.GetPoint(d), t.rotation), distance = d });
            }
            hitResults.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hitResults.Count > 0;
        }
    }

    public struct ARLightEstimationData
    {
        public float? averageBrightness;
        public float? averageColorTemperature;
        public Color? colorCorrection;
        public Color? mainLightColor;
        public SphericalHarmonicsL2? ambientSphericalHarmonics;
    }

    public struct ARCameraFrameEventArgs
    {
        public ARLightEstimationData lightEstimation;
    }

    public class ARCameraManager : MonoBehaviour
    {
        public event Action<ARCameraFrameEventArgs> frameReceived;

        /// <summary>A camera frame from the device, carrying its light estimation.</summary>
        public void ReceiveFrame(ARLightEstimationData estimation) =>
            frameReceived?.Invoke(new ARCameraFrameEventArgs { lightEstimation = estimation });
    }
}
