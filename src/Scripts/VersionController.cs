/*
 * On start, this compares the version stored in PlayerPrefs with a version read from the XML at
 * xmlPath, then either launches the installed executable or downloads a zip from filePath,
 * extracts it and launches it. Control passes through chained coroutines:
 * createFileAndVersionCheck, then DownloadAndDecompress, which runs DownloadFile and Decompress,
 * then RunEXE. The completion handler sets isDownloaded, which DownloadAndDecompress waits on.
 * newVersion carries the XML version to Decompress, which saves it only after extracting.
 * internetPopUp is shown on failures and when three minutes pass without a download progress
 * event.
 */
using System.Collections;
using System.IO;
using System.Xml;
using System.Net;
using System.Diagnostics;
using System;
using System.Text;
using System.IO.Compression;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using System.Xml.XPath;

public class VersionController : MonoBehaviour
{
    public string xmlPath = string.Empty;
    public string filePath = string.Empty;
    public bool isDownloaded = false;

    public Image loader;

    [SerializeField] TextMeshProUGUI loadingText;

    public GameObject internetPopUp;
    [SerializeField] private float timer = 0f;
    /// <summary>
    /// Download progress as a fraction from 0 to 1, copied from each progress event.
    /// </summary>
    [SerializeField] private float percentValue;
    private float initialpercentValue = 0f;
    /// <summary>
    /// Holds the running TimerUpdate countdown so each progress event can stop the previous one
    /// before starting a fresh one.
    /// </summary>
    private IEnumerator timerRoutine;
    /// <summary>
    /// Set only when an update is needed, and written to PlayerPrefs by Decompress after
    /// extraction, so an unfinished download leaves the old stored version in place.
    /// </summary>
    private string newVersion;
    public TextMeshProUGUI vesionText;

    private void Start()
    {
        StartCoroutine(createFileAndVersionCheck());
    }

    /// <summary>
    /// Waits 180 real-time seconds, unaffected by Time.timeScale, before showing the popup; a later
    /// progress event stops it first, so it fires only after three minutes with no progress.
    /// </summary>
    IEnumerator TimerUpdate()
    {
        UnityEngine.Debug.Log("on timer update");
        yield return new WaitForSecondsRealtime(3 * 60);
        UnityEngine.Debug.Log("inside timer update");
        internetPopUp.SetActive(true);
        StopCoroutine(TimerUpdate());
    }

    /// <summary>
    /// Reads xmlPath with DTD processing ignored and moves to the first version element. One Read
    /// then steps onto its text, so &lt;version&gt;1.2.0&lt;/version&gt; gives "1.2.0"; with no
    /// version element the result is an empty string.
    /// </summary>
    private string GetVersionNumber()
    {
        XmlTextReader versionReader = new XmlTextReader(xmlPath);
        versionReader.DtdProcessing = DtdProcessing.Ignore;
        string version = string.Empty;

        if (versionReader.ReadToDescendant("version"))
        {
            versionReader.Read();
            version = versionReader.Value;
            UnityEngine.Debug.Log("tyhe test " + version);
        }
        return version;
    }
    /// <summary>
    /// Waits every frame until the completion handler sets isDownloaded; a failed download leaves
    /// it false, so Decompress does not run.
    /// </summary>
    IEnumerator DownloadAndDecompress()
    {
        StartCoroutine(DownloadFile());
        yield return new WaitUntil(() => isDownloaded == true);
        UnityEngine.Debug.Log("All function next step" + isDownloaded);
        StartCoroutine(Decompress());
    }

    IEnumerator createFileAndVersionCheck()
    {
        string path = @"C:/Dradelin Games";

        // Determine whether the directory exists.
        if (!Directory.Exists(path))
        {
            // Create the directory it does not exist.
            Directory.CreateDirectory(path);
            // Creating the folder for the first time also wipes all PlayerPrefs, so the stored
            // version starts over.
            PlayerPrefs.DeleteAll();
        }
        
        string currentVersion = PlayerPrefs.GetString("version");
        
        UnityEngine.Debug.Log(PlayerPrefs.GetString("version"));
        if (string.IsNullOrEmpty(currentVersion))
        {
            // An empty stored version becomes "0.0.0", so a first run downloads unless the XML
            // also says "0.0.0".
            PlayerPrefs.SetString("version", "0.0.0");
        }

        yield return new WaitForSecondsRealtime(0.5f);

        try
        {
            string xmlVersion = GetVersionNumber();
            vesionText.text = xmlVersion;
            currentVersion = PlayerPrefs.GetString("version");

            UnityEngine.Debug.Log("Current version is " + currentVersion + " xmlVersion is " + xmlVersion);

            // This is a plain string comparison, not version ordering: stored "1.2.0" against XML
            // "1.1.0" still triggers a download.
            if (!currentVersion.Equals(xmlVersion))
            {
                UnityEngine.Debug.Log("inside reset all funtion call");
                try 
                { 
                    // Removing the old install matters because Decompress skips extraction when
                    // this folder exists. A missing folder raises DirectoryNotFoundException, an
                    // IOException, so it is only logged.
                    DirectoryInfo gameDirectory = new DirectoryInfo(@"C:/Dradelin Games/Dradelin Games"); 
                    gameDirectory.Delete(true); 
                }
                catch (IOException ex)
                {
                    UnityEngine.Debug.Log(ex.Message);
                }

                newVersion = xmlVersion;
                StartCoroutine(DownloadAndDecompress());
            }
            else
            {
                UnityEngine.Debug.Log("run old exe");
                StartCoroutine(RunEXE());
            }
        }
        catch (Exception e)
        {
            internetPopUp.SetActive(true);
            UnityEngine.Debug.Log("Catched Exception loading version xml file: " + e);
        }
    }

