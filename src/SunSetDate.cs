/*
 * Whenever the inspector values change, builds a date from year, month and day plus the current
 * hour and minute, logs it, and passes it to the assigned sun.
 */
using UnityEngine;
using System;

public class SunSetDate : MonoBehaviour
{
    public int year = 2020;
    [Range(1, 12)]
    public int month = 1;
    [Range(0, 31)]
    public int day = 1;
    public Sun sun;

    void OnValidate()
    {
        try
        {
            // Impossible dates such as day 0 or February 30 throw, and they only log "bad date"
            // without changing the sun.
            DateTime date = new DateTime(
                    this.year,
                    this.month,
                    this.day,
                    DateTime.Now.Hour,
                    DateTime.Now.Minute,
                    0);
            Debug.Log(date);

            if (this.sun)
            {
                this.sun.SetDate(date);
            }
        }
        catch (ArgumentOutOfRangeException)
        {
            Debug.LogWarning("bad date");
        }
    }
}
