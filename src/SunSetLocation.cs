/*
 * At start, runs a coroutine that waits for the user to enable location, starts the location
 * service, waits out its initialization, and then passes the last fix's longitude and latitude to
 * the sun once.
 */
using UnityEngine;

public class SunSetLocation : MonoBehaviour
{
    [SerializeField]
    private Sun sun;

    public void Start()
    {
        this.StartCoroutine(this.SetLocation());
    }

    public System.Collections.IEnumerator SetLocation()
    {
        // This loop polls every half second with no limit, so nothing further happens until the
        // user enables location.
        while (!Input.location.isEnabledByUser)
        {
            yield return new WaitForSeconds(0.5f);
        }

        // Asks for 500 m accuracy and an update distance of 500 m.
        Input.location.Start(500, 500);

        while (Input.location.status == LocationServiceStatus.Initializing)
        {
            yield return new WaitForSeconds(0.5f);
        }

        // On Failed the coroutine ends without calling Stop. Any other status skips the sun update
        // but still stops the service below.
        if (Input.location.status == LocationServiceStatus.Failed)
        {
            Debug.LogWarning("Unable to determine device location");
            yield break;
        }
        else if (Input.location.status == LocationServiceStatus.Running)
        {
            LocationInfo location = Input.location.lastData;
            Debug.LogFormat("long={0} lat={1}", location.longitude, location.latitude);
            this.sun.SetLocation(location.longitude, location.latitude);
        }

        Input.location.Stop();
    }
}
