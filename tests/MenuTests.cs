/*
 * Drives the menu, quality, label and link components through simulated engine frames and checks
 * what they show afterwards. Each test builds its own GameObjects and wires their public fields by
 * hand. It then advances time with EngineHost.Frame, either once so start-up code runs or
 * repeatedly through Run so animations can settle.
 */
using System;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the host is reset before every test and
    /// objects from one test do not leak into the next.
    /// </summary>
    public MenuTests() => Host.Reset();

    /// <summary>
    /// Steps fixed-length frames until Time.time passes the start time plus seconds. With the
    /// default 1/60 s, one second is about 60 frames, and the last frame may go slightly past the
    /// target.
    /// </summary>
    static void Run(float seconds, float deltaTime = 1 / 60f)
    {
        for (float end = Time.time + seconds; Time.time < end;) EngineHost.Frame(deltaTime);
    }

    [Fact]
    public void MenuSlidesAndSwapsItsButtons()
    {
        var menu = new GameObject("Menu").AddComponent<OpenMenu>();
        menu.transform.localPosition = new Vector3(-20, 0, 0);
        menu.menu = menu.transform;
        menu.openButton = new GameObject("OpenButton");
        menu.openButton.AddComponent<Image>();
        menu.closeButton = new GameObject("CloseButton");
        menu.closeButton.AddComponent<Image>();
        menu.ComboTab = new GameObject("ComboTab");
        // One frame lets the menu's start-up code run, after which both the close button and the
        // combo tab must be hidden.
        EngineHost.Frame();
        Assert.False(menu.closeButton.activeSelf || menu.ComboTab.activeSelf);

        menu.Open();
        Assert.True(menu.ComboTab.activeSelf);
        Run(1);
        // After a second of sliding, the menu must have moved from -20 to 230, a shift of 250,
        // checked to three decimals.
        Assert.Equal(230, menu.transform.localPosition.x, 3);
        Assert.Equal((false, true, 1f), (menu.openButton.activeSelf, menu.closeButton.activeSelf, menu.closeButton.GetComponent<Image>().color.a));

        menu.Close();
        Assert.False(menu.ComboTab.activeSelf);
        Run(1);
        Assert.Equal(-20, menu.transform.localPosition.x, 3);
        Assert.Equal((true, false, 1f), (menu.openButton.activeSelf, menu.closeButton.activeSelf, menu.openButton.GetComponent<Image>().color.a));
    }

    [Fact]
    public void QualityFollowsTheFrameRateAndTheBoxSpins()
    {
        new GameObject("QualityScaler").AddComponent<QualityScaler>();
        var tester = new GameObject("FPSTester").AddComponent<FPSTester>();
        tester.box = new GameObject("TestBox");
        // Ten frames per second for a second keeps the lowest quality level, 30 still stays at 0,
        // and only 60 raises it to 1.
        Run(1, 1 / 10f);
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Run(1, 1 / 30f);
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Run(1, 1 / 60f);
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        // The box's yaw is expected to be 40 degrees per second of total elapsed time, wrapped
        // into 0..360 and compared to the nearest whole degree.
        Assert.Equal(Mathf.Repeat(40 * Time.time, 360), tester.box.transform.eulerAngles.y, 0);
    }

    [Fact]
    public void LabelsAndLinks()
    {
        var copyright = new GameObject("Copyright").AddComponent<CopyrightSetter>();
        copyright.copyrightText = copyright.gameObject.AddComponent<TextMeshProUGUI>();
        var version = new GameObject("Version").AddComponent<AppVersionDisplay>();
        version.versionText = version.gameObject.AddComponent<TextMeshProUGUI>();
        // This display has no text component assigned, so a warning is expected in place of text,
        // and console output is captured to check for it.
        new GameObject("NoVersion").AddComponent<AppVersionDisplay>();
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try { EngineHost.Frame(); }
        finally { Console.SetOut(console); }
        Assert.Equal($"Copyright © 1998 - {DateTime.Now.Year} Contoso Ltd", copyright.copyrightText.text);
        Assert.Equal("(1.0)", version.versionText.text);
        Assert.Contains("Warning: No UI Text element assigned for displaying version!", log.ToString());

        var mail = new GameObject("SupportMail").AddComponent<MailOpener>();
        var text = mail.gameObject.AddComponent<TextMeshProUGUI>();
        text.text = "<link=\"email_support\">Mail</link>";
        // The text field is non-public, so reflection points it at the component that holds the
        // link markup.
        typeof(MailOpener).GetField("text", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mail, text);
        // A null event is enough here, and clicking the email_support link is expected to open a
        // mail URL.
        mail.OnPointerClick(null);
        Assert.Equal("mailto:support@vendor.example", Application.openedURL);
        var opener = new GameObject("Website").AddComponent<URLOpener>();
        opener.url = "https://www.vendor.example";
        opener.Open();
        Assert.Equal("https://www.vendor.example", Application.openedURL);
    }
}
