using UnityEngine;

public class FPSTester : MonoBehaviour
{

    public GameObject box;

    // Update is called once per frame
    void Update()
    {
        // Spins the box at 40 degrees per second regardless of frame rate.
        box.transform.Rotate(Vector3.up * 40f* Time.deltaTime);

    }
}
