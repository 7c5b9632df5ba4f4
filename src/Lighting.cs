/*
 * Turns a scene's lighting description into Unity lights. Ambient colour goes to RenderSettings,
 * and each source becomes a LightingParameters that CreateLight instantiates from a prefab under
 * this object. Each call replaces the lights made by the previous one, which are tracked in
 * createdLights, and a scene with no sources gets one default light.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LightingHandler : MonoBehaviour 
{
    /// <summary>
    /// Set in Awake, so SetDefaultLight and other callers reach the most recently awakened handler.
    /// </summary>
    public static LightingHandler instance;
    public List<GameObject> createdLights;

    [SerializeField]
    private GameObject lightPrefab;


    private void Awake()
    {
        instance = this;
    }

    public void SetSceneLighting(Lighting lighting)
    {
        RenderSettings.ambientLight = lighting.AmbientLight;
        RenderSettings.ambientIntensity = 1;

        // An empty list still yields a light: one white directional light pointing straight down.
        if (lighting.LightSources.Count == 0)
        {
            SetSceneLighting(new LightingParameters[] { new LightingParameters() });
        }
        else
        {
            var l = new LightingParameters[lighting.LightSources.Count];
            for (int i = 0; i < lighting.LightSources.Count; i++)
            {
                l[i] = new LightingParameters(lighting.LightSources[i]);
            }

            SetSceneLighting(l);
        }

    }

    public void SetSceneLighting(LightingParameters[] lights)
    {
        ClearExistingLighting();
        for (int i = 0; i < lights.Length; i++)
        {
            createdLights.Add(CreateLight(lights[i]));
        }
    }

    private GameObject CreateLight(LightingParameters light)
    {
        // LookRotation turns the light's forward axis along its direction. Range and cone angles
        // are then copied from the parameters as given.
        var rot = UnityEngine.Quaternion.LookRotation(light.direction);

        var lightGameObject = Instantiate(lightPrefab, light.position, rot);
        lightGameObject.transform.parent = this.gameObject.transform;
        Light l = lightGameObject.GetComponent<Light>();


        l.type = light.type;
        l.color = light.colour;
        l.range = light.radius;
        l.intensity = light.intensity;
        l.innerSpotAngle = light.innerCone;
        l.spotAngle = light.outerCone;

        return lightGameObject;
    }

    private void ClearExistingLighting()
    {
        foreach (var item in createdLights)
        {
            // Destroy takes effect at the end of the frame, so old and new lights coexist until
            // then.
            Destroy(item);
        }
        createdLights.Clear();
    }
    public void SetDefaultLight()
    {
        var l1 = new[] { new LightingParameters() };
        instance.SetSceneLighting(l1);
    }
}

public class LightingParameters
{
    public LightType type { get; private set; }
    public float intensity { get; private set; }
    public Color colour { get; private set; }
    public Vector3 direction { get; private set; }
    public Vector3 position { get; private set; }
    public float radius { get; private set; }
    public float innerCone { get; private set; }
    public float outerCone { get; private set; }

    public LightingParameters(ValmemexLight light)
    {
        colour = light.Colour;
        radius = light.Radius;
        innerCone = light.InnerCone;
        outerCone = light.OuterCone;
        //Fix position/direction for LH
        position = light.Position.CameraToUnity();
        direction = light.Direction.CameraToLH();
        // Intensity is fixed at 0.3 for every source, and any unmatched type falls back to a spot
        // light.
        intensity = 0.3f;
        switch (light.Type)
        {
            case ValmemexLightType.point:
                type = LightType.Point;
                break;
            case ValmemexLightType.spot:
                type = LightType.Spot;
                break;
            case ValmemexLightType.parallel:
                type = LightType.Directional;
                break;
            default:
                type = LightType.Spot;
                break;
        }


        
    }

    public LightingParameters()
    {
        type = LightType.Directional;
        colour = Color.white;
        radius = 0;
        innerCone = 0;
        outerCone =0;
        position = Vector3.zero;
        direction = new Vector3(0, -1f, 0);
        intensity = 0.3f;
    }
}
