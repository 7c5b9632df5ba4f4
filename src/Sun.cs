using System;
using UnityEngine;

/// <summary>
///     Turns the sun light to the altitude and azimuth of the sun for a date and a place.
/// </summary>
public class Sun : MonoBehaviour
{
    public float longitude;
    public float latitude;

    private DateTime date = DateTime.Now;

    public void SetDate(DateTime date)
    {
        this.date = date;
        this.UpdatePosition();
    }

    public void SetLocation(float longitude, float latitude)
    {
        this.longitude = longitude;
        this.latitude = latitude;
        this.UpdatePosition();
    }

    private void UpdatePosition()
    {
        SunPosition.CalculateSunPosition(this.date, this.latitude, this.longitude, out double azimuth, out double altitude);
        this.transform.rotation = Quaternion.Euler((float)(altitude * Mathf.Rad2Deg), (float)(azimuth * Mathf.Rad2Deg), 0);
    }
}
