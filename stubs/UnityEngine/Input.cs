// Stand-in for the Unity engine's input (UnityEngine.Input): the device state is a plain value that
// the host or a test sets; each frame reports it as Unity does (a button is down or up for one
// frame, touch phases follow the fingers, scrolling lasts one frame).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude;
        public float longitude;
    }

    public class LocationService
    {
        LocationInfo? device;

        public bool isEnabledByUser => device.HasValue;
        public LocationServiceStatus status { get; private set; }
        public LocationInfo lastData { get; private set; }

        /// <summary>The device's position, which also turns its location setting on.</summary>
        public void SetDeviceLocation(float longitude, float latitude) =>
            device = new LocationInfo { longitude = longitude, latitude = latitude };

        /// <summary>
        /// Status goes straight to Running or Failed, with the position set beforehand. In Unity it
        /// passes through Initializing over later frames.
        /// </summary>
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
        {
            status = device.HasValue ? LocationServiceStatus.Running : LocationServiceStatus.Failed;
            if (device.HasValue) lastData = device.Value;
        }

        public void Stop() => status = LocationServiceStatus.Stopped;
    }

    public static class Input
    {
        static readonly bool[] held = new bool[3], wasHeld = new bool[3], down = new bool[3], up = new bool[3];
        static Vector2 pendingScroll;
        static List<Vector2> fingers = new List<Vector2>();
        static List<Touch> touches = new List<Touch>();

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static int touchCount => touches.Count;
        public static LocationService location { get; private set; } = new LocationService();

        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        public static Touch GetTouch(int index) => touches[index];

        /// <summary>Moves the mouse and holds the given buttons (0 left, 1 right, 2 middle).</summary>
        public static void SetMouse(Vector2 position, params int[] buttons)
        {
            mousePosition = position;
            for (int b = 0; b < 3; b++) held[b] = buttons.Contains(b);
        }

        public static void Scroll(float y) => pendingScroll = new Vector2(0, y);

        /// <summary>The fingers now on the screen; none lifts them all.</summary>
        public static void SetTouches(params Vector2[] positions) => fingers = positions.ToList();

        internal static void BeginFrame()
        {
            for (int b = 0; b < 3; b++)
            {
                down[b] = held[b] && !wasHeld[b];
                up[b] = !held[b] && wasHeld[b];
                wasHeld[b] = held[b];
            }
            mouseScrollDelta = pendingScroll;
            pendingScroll = Vector2.zero;

            var live = touches.Where(t => t.phase != TouchPhase.Ended).ToList();
            var next = new List<Touch>();
            // Fingers are paired with the previous touches by their order in the list. Unity
            // tracks each finger by its fingerId, so lifting a middle finger shifts the phases
            // reported here.
            for (int i = 0; i < System.Math.Max(live.Count, fingers.Count); i++)
            {
                if (i >= fingers.Count) next.Add(new Touch { position = live[i].position, phase = TouchPhase.Ended });
                else if (i >= live.Count) next.Add(new Touch { position = fingers[i], phase = TouchPhase.Began });
                else next.Add(new Touch { position = fingers[i], phase = live[i].position == fingers[i] ? TouchPhase.Stationary : TouchPhase.Moved });
            }
            touches = next;
        }

        internal static void Reset()
        {
            SetMouse(Vector2.zero);
            System.Array.Clear(wasHeld, 0, 3);
            pendingScroll = Vector2.zero;
            fingers = new List<Vector2>();
            touches = new List<Touch>();
            location = new LocationService();
        }
    }
}
