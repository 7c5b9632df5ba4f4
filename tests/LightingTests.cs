/*
 * Checks LightingHandler, the time-of-day toggles and the sun components in this process. Handler
 * gives a fresh engine and a handler whose private light prefab, set by reflection, is a
 * SpawnableLight holding a Light. The tests read the lights spawned from it, their colours and
 * angles, and the ambient light.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LightingTests
{
    static LightingHandler Handler()
    {
        Host.Reset();
        var prefab = EngineHost.MakePrefab(new GameObject("SpawnableLight"));
        prefab.AddComponent<Light>();
        var handler = new GameObject("Lighting").AddComponent<LightingHandler>();
        typeof(LightingHandler).GetField("lightPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(handler, prefab);
        handler.createdLights = new List<GameObject>();
        return handler;
    }

    /// <summary>
    /// Compares whole rotations rather than Euler angles, since one rotation can be written with
    /// more than one set of angles.
    /// </summary>
    static void AssertAngles(Vector3 expected, Quaternion actual) => Assert.True(Quaternion.Euler(expected.x, expected.y, expected.z) == actual, $"{expected} != {actual.eulerAngles}");

    [Fact]
    public void ConfiguredLightsReplaceTheOnesBefore()
    {
        var handler = Handler();
        var lighting = Config.Load("{ \"environment\": { \"lighting\": { \"ambientLight\": \"$00404040\", \"lightSources\": [" +
            "{ \"type\": \"point\", \"position\": [1000, 2000, 3000], \"colour\": \"$0000FFFF\", \"radius\": 5 }," +
            "{ \"type\": \"spot\", \"direction\": [0, -1, 0], \"colour\": { \"r\": 0, \"g\": 0, \"b\": 255, \"a\": 255 }, \"outerCone\": 40, \"innerCone\": 20 } ] } } }").Environment.Lighting;
        handler.SetSceneLighting(lighting);
        EngineHost.Frame();
        // Applying the same lighting twice must still leave two lights, so each call replaces the
        // lights made before.
        handler.SetSceneLighting(lighting);
        EngineHost.Frame();
        var lights = handler.gameObject.GetComponentsInChildren<Light>();
        Assert.Equal(2, lights.Length);
        // The point light's position [1000, 2000, 3000] comes out as (-1, 2, 3), scaled by 1/1000
        // with x flipped, and $0000FFFF gives yellow.
        Assert.Equal((LightType.Point, new Color(1, 1, 0, 1), 5f, new Vector3(-1, 2, 3)), (lights[0].type, lights[0].color, lights[0].range, lights[0].transform.position));
        Assert.Equal((LightType.Spot, new Color(0, 0, 1, 1), 40f, 20f), (lights[1].type, lights[1].color, lights[1].spotAngle, lights[1].innerSpotAngle));
        // A spot light pointing along (0, -1, 0) looks straight down, which is Euler (90, 0, 0).
        AssertAngles(new Vector3(90, 0, 0), lights[1].transform.rotation);
        Assert.Equal(new Color(64 / 255f, 64 / 255f, 64 / 255f, 1), RenderSettings.ambientLight);

        // With no light sources configured, one white directional light pointing down is made. An
        // undefined light type falls back to Spot.
        handler.SetSceneLighting(Config.Load("{}").Environment.Lighting);
        EngineHost.Frame();
        var light = Assert.Single(handler.gameObject.GetComponentsInChildren<Light>());
        Assert.Equal((LightType.Directional, Color.white), (light.type, light.color));
        AssertAngles(new Vector3(90, 0, 0), light.transform.rotation);
        Assert.Equal(LightType.Spot, new LightingParameters(new ValmemexLight { Type = (ValmemexLightType)7 }).type);
    }

    [Fact]
    public void TimeOfDayTurnsTheSpawnedLight()
    {
        Handler().SetDefaultLight();
        var toggles = new GameObject("ComboTab").AddComponent<TODToggles>();
        toggles.Azimuth = new GameObject("Azimuth").AddComponent<Slider>();
        EngineHost.Frame();
        var light = GameObject.Find("SpawnableLight(Clone)").GetComponent<Light>();
        toggles.EveningToggleOn();
        Assert.Equal(new Color(1f, 0.84f, 0f, 1f), light.color);
        toggles.Azimuth.value = 0.25f;
        toggles.ModifyAzimuth();
        // Setting the azimuth slider to 0.25 and applying it must give the rotation (7, 90, 90).
        // The day toggle then sets (115, 0, 0) and puts the slider back to 0.
        AssertAngles(new Vector3(7, 90, 90), light.transform.rotation);
        toggles.DayToggleOn();
        AssertAngles(new Vector3(115, 0, 0), light.transform.rotation);
        Assert.Equal(0, toggles.Azimuth.value);
    }

    [Fact]
    public void SunFollowsTheDateAndTheDeviceLocation()
    {
        Host.Reset();
        var go = new GameObject("Sun");
        var sun = go.AddComponent<Sun>();
        var location = go.AddComponent<SunSetLocation>();
        typeof(SunSetLocation).GetField("sun", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(location, sun);
        var date = go.AddComponent<SunSetDate>();
        date.sun = sun;

        void AssertSun(DateTime when, float longitude, float latitude)
        {
            // Compares forward directions within 0.01, so a rotation that differs only in roll
            // about the forward axis still passes.
            SunPosition.CalculateSunPosition(when, latitude, longitude, out var azimuth, out var altitude);
            var expected = Quaternion.Euler((float)(altitude * Mathf.Rad2Deg), (float)(azimuth * Mathf.Rad2Deg), 0);
            Assert.True(Vector3.Distance(expected * Vector3.forward, go.transform.forward) < 0.01f, $"{expected.eulerAngles} != {go.transform.eulerAngles}");
        }

        (date.year, date.month, date.day) = (2024, 6, 21);
        EngineHost.Send(date, "OnValidate");
        // After OnValidate, before any location arrives, the sun must match the chosen date at the
        // current hour and minute at longitude and latitude 0.
        AssertSun(new DateTime(2024, 6, 21, DateTime.Now.Hour, DateTime.Now.Minute, 0), 0, 0);

        EngineHost.Frame();
        // The device location is given longitude first. After 60 frames the sun must have moved to
        // that location, and the location service must be stopped again.
        Input.location.SetDeviceLocation(139.69f, 35.69f);
        for (int i = 0; i < 60; i++) EngineHost.Frame();
        AssertSun(new DateTime(2024, 6, 21, DateTime.Now.Hour, DateTime.Now.Minute, 0), 139.69f, 35.69f);
        Assert.Equal(LocationServiceStatus.Stopped, Input.location.status);
    }
}
