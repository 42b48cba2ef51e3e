// The host's part, which Unity's scene and Inspector would do: builds the launcher's objects, takes xmlPath and
// filePath from the command line, and plays it. As the renderer's stand-in it prints a line whenever the screen
// changes; a line typed on standard input is a click on the Quit button.
using System;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static VersionController CreateLauncher(string xmlPath, string filePath)
    {
        VersionController launcher = new VersionController();
        launcher.xmlPath = xmlPath;
        launcher.filePath = filePath;
        launcher.loader = new Image();
        launcher.vesionText = new TextMeshProUGUI();
        launcher.internetPopUp = new GameObject();
        LoadingText.SetValue(launcher, new TextMeshProUGUI());
        return launcher;
    }

    /// <summary>
    /// loadingText is not public, so it is reached by reflection; renaming that field makes this
    /// null and CreateLauncher throw.
    /// </summary>
    static readonly FieldInfo LoadingText = typeof(VersionController).GetField("loadingText", BindingFlags.Instance | BindingFlags.NonPublic);

    public static void Main(string[] args)
    {
        VersionController launcher = CreateLauncher(args[0], args[1]);
        TextMeshProUGUI loadingText = (TextMeshProUGUI)LoadingText.GetValue(launcher);
        bool clicked = false;
        // Background, so a read still waiting doesn't keep the process alive after Play returns;
        // end of input gives null and counts as no click.
        new Thread(() => clicked = Console.ReadLine() != null) { IsBackground = true }.Start();
        string shown = null;
        Application.Play(launcher, float.PositiveInfinity, () =>
        {
            if (clicked)
            {
                launcher.QuitGame();
            }
            // A fillAmount of 0.5 prints as 50%.
            string screen = string.Format("[screen] version: {0} | {1} | loader: {2:0%} | internet pop-up: {3}", launcher.vesionText.text, loadingText.text, launcher.loader.fillAmount, launcher.internetPopUp.activeSelf ? "shown" : "hidden");
            // Frames come every 10 ms, so only changes are printed.
            if (screen != shown)
            {
                Console.WriteLine(screen);
                shown = screen;
            }
        });
    }
}
