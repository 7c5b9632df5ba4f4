/*
 * Averages the frame rate over each updateInterval seconds and switches between quality levels 0
 * and 1. It drops below 15 fps and rises above 50, and between these the level stays put.
 */
using UnityEngine;

public class QualityScaler : MonoBehaviour
{
    public float updateInterval = 0.5F;

    float fps = 30;
    int frames = 0;
    float timeleft;
    float accum;

    // Use this for initialization
    void Start()
    {
        timeleft = updateInterval;
    }

    // Update is called once per frame
    void Update()
    {
        timeleft -= Time.deltaTime;
        accum += Time.timeScale / Time.deltaTime;

        ++frames;

        // Interval ended - update the fps and start new interval
        if (timeleft <= 0.0)
        {
            // This is the mean of per-frame rates: three frames of 0.02 s at timeScale 1 add up to
            // 150 over 3 frames, giving 50.
            fps = accum/frames;
            timeleft = updateInterval;
            accum = 0.0F;
            frames = 0;

            
        }


        if(fps < 15 && QualitySettings.GetQualityLevel()!=0)
        {
            Debug.Log("Setting quality low due to fps = " + fps);
            QualitySettings.SetQualityLevel(0);
        }

        if(fps > 50 && QualitySettings.GetQualityLevel() != 1)
        {
            Debug.Log("Setting quality high due to fps = " + fps);
            QualitySettings.SetQualityLevel(1);

        }

    }
}
