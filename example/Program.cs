// The example host: it does the part of the Unity player that loads the scripts. It builds the
// "Viewer" and "AR" scenes in code, as their scene files would hold them, loads "Viewer" and runs
// the frames. Each line on standard input is one user action (see README.md); "print" prints the scene.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;

public static class Program
{
    /// <summary>
    /// Seconds of game time per frame, passed to EngineHost.Frame on each frame. The fps command
    /// replaces it without changing the real-time pacing in Frame, which stays at 60 frames a
    /// second.
    /// </summary>
    static float deltaTime = 1 / 60f;
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// The moment on the clock by which the next frame should end. It starts at zero, so the first
    /// frame never waits.
    /// </summary>
    static TimeSpan nextFrame;

    public static void Main(string[] args)
    {
        // Sets the invariant culture for this thread and as the default for new threads. Numbers
        // then print with a dot on any machine, which matters for the interpolated strings in
        // Print.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // AR support is on only with the --ar argument. BuildAR reads the same flag to decide
        // whether to add a floor plane.
        ARSession.deviceSupported = args.Contains("--ar");
        // The two empty names are added first, so "Outside" is the third entry added.
        LayerMask.layers.AddRange(new[] { "", "", "Outside" });
        // Each scene name is paired with the method that builds its objects, so a scene can be
        // loaded by name.
        EngineHost.RegisterScene("Viewer", BuildViewer);
        EngineHost.RegisterScene("AR", BuildAR);
        EngineHost.Reset();
        SceneManager.LoadScene("Viewer");

        // Console lines are read on a background thread and queued, so frames keep running while
        // nothing is typed. When input ends, "quit" is queued so the loop stops.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        while (!lines.TryTake(out var line) || Run(line)) Frame();
        // Ends the process at once instead of returning, without waiting for any other thread.
        System.Environment.Exit(0);
    }

    /// <summary>One frame, kept to the frame rate in real time.</summary>
    static void Frame()
    {
        EngineHost.Frame(deltaTime);
        // Paces frames in fixed 1/60 s steps of real time. An early frame sleeps until its target.
        // A late frame resets the target to now instead of sleeping, so slow frames cause no burst
        // of catch-up frames. Example: target 100 ms, elapsed 95 ms, sleep 5 ms; elapsed 120 ms,
        // the next target becomes 120 + 16.7 ms.
        nextFrame += TimeSpan.FromSeconds(1 / 60.0);
        var wait = nextFrame - clock.Elapsed;
        if (wait > TimeSpan.Zero) Thread.Sleep(wait);
        else nextFrame = clock.Elapsed;
    }

