/*
 * Checks AR placement in two ways. One test runs the example program with --ar and reads its scene
 * prints before AR, in AR, after a tap and after switching back. The other builds a small AR rig
 * in this process and calls InputManager.OnGestureEvent directly, to check taps that miss, the
 * placement point and the scale clamp.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using Xunit;

public class ARTests
{
    [Fact]
    public void ModelIsPlacedOnTheFloorAndKeepsItsPoseBack()
    {
        // The bare touch command after touch 960 540 lifts the finger, so together they make one
        // tap at the screen centre. prints[2] must show the model placed at 0.08 scale with the
        // plane hidden, and prints[3] the model back at its loaded pose.
        var output = Host.Run(new[] { "--ar", "-valmemexLoad=" + Host.Resource("example.json") }, "wait 1.5", "print",
            "call Viewer SwitchToAR", "wait 0.3", "print", "touch 960 540", "touch", "print", "call InputManager SwitchToNormal", "wait 0.5", "print");
        var prints = Host.Prints(output);
        Assert.Contains("android.permission.ACCESS_FINE_LOCATION PermissionCallbacks_PermissionGranted", output);
        Assert.Contains("  ARButton pos (0.00, 0.00, 0.00)", prints[0]);
        Assert.StartsWith("AR,", prints[1]);
        Assert.Contains("\nModel (inactive)", prints[1]);
        Assert.Contains("  AR Default Plane(Clone) pos (0.00, 0.00, 0.00)", prints[1]);
        Assert.Contains("\nModel [Model] pos (0.00, 0.00, 1.50) scale (0.08, 0.08, 0.08)", prints[2]);
        Assert.Contains("  AR Default Plane(Clone) (inactive)", prints[2]);
        Assert.StartsWith("Viewer,", prints[3]);
        Assert.Contains("\nModel [Model] pos (-3.00, 0.00, 2.00) scale (-1.00, 1.00, 1.00)\n  F1 (Floor)", prints[3]);
        Assert.Contains("Main Camera [MainCamera] pos (0.00, 4.00, -16.00) rot (14.04, 0.00, 0.00)", prints[3]);
        Assert.Contains("  SpawnableLight(Clone)", prints[3]);
    }

    [Fact]
    public void MissedTapsChangeNothingAndScaleIsClamped()
    {
        Host.Reset();
        var model = new GameObject("Model") { tag = "Model" };
        var origin = new GameObject("XR Origin");
        var planes = origin.AddComponent<ARPlaneManager>();
        planes.planePrefab = EngineHost.MakePrefab(new GameObject("Plane"));
        var camera = new GameObject("AR Camera") { tag = "MainCamera" };
        camera.transform.SetPositionAndRotation(new Vector3(0, 1.5f, 0), Quaternion.Euler(20, 0, 0));
        var input = new GameObject("InputManager").AddComponent<InputManager>();
        input.raycastManager = origin.AddComponent<ARRaycastManager>();
        input.planeManager = planes;
        input.arCam = camera.AddComponent<Camera>();
        EngineHost.Frame();

        input.OnGestureEvent(GestureState.Tap, new Vector2(960, 540));
        Assert.False(model.activeSelf);
        planes.AddPlane(Vector3.zero, Quaternion.identity);
        input.OnGestureEvent(GestureState.Tap, new Vector2(960, 540));
        input.OnGestureEvent(GestureState.Tap, new Vector2(960, 1080));
        Assert.True(model.activeSelf);
        // The camera stands 1.5 up and is pitched 20 degrees down, so the centre ray meets the
        // floor at z = 1.5 / tan 20° ≈ 4.12. That value still matches after the tap at y 1080,
        // which shows that tap left the model alone.
        Assert.Equal(1.5f / Mathf.Tan(20 * Mathf.Deg2Rad), model.transform.position.z, 4);

        // A negative zoom value grows the model. Pushed far enough either way, the scale stops at
        // ZMax or ZMin.
        input.OnGestureEvent(GestureState.Zoom, new Vector2(-1000, -1000));
        Assert.Equal(Vector3.one * input.ZMax, model.transform.localScale);
        input.OnGestureEvent(GestureState.Zoom, new Vector2(1000, 1000));
        Assert.Equal(Vector3.one * input.ZMin, model.transform.localScale);
    }
}
