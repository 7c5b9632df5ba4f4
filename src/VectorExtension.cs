/*
 * ToUnity negates x and z and divides by 1000, so (1000, 2000, 3000) becomes (-1, 2, -3). The
 * Camera variants negate only x, and the LH ones skip scaling.
 */
using UnityEngine;

public static class VectorExtension
{
    public static Vector3 ToUnity(this Vector3 v)
    {
        var scaledV = v / 1000;
        return new Vector3(-scaledV.x, scaledV.y, -scaledV.z);
    }

    public static Vector3 CameraToUnity(this Vector3 v)
    {
        var scaledV = v / 1000;
        return new Vector3(-scaledV.x, scaledV.y, scaledV.z);
    }

    public static Vector3 ToLH(this Vector3 v)
    {
        return new Vector3(-v.x, v.y, -v.z);
    }

    public static Vector3 CameraToLH(this Vector3 v)
    {
        return new Vector3(-v.x, v.y, v.z);
    }
}