    public void QuitGame()
    {
       UnityEngine.Debug.Log("The Quit Game");
        Application.Quit();
    }

    /// <summary>
    /// Starts an asynchronous download to the zip path and ends after one second; the outcome
    /// arrives later through the two event handlers.
    /// </summary>
    IEnumerator DownloadFile()
    {
        
        try
        {
            
            using (var client = new WebClient())
            {
                Uri uri = new Uri(filePath);
                client.DownloadFileAsync(uri, @"C:/Dradelin Games/Dradelin Games.zip");
                client.DownloadProgressChanged += (sender, e) =>
                {

                    // Converts the percentage to a fill fraction, e.g. 45 becomes 0.45.
                    float number = e.ProgressPercentage * 0.01f;
                    percentValue = number;
                    UnityEngine.Debug.Log(number.ToString() + " the Precentage" + e.ProgressPercentage);
                    loader.fillAmount = number;
                    loadingText.text = string.Format("Downloading...({0}%)", e.ProgressPercentage);
                    if (timerRoutine != null)
                    {
                        StopCoroutine(timerRoutine);
                    }
                    timerRoutine = TimerUpdate();
                    StartCoroutine(timerRoutine);
                    if (e.ProgressPercentage == 100)
                    {
                        loadingText.text = "Loading...";
                    }
                };
                client.DownloadFileCompleted += (sender, e) =>
                {
                    // Only an error-free completion lets DownloadAndDecompress continue; an error
                    // shows the popup instead.
                    isDownloaded = e.Error == null;
                    if (!isDownloaded)
                    {
                        internetPopUp.SetActive(true);
                    }
                };
                UnityEngine.Debug.Log("the next function call form the download fucntion" + isDownloaded);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Catched Exception loading version xml file: " + e);
            internetPopUp.SetActive(true);
        }
        yield return new WaitForSecondsRealtime(1f);
    }

    /// <summary>
    /// Extracts into the parent folder only when the install folder is absent, so the archive has
    /// to hold that folder for RunEXE's executable path to exist.
    /// </summary>
    public IEnumerator Decompress()
    {
        bool iscomplete = false;
        if (!Directory.Exists(@"C:/Dradelin Games/Dradelin Games"))
        {
            ZipFile.ExtractToDirectory(@"C:/Dradelin Games/Dradelin Games.zip", @"C:/Dradelin Games/");
            PlayerPrefs.SetString("version", newVersion);
            UnityEngine.Debug.Log("called th decompress fuctyoion");
            iscomplete = true;
        }
        else
        {
            iscomplete = true;
            UnityEngine.Debug.Log("the file already exist");
        }
        loader.fillAmount = 1;
        // iscomplete is already true here in both branches, so this wait ends at once.
        yield return new WaitUntil(() => iscomplete == true );
        StartCoroutine(RunEXE());
    }

    /// <summary>
    /// Starts the executable directly with no shell and no window; a start failure is only written
    /// to Console, and the launcher quits either way.
    /// </summary>
    public IEnumerator RunEXE()
    {
        UnityEngine.Debug.Log("inside the RunEXE call unity debug");
        Process p = new Process();
        try
        {
            UnityEngine.Debug.Log("inside Try unity debug");
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.FileName = @"C:/Dradelin Games/Dradelin Games/Dradelin Games.exe";
            p.StartInfo.CreateNoWindow = true;
            p.Start();

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }

        // Runs whether or not the launch worked; on the no-update path there is usually no zip,
        // and File.Delete does nothing for a missing file.
        File.Delete(@"C:/Dradelin Games/Dradelin Games.zip");
        
        // Waits 3.5 real-time seconds before quitting the launcher.
        yield return new WaitForSecondsRealtime(3.5f);

        Application.Quit();
        StopAllCoroutines();
    }
}