    /// <summary>
    /// Passing false to SetParent keeps the local position at zero under the parent. The active
    /// argument mirrors objects that a scene file saves as inactive.
    /// </summary>
    static GameObject Go(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>A serialized field as the scene file would set it, private ones included.</summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static void BuildViewer()
    {
        var camera = Go("Main Camera");
        // The MainCamera tag is what Unity's Camera.main looks up.
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 1, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraManager>();

        var startupLight = Go("StartupLight");
        startupLight.AddComponent<Light>().type = LightType.Directional;
        startupLight.transform.rotation = Quaternion.Euler(50, -30, 0);
        var lightPrefab = EngineHost.MakePrefab(new GameObject("SpawnableLight"));
        lightPrefab.AddComponent<Light>();
        var lighting = Go("Lighting").AddComponent<LightingHandler>();
        Set(lighting, "lightPrefab", lightPrefab);
        // The public list starts empty, as a scene file would store it.
        lighting.createdLights = new List<GameObject>();

        Go("EventSystem").AddComponent<EventSystem>();
        var model = Go("Model");
        model.tag = "Model";
        var probe = Go("ReflectionProbe").AddComponent<ReflectionProbe>();

        var canvas = Go("Canvas");
        // The dialogs and the AR button start inactive. They are handed to Viewer, DialogAnim and
        // DesignCode below.
        var loading = Go("LoadingDialog", canvas, false);
        var errorBox = Go("ErrorBox", canvas, false);
        Go("ErrorText", errorBox).AddComponent<TextMeshProUGUI>();
        var blocker = Go("ButtonBlocker", canvas, false);
        var codeBox = Go("CodeBox", canvas, false);
        var dialog = Go("Dialog", codeBox);
        var anim = codeBox.AddComponent<DialogAnim>();
        anim.dialogBox = dialog.transform;
        anim.buttonBlocker = blocker;
        var code = codeBox.AddComponent<DesignCode>();
        code.userInput = Go("CodeInput", dialog).AddComponent<TMP_InputField>();
        code.EnterButton = Go("EnterButton", dialog).AddComponent<Button>();
        code.CancelButton = Go("CancelButton", dialog).AddComponent<Button>();
        Go("DemoButton", dialog).AddComponent<Button>();
        code.closeWindow = anim;
        var arButton = Go("ARButton", canvas, false);
        arButton.AddComponent<Button>();

        var menu = Go("Menu", canvas);
        // The menu starts at local x = -20, and OpenMenu gets the menu's own transform as the one
        // it moves.
        menu.transform.localPosition = new Vector3(-20, 0, 0);
        var openMenu = menu.AddComponent<OpenMenu>();
        openMenu.menu = menu.transform;
        openMenu.openButton = Go("OpenButton", canvas);
        openMenu.openButton.AddComponent<Image>();
        openMenu.closeButton = Go("CloseButton", canvas);
        openMenu.closeButton.AddComponent<Image>();
        openMenu.ComboTab = Go("ComboTab", menu);
        var toggles = openMenu.ComboTab.AddComponent<TODToggles>();
        toggles.MornToggle = Go("Morning", openMenu.ComboTab).AddComponent<Toggle>();
        toggles.DayToggle = Go("Day", openMenu.ComboTab).AddComponent<Toggle>();
        toggles.EveningToggle = Go("Evening", openMenu.ComboTab).AddComponent<Toggle>();
        toggles.Azimuth = Go("Azimuth", openMenu.ComboTab).AddComponent<Slider>();
        var copyright = Go("Copyright", menu);
        // Each text component sits on the same object as the script that is given it.
        copyright.AddComponent<CopyrightSetter>().copyrightText = copyright.AddComponent<TextMeshProUGUI>();
        var version = Go("Version", menu);
        version.AddComponent<AppVersionDisplay>().versionText = version.AddComponent<TextMeshProUGUI>();
        var mail = Go("SupportMail", menu);
        var mailText = mail.AddComponent<TextMeshProUGUI>();
        // The link id email_support sits in the text itself. MailOpener receives this text
        // component through its private field "text".
        mailText.text = "Questions? <link=\"email_support\">Mail support</link>";
        Set(mail.AddComponent<MailOpener>(), "text", mailText);
        Go("Website", menu).AddComponent<URLOpener>().url = "https://www.vendor.example";

        // Viewer takes the objects created above. code.viewer then links DesignCode back to it.
        var viewer = Go("Viewer").AddComponent<Viewer>();
        viewer.rootObject = model;
        viewer.loadingDialog = loading;
        viewer.errorBox = errorBox;
        viewer.codeBox = codeBox;
        viewer.ARButton = arButton;
        viewer.reflectionProbe = probe;
        code.viewer = viewer;

        Go("QualityScaler").AddComponent<QualityScaler>();
        var tester = Go("FPSTester").AddComponent<FPSTester>();
        // TestBox is created as a child of the tester's own object.
        tester.box = Go("TestBox", tester.gameObject);
    }

    static void BuildAR()
    {
        Go("AR Session").AddComponent<ARSession>();
        var origin = Go("XR Origin");
        var raycastManager = origin.AddComponent<ARRaycastManager>();
        var planeManager = origin.AddComponent<ARPlaneManager>();
        planeManager.planePrefab = EngineHost.MakePrefab(new GameObject("AR Default Plane"));
        var arCamera = Go("AR Camera", origin);
        arCamera.tag = "MainCamera";
        arCamera.transform.localPosition = new Vector3(0, 1.5f, 0);
        arCamera.transform.localRotation = Quaternion.Euler(45, 0, 0);
        var cameraManager = arCamera.AddComponent<ARCameraManager>();

        var light = Go("Directional Light");
        light.AddComponent<Light>().type = LightType.Directional;
        // m_CameraManager is private, so it goes through Set. It links the light estimation to the
        // AR Camera's manager, the same one that the lightframe command feeds.
        Set(light.AddComponent<LightEstimation>(), "m_CameraManager", cameraManager);
        var sunLight = Go("Sun");
        sunLight.AddComponent<Light>().type = LightType.Directional;
        var sun = sunLight.AddComponent<Sun>();
        // The Sun component reaches SunSetDate through a public field, but reaches SunSetLocation
        // through a private field named "sun".
        sunLight.AddComponent<SunSetDate>().sun = sun;
        Set(sunLight.AddComponent<SunSetLocation>(), "sun", sun);

        var input = Go("InputManager").AddComponent<InputManager>();
        input.raycastManager = raycastManager;
        input.planeManager = planeManager;
        // The AR Camera gets its Camera here, after its ARCameraManager, and InputManager holds it
        // as arCam.
        input.arCam = arCamera.AddComponent<Camera>();
        Go("RequestPermission").AddComponent<RequestPermission>();

        // The AR device finds the floor.
        if (ARSession.deviceSupported) planeManager.AddPlane(Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Depth-first order: each object comes before its children, and children come in transform
    /// order.
    /// </summary>
    static IEnumerable<GameObject> Tree(GameObject go) => new[] { go }.Concat(go.transform.Cast<Transform>().SelectMany(t => Tree(t.gameObject)));

    /// <summary>
    /// Returns the first object with the name across all roots, in depth-first order, so a
    /// duplicate name resolves to the earlier one. A missing name throws ArgumentException, which
    /// Run reports as a failed command.
    /// </summary>
    static GameObject Find(string name) =>
        EngineHost.Roots().SelectMany(Tree).FirstOrDefault(g => g.name == name) ?? throw new ArgumentException("no object named " + name);

    /// <summary>
    /// Passing true includes inactive children, and the filter then keeps only the components on go
    /// itself.
    /// </summary>
    static IEnumerable<Component> Components(GameObject go) => go.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == go);

    /// <summary>
    /// Text that is not a number throws FormatException, which Run catches and reports.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>Runs one typed command; false to quit.</summary>
    static bool Run(string line)
    {
        // Repeated spaces give no empty words, so a blank line does nothing and returns true.
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        try
        {
            switch (w[0])
            {
                case "quit": return false;
                case "print": Print(); break;
                // The end time is fixed before the loop, then frames run until game time reaches
                // it. Example: at Time.time 2.0, "wait 1.5" runs frames until Time.time is at
                // least 3.5.
                case "wait": for (float end = Time.time + F(w[1]); Time.time < end;) Frame(); break;
                // Example: "fps 20" sets 0.05 seconds of game time per frame.
                case "fps": deltaTime = 1 / F(w[1]); break;
                case "mouse":
                    // Words after the two coordinates name held buttons: "left" maps to 0, "right"
                    // to 1, and any other word to 2. Example: "mouse 100 200 left right" gives
                    // position (100, 200) with buttons 0 and 1.
                    Input.SetMouse(new Vector2(F(w[1]), F(w[2])), w.Skip(3).Select(b => b == "left" ? 0 : b == "right" ? 1 : 2).ToArray());
                    break;
                case "scroll": Input.Scroll(F(w[1])); break;
                // Coordinates are taken in pairs, one touch per pair, so "touch 10 20 30 40" gives
                // two touches. With an odd count, reading p[1] of the last one-word chunk throws
                // IndexOutOfRangeException, reported as a failed command.
                case "touch": Input.SetTouches(w.Skip(1).Chunk(2).Select(p => new Vector2(F(p[0]), F(p[1]))).ToArray()); break;
                case "location": Input.location.SetDeviceLocation(F(w[1]), F(w[2])); break;
                case "lightframe":
                    // Works only while the AR scene is loaded, since Find throws when there is no
                    // "AR Camera". The words are brightness, then red, green and blue.
                    Find("AR Camera").GetComponent<ARCameraManager>().ReceiveFrame(new ARLightEstimationData
                    { averageBrightness = F(w[1]), mainLightColor = new Color(F(w[2]), F(w[3]), F(w[4])) });
                    break;
                // Everything after the object name becomes the text, rejoined with single spaces.
                case "type": Find(w[1]).GetComponent<TMP_InputField>().text = string.Join(' ', w.Skip(2)); break;
                case "click":
                    // Every IPointerClickHandler on the object and its active children gets one
                    // click at the current mouse position.
                    foreach (var h in Find(w[1]).GetComponentsInChildren<IPointerClickHandler>())
                        h.OnPointerClick(new PointerEventData(EventSystem.current) { position = Input.mousePosition });
                    break;
                case "call": Call(Find(w[1]), w[2], w.Skip(3).ToArray()); break;
                case "set": SetValue(Find(w[1]), w[2], w[3]); break;
                default: Console.WriteLine("unknown command " + w[0]); break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException || e is NullReferenceException)
        {
            // Only the four filtered exception types are reported here, and the loop goes on. Any
            // other exception leaves Run.
            Console.WriteLine("command failed: " + e.Message);
        }
        return true;
    }

    /// <summary>A button's click: the public method of a component of the object.</summary>
    static void Call(GameObject go, string method, string[] args)
    {
        foreach (var c in Components(go))
        {
            // Components are searched in order, and the first public method with this name and
            // argument count wins. Each argument string is converted to its parameter's type with
            // the invariant culture, so a float parameter receives 0.5f from "0.5".
            var m = c.GetType().GetMethods().FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
            if (m == null) continue;
            m.Invoke(c, m.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
            return;
        }
        throw new ArgumentException($"{go.name} has no method {method}");
    }

    /// <summary>An Inspector value: a public field or property of a component, then OnValidate.</summary>
    static void SetValue(GameObject go, string name, string value)
    {
        foreach (var c in Components(go))
        {
            // Without binding flags, only public members are found. A field of the given name wins
            // over a property of the same name on the same component.
            var f = c.GetType().GetField(name);
            var p = c.GetType().GetProperty(name);
            var type = f?.FieldType ?? p?.PropertyType;
            if (type == null) continue;
            var v = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (f != null) f.SetValue(c, v); else p.SetValue(c, v);
            // OnValidate is sent after the change, as the Editor does when a value is edited.
            // Components that are not MonoBehaviours get no call.
            if (c is MonoBehaviour mb) EngineHost.Send(mb, "OnValidate");
            return;
        }
        throw new ArgumentException($"{go.name} has no value {name}");
    }

    static void Print()
    {
        Console.WriteLine($"scene {EngineHost.ActiveSceneName}, time {Time.time:F2}, quality {QualitySettings.GetQualityLevel()}, ambient {RenderSettings.ambientLight}");
        // Each root tree is printed in full, then a closing "end" line marks where the listing
        // stops.
        foreach (var root in EngineHost.Roots()) Print(root, "");
        Console.WriteLine("end");
    }

    static void Print(GameObject go, string indent)
    {
        // An inactive object prints a single line; its components and children are skipped.
        if (!go.activeSelf)
        {
            Console.WriteLine($"{indent}{go.name} (inactive)");
            return;
        }
        var t = go.transform;
        // The tag, rotation and scale appear only when they differ from Untagged, identity and
        // one.
        Console.WriteLine($"{indent}{go.name}{(go.tag == "Untagged" ? "" : $" [{go.tag}]")} pos {t.position}" +
            (t.rotation == Quaternion.identity ? "" : $" rot {t.eulerAngles}") + (t.localScale == Vector3.one ? "" : $" scale {t.localScale}"));
        indent += "  ";
        foreach (var c in Components(go))
            switch (c)
            {
                case Light l:
                    Console.WriteLine($"{indent}light {l.type} {l.color} intensity {l.intensity:F2} range {l.range:F2} spot {l.innerSpotAngle:F1}/{l.spotAngle:F1}");
                    break;
                case MeshFilter f when f.mesh != null:
                    var materials = go.GetComponent<Renderer>()?.sharedMaterials ?? new Material[0];
                    Console.WriteLine($"{indent}mesh {f.mesh.vertices.Length} vertices");
                    for (int i = 0; i < f.mesh.subMeshCount; i++)
                    {
                        var m = i < materials.Length ? materials[i] : null;
                        // Triangles are the submesh index count divided by 3, so 36 indices give
                        // 12. A submesh beyond the renderer's materials prints "no material".
                        Console.WriteLine($"{indent}  submesh {i}: {f.mesh.GetTriangles(i).Length / 3} triangles, " +
                            (m == null ? "no material" : $"material {m.name} {m.color} queue {m.renderQueue}"));
                    }
                    break;
                case TMP_Text text: Console.WriteLine($"{indent}text \"{text.text}\""); break;
                case TMP_InputField input: Console.WriteLine($"{indent}input \"{input.text}\""); break;
                case Image image: Console.WriteLine($"{indent}image alpha {image.color.a:F2}"); break;
                case Slider slider: Console.WriteLine($"{indent}slider {slider.value:F2}"); break;
            }
        // Children print after the components, already indented two more spaces.
        foreach (Transform child in t) Print(child.gameObject, indent);
    }
}
