/*
 * Drives VersionController through the stub player loop: each test builds a launcher with
 * Program.CreateLauncher, runs Application.Play with a time limit, then checks the screen fields,
 * PlayerPrefs and files. Downloads come from file: URIs inside the test's own folder, so no
 * network is touched.
 */
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using Xunit;

// One class, so that xunit runs the tests one after the other: they share the current folder and the quit state.
public class LauncherTests
{
    /// <summary>
    /// On Unix this path has no root, so it resolves inside the test's temp folder, under a folder
    /// named "C:".
    /// </summary>
    const string Game = "C:/Dradelin Games/Dradelin Games/Dradelin Games.exe";

    public LauncherTests()
    {
        // PlayerPrefs keeps its file in the current folder, so switching to a fresh temp folder
        // here gives every test empty prefs and its own version.xml.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        File.WriteAllText("version.xml", "<version>1.0.0</version>");
    }

    static VersionController Launcher(string filePath)
    {
        return Program.CreateLauncher(Path.GetFullPath("version.xml"), filePath);
    }

    // The stand-in game leaves a file named "started" in the folder it is started from.
    static void WriteGame(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "#!/bin/sh\ntouch started\n");
        // The script must be executable before it can be run as the game. This call throws on
        // Windows, so these tests need a Unix host.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    [Fact]
    public void NewVersionIsDownloadedExtractedAndStarted()
    {
        WriteGame("build/Dradelin Games/Dradelin Games.exe");
        // CreateFromDirectory leaves out the base folder, so the zip's entries begin at "Dradelin
        // Games/", without "build".
        ZipFile.CreateFromDirectory("build", "game.zip");
        VersionController launcher = Launcher(new Uri(Path.GetFullPath("game.zip")).AbsoluteUri);

        // True means the launcher called Quit() before the 20 seconds ran out.
        Assert.True(Application.Play(launcher, 20f, null));
        Assert.Equal("1.0.0", launcher.vesionText.text);
        Assert.Equal("1.0.0", PlayerPrefs.GetString("version"));
        Assert.True(File.Exists(Game));
        Assert.True(File.Exists("started"));
        Assert.False(File.Exists("C:/Dradelin Games/Dradelin Games.zip"));
        Assert.Equal(1f, launcher.loader.fillAmount);
    }

    [Fact]
    public void FailedDownloadShowsPopUpAndKeepsOldVersion()
    {
        VersionController launcher = Launcher(new Uri(Path.GetFullPath("nowhere.zip")).AbsoluteUri);

        // False means the 2 seconds ran out without Quit(), so the launcher is still waiting
        // behind its pop-up.
        Assert.False(Application.Play(launcher, 2f, null));
        Assert.True(launcher.internetPopUp.activeSelf);
        Assert.Equal("0.0.0", PlayerPrefs.GetString("version"));
    }

    [Fact]
    public void SameVersionStartsInstalledGameWithoutDownload()
    {
        WriteGame(Game);
        // The stored version matches version.xml, and nowhere.zip does not exist, so the game can
        // only start if no download is attempted.
        PlayerPrefs.SetString("version", "1.0.0");

        Assert.True(Application.Play(Launcher(new Uri(Path.GetFullPath("nowhere.zip")).AbsoluteUri), 20f, null));
        Assert.True(File.Exists("started"));
    }

    [Fact]
    public void MissingVersionXmlShowsPopUpAndWaits()
    {
        File.Delete("version.xml");
        VersionController launcher = Launcher("");

        Assert.False(Application.Play(launcher, 2f, null));
        Assert.True(launcher.internetPopUp.activeSelf);
        Assert.False(File.Exists("started"));
    }

    [Fact]
    public void EmptyFilePathShowsPopUp()
    {
        VersionController launcher = Launcher("");

        Assert.False(Application.Play(launcher, 2f, null));
        Assert.True(launcher.internetPopUp.activeSelf);
    }

    [Fact]
    public void QuitGameQuits()
    {
        VersionController launcher = Launcher("");

        // QuitGame runs as the per-frame callback, so Play stops after the first frame and returns
        // true.
        Assert.True(Application.Play(launcher, 2f, launcher.QuitGame));
    }
}
