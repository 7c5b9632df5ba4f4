/*
 * Requests the fine location permission at start and logs which of the three outcomes occurred:
 * granted, denied, or denied with do not ask again. Each callback only logs the permission name
 * together with a label.
 */
using UnityEngine;
using UnityEngine.Android;

public class RequestPermission : MonoBehaviour
{
    internal void PermissionCallbacks_PermissionDeniedAndDontAskAgain(string permissionName)
    {
        Debug.Log(permissionName + " PermissionDeniedAndDontAskAgain");
    }

    internal void PermissionCallbacks_PermissionGranted(string permissionName)
    {
        Debug.Log(permissionName + " PermissionCallbacks_PermissionGranted");
    }

    internal void PermissionCallbacks_PermissionDenied(string permissionName)
    {
        Debug.Log(permissionName + " PermissionCallbacks_PermissionDenied");
    }

    void Start()
    {
        var callbacks = new PermissionCallbacks();
        callbacks.PermissionDenied += PermissionCallbacks_PermissionDenied;
        callbacks.PermissionGranted += PermissionCallbacks_PermissionGranted;
        callbacks.PermissionDeniedAndDontAskAgain += PermissionCallbacks_PermissionDeniedAndDontAskAgain;
        // The answer arrives later through the registered callbacks, after Start has already
        // returned.
        Permission.RequestUserPermission(Permission.FineLocation, callbacks);
    }
}
