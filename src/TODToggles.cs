/*
 * Sets the time-of-day lighting on a spawned directional light. Update finds the light again every
 * frame, and the three preset methods set its pitch and colour and reset the azimuth slider.
 * ModifyAzimuth turns the slider value into yaw, so every method needs Update to have run once
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Toggles either day, morning, or evening place of day lighting
/// </summary>
public class TODToggles : MonoBehaviour
{
    public Toggle MornToggle;
    public Toggle DayToggle;
    public Toggle EveningToggle;

    public Slider Azimuth;

    private Transform MainDirectionalLight;

    /// <summary>
    /// The light is looked up by its spawned clone name every frame, so a light that is spawned
    /// again is picked up.
    /// </summary>
    private void Update()
    {
        MainDirectionalLight = GameObject.Find("SpawnableLight(Clone)").transform;
    }

    /// <summary>
    /// The slider value is a fraction of a full turn, so 0.25 gives 90° of yaw. The current pitch
    /// is kept and the roll is fixed at 90.
    /// </summary>
    public void ModifyAzimuth()
    {
        var deg = Azimuth.value;
        MainDirectionalLight.transform.rotation =
            Quaternion.Euler(MainDirectionalLight.transform.eulerAngles.x, deg * 360, 90);
    }

    /// <summary>
    /// The presets differ only in pitch (7°, 115° or 170°) and colour, and each one resets the
    /// azimuth slider to 0.
    /// </summary>
    public void EveningToggleOn()
    {
        MainDirectionalLight.transform.rotation = Quaternion.Euler(7.0f, 0, 0);
        MainDirectionalLight.GetComponent<Light>().color = new Color(1f, 0.84f, 0f, 1f);
        Azimuth.value = 0;
    }

    public void DayToggleOn()
    {
        MainDirectionalLight.transform.rotation = Quaternion.Euler(115.0f, 0, 0);
        MainDirectionalLight.GetComponent<Light>().color = new Color(1f, 1f, 1f, 1f);
        Azimuth.value = 0;
    }

    public void MorningToggleOn()
    {
        MainDirectionalLight.transform.rotation = Quaternion.Euler(170.0f, 0, 0);
        MainDirectionalLight.GetComponent<Light>().color = new Color(1f, 0.99f, 0.74f, 1f);
        Azimuth.value = 0;
    }
}
