/*
 * Checks GestureRecognizer by feeding it mouse and touch states one frame at a time and recording
 * what it reports to an IGestureEvent owner. One extra test runs the example program to see a
 * mouse drag turn the camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class GestureTests
{
    class Recorder : IGestureEvent
    {
        public readonly List<(GestureState, Vector2)> events = new List<(GestureState, Vector2)>();
        public void OnGestureEvent(GestureState state, Vector2 value) => events.Add((state, value));
    }

    readonly Recorder owner = new Recorder();
    readonly GestureRecognizer recognizer;
    readonly EventSystem eventSystem;

    public GestureTests()
    {
        Host.Reset();
        eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
        recognizer = new GestureRecognizer(owner);
    }

    /// <summary>
    /// Sets the input, advances the engine one frame, then updates the recognizer, so each call is
    /// one frame of input.
    /// </summary>
    void Mouse(float x, float y, params int[] buttons)
    {
        Input.SetMouse(new Vector2(x, y), buttons);
        EngineHost.Frame();
        recognizer.Update();
    }

    void Touch(params Vector2[] fingers)
    {
        Input.SetTouches(fingers);
        EngineHost.Frame();
        recognizer.Update();
    }

    [Fact]
    public void MouseDragTurnsTheCameraFromTheLoadedPose()
    {
        var print = Host.LastPrint(Host.Run(new[] { "-valmemexLoad=" + Host.Resource("example.json") }, "wait 1.5",
            "mouse 100 100", "mouse 100 100 left", "mouse 150 100 left", "mouse 200 100 left", "mouse 200 100", "print"));
        // A 100-pixel drag to the right turns the camera 30 degrees about the origin at radius 16:
        // x = -16 sin 30° = -8 and z = -16 cos 30° ≈ -13.86.
        Assert.Contains("Main Camera [MainCamera] pos (-8.00, 4.00, -13.86) rot (14.04, 30.00, 0.00)", print);
    }

    [Fact]
    public void TapIsAPressWithoutMotionAtWhereItStarted()
    {
        Mouse(10, 10, 0);
        Mouse(30, 30);
        Assert.Equal(new[] { (GestureState.Tap, new Vector2(10, 10)) }, owner.events);
        owner.events.Clear();
        Mouse(10, 10, 0);
        Mouse(20, 10, 0);
        Mouse(20, 10);
        Assert.Equal(new[] { (GestureState.Drag, new Vector2(1, 0)) }, owner.events);
        owner.events.Clear();
        Touch(new Vector2(5, 5));
        Touch();
        Assert.Equal(new[] { (GestureState.Tap, new Vector2(5, 5)) }, owner.events);
    }

    [Fact]
    public void PinchOverFourPixelsZoomsAndLessMoves()
    {
        Touch(new Vector2(100, 100), new Vector2(300, 100));
        Touch(new Vector2(110, 100), new Vector2(290, 100));
        Touch(new Vector2(120, 110), new Vector2(297, 110));
        // The fingers start 200 apart. Going to 180 changes the distance by 20, above the 4-pixel
        // threshold, so it zooms; going to 177 changes it by 3, so it moves.
        Assert.Equal(new[] { (GestureState.Zoom, new Vector2(2, 2)), (GestureState.Move, new Vector2(0.5f, 0.5f)) }, owner.events);
    }

    [Fact]
    public void InputOverTheUserInterfaceIsIgnored()
    {
        // Every press, scroll and touch below lands inside this rectangle, so none of them may
        // give an event.
        eventSystem.uiAreas.Add(new Rect(0, 0, 50, 50));
        Mouse(10, 10, 0);
        Mouse(10, 10);
        Mouse(40, 40);
        Input.Scroll(1);
        Mouse(40, 40);
        Touch(new Vector2(20, 20));
        Touch();
        Assert.Empty(owner.events);
    }
}
