// Stand-in for Unity's UI, event system, TextMesh Pro and Android permissions (UnityEngine.UI,
// UnityEngine.EventSystems, TMPro, UnityEngine.Android). Nothing is drawn; what the user would see
// or answer (UI raycast hits, the link under the pointer, a permission answer) is a plain value
// that the host or a test sets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour { }

    public class Toggle : MonoBehaviour { }

    public class Slider : MonoBehaviour
    {
        public float value { get; set; }
    }

    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult { }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>The screen areas that UI covers; none by default.</summary>
        public readonly List<Rect> uiAreas = new List<Rect>();

        void OnEnable() => current = this;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(uiAreas.Where(a => a.Contains(eventData.position)).Select(a => new RaycastResult()));
        }
    }
}

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        internal string id;
        public string GetLinkID() => id;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
    }

    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";

        /// <summary>The links of the rich text, as <link="id">…</link>.</summary>
        public TMP_TextInfo textInfo => new TMP_TextInfo
        {
            linkInfo = Regex.Matches(text ?? "", "<link=\"?([^\">]*)\"?>").Select(m => new TMP_LinkInfo { id = m.Groups[1].Value }).ToArray()
        };
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public static class TMP_TextUtilities
    {
        /// <summary>The index of the link under the pointer; -1 (none) unless the host sets it.</summary>
        public static int linkUnderPointer = -1;

        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) =>
            linkUnderPointer < text.textInfo.linkInfo.Length ? linkUnderPointer : -1;
    }
}

namespace UnityEngine.Android
{
    public class PermissionCallbacks
    {
        public event Action<string> PermissionGranted;
        public event Action<string> PermissionDenied;
        public event Action<string> PermissionDeniedAndDontAskAgain;

        internal void Answer(string permission, string answer)
        {
            var callback = answer == "Granted" ? PermissionGranted : answer == "Denied" ? PermissionDenied : PermissionDeniedAndDontAskAgain;
            callback?.Invoke(permission);
        }
    }

    public static class Permission
    {
        public const string FineLocation = "android.permission.ACCESS_FINE_LOCATION";

        /// <summary>What the user answers: "Granted", "Denied" or "DeniedAndDontAskAgain".</summary>
        public static string answer = "Granted";

        public static void RequestUserPermission(string permission, PermissionCallbacks callbacks) =>
            EngineHost.Post(() => callbacks.Answer(permission, answer));
    }
}
