/*
 * Gathers device, session, build and game-state details and sends player feedback to a web
 * endpoint as multipart form posts, and also sets up the BugSplat crash reporter. Awake keeps a
 * single component in the static instance field, and the static posting methods run their
 * coroutines on it, so they need that instance to exist. A feedback upload builds a form with
 * CreatePost and may add a log, a save zip and a screenshot. It then ends in SubmitPostToServer;
 * when a screenshot is wanted, submission waits until the end-of-frame capture finishes.
 * AppendSystemInfoToDescription builds the descriptions by joining labelled values through
 * AddSystemInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using UnityEngine;
using UnityEngine.Networking;

using BugSplat;
using BugSplatUnity;

using Content.Code.Utility;
using PhantomBrigade.Data;
using PhantomBrigade.Mods;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Environment = System.Environment;

using Pathfinding.Ionic.Zip;

/// <summary>
/// Holds the raw build string read from the YAML build file. CreatePost and the version helpers
/// split it on '-' and read its fields by position.
/// </summary>
[Serializable]
public class BuildInfo
{
    public string data;
}

public class BugTools : MonoBehaviour
{
    [TextArea]
    public string descriptionSample = string.Empty;
    /// <summary>
    /// When true in the editor, Awake returns before SetupReporter, so editor play sessions get no
    /// crash reporter. Instance registration and feedback posting still work.
    /// </summary>
    public bool disableInEditor = true;

    // TESTING
    public string testComment;
    public string testCategory;
    public string testRating;
    /// <summary>
    /// TestBugReport copies this into the static hostName, so every later upload in the process
    /// goes to it, not just the test.
    /// </summary>
    public string testHost;
    public bool testAttachScreenshot;
    public bool attachLog;
    public bool attachSaveFiles;

    /// <summary>
    /// If this is left null, SetupReporter creates a reporter with screenshot and log generation
    /// on, using the static database and app name.
    /// </summary>
    public BugSplat.Reporter reporter;
    public string version;

    //static ref to the instance of the monobehaviour
    public static BugTools instance;

    private GameObject nullTest;

    private static string hostName = "https://bugreporter.example/pb";

    public static string bugSplatDatabase = "YOUR_BUGSPLAT_DATABASE";
    public static string bugSplatDescription = "User description";
    public static string bugSplatAppName = "Phantom Brigade Closed Alpha";
    /// <summary>
    /// Static, so SetupReporter runs at most once per process, even if SetupReporterManually is
    /// called after Awake already ran it.
    /// </summary>
    private static bool reporterActive = false;

    private const string token = "YOUR_FEEDBACK_TOKEN";

    /// <summary>
    /// Each pair is applied to the value in the table's enumeration order. The OS entries shorten
    /// bitness words, e.g. "64bit" becomes "x64".
    /// </summary>
    private static Dictionary<string, string> textReplacementsOS = new Dictionary<string, string>()
    {
        {"  ", " "},
        {"32bit", "x32"},
        {"64bit", "x64"},
    };

    /// <summary>
    /// Strips trademark marks and the clock prefix. For example, "Model(R) X(TM) CPU @ 3.00GHz"
    /// loses "(TM)", then "(R)", then " CPU @", giving "Model X 3.00GHz".
    /// </summary>
    private static Dictionary<string, string> textReplacementsCPU = new Dictionary<string, string>()
    {
        {"  ", " "},
        {"(TM)", ""},
        {"(R)", ""},
        {" CPU @", ""},
    };

    private static Dictionary<string, string> textReplacementsAPI = new Dictionary<string, string>()
    {
        {"  ", " "},
        {"Direct 3D", "D3D"},
        {"Direct3D", "D3D"},
        {"[", "("},
        {"level ", ""},
        {"]", ")"},
    };

    private static Dictionary<string, string> textReplacementsStates = new Dictionary<string, string>()
    {
        {"game", "Game"},
        {"mainmenu", "Main menu"},
        {"overworld", "Overworld"},
        {"basecrawler", "Base"},
        {"combat", "Combat"},
    };

    /// <summary>
    /// Shared static list that CreatePost clears and refills on each call, so it only holds the
    /// tags of the most recent post.
    /// </summary>
    private static List<string> tags = new List<string>();

    public void TestBugReport()
    {
        hostName = testHost;
        UploadBugReport(testComment, testCategory, testRating, testAttachScreenshot, attachLog, attachSaveFiles);
    }

    /// <summary>
    /// Only writes the generated single-line description, with secondary info, into
    /// descriptionSample for viewing; nothing is posted.
    /// </summary>
    public void TestBugSplatReport()
    {
        descriptionSample = string.Empty;
        descriptionSample = AppendSystemInfoToDescription(descriptionSample, false, true);
    }
    
    public void TestBugSplatNull()
    {
        //Exceptions triggered here should ideally result in a crash for meaningful testing
        List<int> nullIntList = null;
        nullIntList.Add(0);
    }

    public void TestBugSplatNative()
    {
        //Crash in native code
        BugSplatUnity.BugSplatUnity.NativeCrash();
    }

    public void SetupReporterManually()
    {
        SetupReporter();
    }

    // Use this for initialization
    void Awake()
    {
        // A later copy destroys only its own component, not its GameObject, and the first
        // registered instance stays in use.
        if (instance != null)
        {
            Destroy(this);//there can only be one
            return;
        }

        instance = this;

        // Returns after instance is set, so the static upload methods can still start coroutines
        // in the editor even without the crash reporter.
        if (Application.isEditor && disableInEditor) return;

        SetupReporter();
    }

    private void SetupReporter()
    {
        // The flag is set before any setup work, so if initialization throws partway, later calls
        // do not retry.
        if (reporterActive) return;
        reporterActive = true;
        if (reporter == null)
        {
            reporter = new Reporter();
            reporter.generateScreenshot = true;
            reporter.generateLogFile = true;
            reporter.database = BugTools.bugSplatDatabase;
            reporter.app = BugTools.bugSplatAppName;
        }

        //set version from build file
        version = GetGameVersionString();
        reporter.version = version;

        //initialize the reporter with the callback and object to attach it to
        reporter.SetCallback(OnBugSplatReportPosted);
        reporter.Initialize(this.gameObject);
        Debug.Log("Reporter initialized, game version: " + version);

        //Setup BugSplat's Unity integration (required for crash reporter)
        BugSplatUnity.BugSplatUnity.Init(Application.companyName, BugTools.bugSplatDatabase, Application.productName, version, BugTools.bugSplatDescription);
    }

    /// <summary>
    /// Appends one labelled value. The separator comes first: a newline or " / ", unless
    /// addSeparator is false. Then come "context: " when context is non-empty, the value after any
    /// replacements, and the suffix. For example, context "RAM", value "16384" and suffix "Mb" on
    /// one line append " / RAM: 16384Mb".
    /// </summary>
    private static void AddSystemInfo(StringBuilder sb, bool useNewlines, string context, string value, string suffix = null, Dictionary<string, string> textReplacements = null, bool addSeparator = true)
    {
        if (addSeparator)
        {
            if (useNewlines)
                sb.Append(Environment.NewLine);
            else
                sb.Append(" / ");
        }

        if (!string.IsNullOrEmpty(context))
        {
            sb.Append(context);
            sb.Append(": ");
        }

        if (textReplacements != null)
        {
            foreach (var kvp in textReplacements)
            {
                var source = kvp.Key;
                var target = kvp.Value;

                // Pairs with a null key or value are skipped. A replacement is made only when the
                // key is found in the current value, which earlier pairs may already have changed.
                if (source != null && target != null)
                    if (UtilityString.Contains(value, source, StringComparison.OrdinalIgnoreCase))
                        value = value.Replace(source, target);
            }
        }

        sb.Append(value);

        if (!string.IsNullOrEmpty(suffix))
            sb.Append(suffix);
    }

    /// <summary>
    /// Rewrites a crash report's description in place with single-line system info, including the
    /// secondary hardware and game-state details.
    /// </summary>
    public static void ProcessReportBeforeUpload(Report p_report)
    {
        p_report.description = AppendSystemInfoToDescription(p_report.description, false, true);
    }

    /// <summary>
    /// Builds the description text followed by labelled IDs, flags and, optionally, runtime,
    /// hardware, time and scenario details. An empty or null description becomes "No description
    /// provided.".
    /// </summary>
    public static string AppendSystemInfoToDescription(string description, bool useNewlines = false, bool appendSecondaryInfo = false)
    {
        var sb = new StringBuilder();

        if (!string.IsNullOrEmpty(description))
        {
            sb.Append(description);
            // A period is appended unless the description already ends with one, e.g. "Crash on
            // load" becomes "Crash on load.".
            if (!description.EndsWith(".") || !description.Contains("."))
            {
                sb.Append(".");
            }
        }
        else
        {
            sb.Append("No description provided.");
        }

        // Together with the newline separator that AddSystemInfo writes before the IDs, this
        // leaves an empty line between the description and the IDs.
        if (useNewlines)
            sb.Append(Environment.NewLine);

        //Device uid, session id, campaign id
        string deviceUID = SystemInfo.deviceUniqueIdentifier;//unique per device / account

        string prefSessionID = "sessionID";
        // Uses 0 when the preference is missing and clamps a negative stored value to 0.
        int sessionID = PlayerPrefs.HasKey(prefSessionID) ? Mathf.Max(0, PlayerPrefs.GetInt(prefSessionID)) : 0;//set on boot

        int campaignID = DataHelperLoading.campaignID;
        int loadID = DataHelperLoading.loadID;

        // Joined as device / session / campaign / load, e.g. "abc / 3 / 12 / 5".
        string uniqueIDs = string.Format("{0} / {1} / {2} / {3}", deviceUID, sessionID, campaignID, loadID);
        AddSystemInfo(sb, useNewlines, "IDs", uniqueIDs);

        //Info about the dev flag and whether mods are loaded
        bool areModsActive = ModManager.AreModsActive(out var modCount);
        // Developer mode counts only when the debug data is loaded.
        bool isDeveloper = DataShortcuts.debug != null && DataShortcuts.debug.developerMode;

        string flags = string.Empty;
        if (isDeveloper)
            flags = "Developer mode";

        // With both conditions the flag text is "Developer mode | Mods active". With neither,
        // flags stays empty and the Flags entry is left out.
        if (areModsActive)
        {
            if (isDeveloper)
                flags = "Developer mode | Mods active";
            else
                flags = "Mods active";
        }

        if (!string.IsNullOrEmpty(flags))
            AddSystemInfo(sb, useNewlines, "Flags", flags);

        // UploadBugReport asks for these details only for the message it logs; the comment it
        // posts stops after the flags.
        if (appendSecondaryInfo)
        {
            //Version number
            AddSystemInfo(sb, useNewlines, "Runtime", GetGameVersionString());

            //OS
            AddSystemInfo(sb, useNewlines, "OS", SystemInfo.operatingSystem, textReplacements: textReplacementsOS);

            //CPU
            AddSystemInfo(sb, useNewlines, "CPU", SystemInfo.processorType, textReplacements: textReplacementsCPU);

            //GPU
            AddSystemInfo(sb, useNewlines, "GPU", SystemInfo.graphicsDeviceName, $" {SystemInfo.graphicsMemorySize}Mb");

            //RAM
            AddSystemInfo(sb, useNewlines, "RAM", SystemInfo.systemMemorySize.ToString(), "Mb");

            //In-game time
            var persistent = Contexts.sharedInstance.persistent;
            var overworld = Contexts.sharedInstance.overworld;
            var combat = Contexts.sharedInstance.combat;

            // Each time has one decimal place. A context with no simulation time shows "-", e.g.
            // "152.3 / 40.0 / -" outside combat.
            string time1 = Time.unscaledTime.ToString("F1");
            string time2 = (overworld.hasSimulationTime ? overworld.simulationTime.f.ToString("F1") : "-");
            string time3 = (combat.hasSimulationTime ? combat.simulationTime.f.ToString("F1") : "-");

            AddSystemInfo(sb, useNewlines, "Time (game/overworld/combat)", $"{time1} / {time2} / {time3}");

            //Scenario
            if (persistent.hasCombatScenarioKey)
                AddSystemInfo(sb, false, "Scenario", persistent.combatScenarioKey.s);

            if (persistent.hasCombatScenarioKey)
                AddSystemInfo(sb, false, "Scenario seed", persistent.combatScenarioKey.seed.ToString());

            if (persistent.hasCombatAreaKey)
                AddSystemInfo(sb, false, "Area", persistent.combatAreaKey.s);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Only logs the outcome as a warning. Nothing is retried or shown to the player.
    /// </summary>
    private static void OnBugSplatReportPosted(bool successful, string payload)
    {
        Debug.LogWarning("Bug reporting requested " + payload + " : successful = " + successful);
    }

    void Update()
    {
    }

    /// <summary>
    /// Capture waits for the end of the frame, after rendering, so the screenshot holds the
    /// finished frame. The callback is invoked even when the capture returned null.
    /// </summary>
    private static IEnumerator CollectScreenshot(Action<Texture2D> callback)
    {
        Debug.Log("Collecting Screenshot -- Waiting for end of Frame");
        yield return new WaitForEndOfFrame();
        Texture2D screenshot = ScreenCapture.CaptureScreenshotAsTexture();
        if (screenshot != null)
        {
            Color[] pixels = screenshot.GetPixels();
            for (int i = 0, iCount = pixels.Length; i < iCount; i++)
            {
                Color pixel = pixels[i];
                pixels[i] = pixel.WithAlpha(1f); //prevents semi-transparency issues when image is loaded in software when alpha is used
            }
            screenshot.SetPixels(0, 0, screenshot.width, screenshot.height, pixels);
        }
        Debug.Log("Collecting Screenshot -- Capturing image at end of Frame");
        callback(screenshot);
    }
    /// <summary>
    /// Same capture as the overload above, but it passes the form and the follow-up callback
    /// through, so the caller can add the image and then submit.
    /// </summary>
    private static IEnumerator CollectScreenshot(ScreenShotPostCallback screenshotCallback, PostCallback postCallback, List<IMultipartFormSection> post)
    {
        Debug.Log("Collecting Screenshot -- Waiting for end of Frame");
        yield return new WaitForEndOfFrame();
        Texture2D screenshot = ScreenCapture.CaptureScreenshotAsTexture();
        if (screenshot != null)
        {
            Color[] pixels = screenshot.GetPixels();
            for (int i = 0, iCount = pixels.Length; i < iCount; i++)
            {
                Color pixel = pixels[i];
                pixels[i] = pixel.WithAlpha(1f); //prevents semi-transparency issues when image is loaded in software when alpha is used
            }
            screenshot.SetPixels(0, 0, screenshot.width, screenshot.height, pixels);
        }
        Debug.Log("Collecting Screenshot -- Capturing image at end of Frame");
        screenshotCallback(post, postCallback, screenshot);
    }

    /// <summary>
    /// Returns at once, and the image is added a frame later. The post must not be submitted
    /// elsewhere; the given callback is the one that should submit it.
    /// </summary>
    public static void AttachScreenshotToPost(PostCallback callback, List<IMultipartFormSection> post)
    {
        instance.StartCoroutine(CollectScreenshot(OnScreenShotPostCompleted, callback, post));
    }

    delegate void ScreenShotPostCallback(List<IMultipartFormSection> post, PostCallback callback, Texture2D screenshot);

    /// <summary>
    /// Adds the image, destroying the texture, then hands the completed form to the follow-up,
    /// which is SubmitPostToServer in the shown callers.
    /// </summary>
    private static void OnScreenShotPostCompleted(List<IMultipartFormSection> post, PostCallback postCallback, Texture2D screenshot)
    {
        AttachImageToPost(post, screenshot, true);
        postCallback(post);
    }

    public static void RequestScreenshot(Action<Texture2D> callback)
    {
        instance.StartCoroutine(CollectScreenshot(callback));
    }

    public delegate void PostCallback(List<IMultipartFormSection> post);


    /// <summary>
    /// Posts at once, with an optional caller-supplied image and text. The image texture is
    /// destroyed after encoding, so the caller must not reuse it.
    /// </summary>
    public static void PostToServer(string comment, string category, string rating, Texture2D imageAttachment = null, string textAttachment = null)
    {
        var post = CreatePost(comment, category, rating);

        if (imageAttachment != null)
            AttachImageToPost(post, imageAttachment);
        if (!string.IsNullOrEmpty(textAttachment))
            AttachStringToPost(post, textAttachment);

        SubmitPostToServer(post);
    }


    /// <summary>
    /// The log is attached before the screenshot request because the screenshot path submits the
    /// form later from its coroutine.
    /// </summary>
    public static void PostToServer(string comment, string category, string rating, bool attachScreenShot = false, bool attachLog = false)
    {
        var post = CreatePost(comment, category, rating);

        if (attachLog)
            AttachLogToPost(post);

        if (attachScreenShot)
            AttachScreenshotToPost(SubmitPostToServer, post);
        else
            SubmitPostToServer(post);
    }

    /// <summary>
    /// The file name carries the device hash and local time. The JPG is encoded at full quality,
    /// and by default the texture is destroyed once encoded.
    /// </summary>
    public static void AttachImageToPost(List<IMultipartFormSection> submissionData, Texture2D imageAttachment, bool releaseTexture = true)
    {
        int hash = GetDeviceHash();
        string time = GetTimeString();

        var encodedImage = imageAttachment.EncodeToJPG(100);
        submissionData.Add(new MultipartFormFileSection("image_file", encodedImage, $"pb_image_{hash}_{time}.jpg", "image/jpg"));

        if (releaseTexture)
            Destroy(imageAttachment);
    }

    /// <summary>
    /// Sent under the same "log_file" field name as the engine log, encoded with the platform
    /// default encoding.
    /// </summary>
    public static void AttachStringToPost(List<IMultipartFormSection> submissionData, string textPayload)
    {
        int hash = GetDeviceHash();
        string time = GetTimeString();

        var rawPayload = Encoding.Default.GetBytes(textPayload);
        submissionData.Add(new MultipartFormFileSection("log_file", rawPayload, $"pb_text_{hash}_{time}.txt", "text/plain"));
    }

    /// <summary>
    /// Creates the base form of comment, category, rating and token, plus an optional version and
    /// tag fields. For example, build info "a-b-c-d-x-y_z" gives version "x-y" and an extra tag
    /// "z".
    /// </summary>
    public static List<IMultipartFormSection> CreatePost(string comment, string category, string rating)
    {
        List<IMultipartFormSection> post = new List<IMultipartFormSection>();

        //Get Build Info
        string buildString = "";
        string buildInfo = BuildInfoHelper.GetBuildInfo();
        string modeString = "";
        if (!string.IsNullOrEmpty(buildInfo))
        {
            string[] buildData = buildInfo.Split('-');
            // Both fields 4 and 5 must exist; otherwise no version field and no mode tag are sent.
            if (UtilityMath.IsValidIndex(4, buildData) && UtilityMath.IsValidIndex(5, buildData))
            {
                string month = buildData[4];
                string day = buildData[5];
                string[] dayData = day.Split('_');
                // Only the first two parts after '_' are used: day and mode. A field without '_'
                // is used whole as the day.
                if (dayData.Length > 1)
                {
                    day = dayData[0];
                    modeString = dayData[1];
                }
                buildString = month + "-" + day;
            }
        }
        else
            Debug.LogWarning("Failed to find build info");

        post.Add(new MultipartFormDataSection("comment", comment));
        post.Add(new MultipartFormDataSection("category", category));
        post.Add(new MultipartFormDataSection("rating", rating));
        // The token is sent as an ordinary form field in every post.
        post.Add(new MultipartFormDataSection("token", token));
        if (!string.IsNullOrEmpty(buildString))
            post.Add(new MultipartFormDataSection("version", buildString));

        //Get Build Tags
        tags.Clear();
        if (DataShortcuts.debug.developerMode)
            tags.Add("dev");
        if (ModManager.AreModsActive(out int modCount))
            tags.Add("mod");
        if (DataManagerText.GetLocalizationData() != null)
            tags.Add("loc");
        if (modeString.Length > 0)
            tags.Add(modeString);

        //Add Tags to Network Form
        foreach(string tag in tags)
            post.Add(new MultipartFormDataSection("tags", tag));

        return post;
    }

    /// <summary>
    /// Reads the engine's console log file into memory and attaches it. A missing path or read
    /// failure only logs a warning, and the post goes on without a log.
    /// </summary>
    public static void AttachLogToPost(List<IMultipartFormSection> submissionData)
    {
        int hash = GetDeviceHash();
        string time = GetTimeString();

        string logFilePath = Application.consoleLogPath;
        if (string.IsNullOrEmpty(logFilePath))
        {
            Debug.LogWarning("No log file path found for this platform");
            return;
        }

        Debug.Log("Attaching Log file located at " + logFilePath);
        try
        {
            // FileShare.ReadWrite allows opening the file while the engine still has it open for
            // writing.
            var fs = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var ms = new MemoryStream();
            fs.CopyTo(ms);
            byte[] rawLogData = ms.ToArray();
            submissionData.Add(new MultipartFormFileSection("log_file", rawLogData, $"pb_log_{hash}_{time}.txt", "text/plain"));
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Failed to attach file log " + ex);
        }
    }

    /// <summary>
    /// Returns the folder of the save with the greatest timeInSystem, with a trailing slash, or ""
    /// after logging an error when none can be found.
    /// </summary>
    static string GetLatestSavePath()
    {
        Dictionary<string, DataContainerSavedMetadata> saveHeaders = DataManagerSave.GetSaveHeaders();//reads from the save folder
        if (saveHeaders.Count <= 0)
        {
            Debug.LogError("Feedback tool could not find latest save: saveHeaders.Count <= 0");
            return "";
        }
        else
        {
            long bestTime = long.MinValue;
            string bestSaveName = "";
            foreach (KeyValuePair<string, DataContainerSavedMetadata> kvp in saveHeaders)
            {
                DataContainerSavedMetadata metadata = kvp.Value;
                // Strict comparison, so among saves with equal times the first one enumerated
                // wins.
                if (bestTime < metadata.timeInSystem)
                {
                    bestTime = metadata.timeInSystem;
                    bestSaveName = kvp.Key;
                }
            }

            if (bestSaveName.Length <= 0)
            {
                Debug.LogError("Feedback tool could not find latest save: bestSaveName.Length <= 0");
                return "";
            }
            else
            {
                string folderPath = DataPathHelper.GetSaveFolder();
                if(string.IsNullOrEmpty(folderPath))
                {
                    Debug.LogError("Feedback tool could not find latest save: folderPath is empty");
                    return "";
                }

                // Joined directly, so the save folder path must already end with a separator.
                string latestSavePath = folderPath + bestSaveName + "/";
                return latestSavePath;
            }
        }
    }

    /// <summary>
    /// Makes a temporary save in the reporter location when saving is allowed. It zips that save
    /// and the latest regular save under "latest_save" and "instant_save", then attaches the zip as
    /// "save_file".
    /// </summary>
    public static void AttachSavesToPost(List<IMultipartFormSection> submissionData)
    {
        string latestSavePath = GetLatestSavePath();

        string latestInstantSavePath = "";
        string instantSaveFileName = $"report_{DateTime.Now.Ticks}";

        if (DataManagerSave.CanSave())
        {
            DataManagerSave.DoSave(instantSaveFileName, DataManagerSave.SaveLocation.Reporter);
            latestInstantSavePath = $"{DataPathHelper.GetSaveReportingFolder()}{instantSaveFileName}/";
            // If the save did not produce its folder, the instant save is treated as absent.
            if (!Directory.Exists(latestInstantSavePath))
                latestInstantSavePath = "";
        }

        // The zip is skipped only when both sources are missing; either one alone is enough.
        if (string.IsNullOrEmpty(latestSavePath) && string.IsNullOrEmpty(latestInstantSavePath))
        {
            Debug.LogWarning("Failed to attach saves to report: no saves found");
            return;
        }

        try
        {
            var ms = new MemoryStream();

            byte[] rawSaveData;
            using (ZipFile zip = new ZipFile())
            {
                if (!string.IsNullOrEmpty(latestSavePath))
                    zip.AddDirectory(latestSavePath, "latest_save");
                if (!string.IsNullOrEmpty(latestInstantSavePath))
                    zip.AddDirectory(latestInstantSavePath, "instant_save");
                zip.Save(ms);
            }

            rawSaveData = ms.ToArray();

            Debug.Log($"Feedback save zip size: {rawSaveData.Length}");

            var uid = Guid.NewGuid();
            submissionData.Add(new MultipartFormFileSection("save_file", rawSaveData, $"savefile-{uid}.zip", "application/zip"));
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Failed to attach save zip: " + ex);
        }

        //Delete temporary save
        if (!string.IsNullOrEmpty(latestInstantSavePath))
            DataManagerSave.DeleteSaveData(instantSaveFileName, DataManagerSave.SaveLocation.Reporter);
    }

    /// <summary>
    /// Only tags attachment file names so that uploads from one device can be grouped.
    /// </summary>
    private static int GetDeviceHash()
    {
        string deviceID = SystemInfo.deviceUniqueIdentifier;
        int hash = deviceID.GetHashCode();
        return hash;
    }

    /// <summary>
    /// The parts are not padded. For example, day 5, month 3, hour 9, minute 7, second 2 give
    /// "5_3_&lt;year&gt;_-_9_7_2".
    /// </summary>
    private static string GetTimeString()
    {
        string time = DateTime.Now.Day + "_" + DateTime.Now.Month + "_" + DateTime.Now.Year + "_-_" + DateTime.Now.Hour + "_" + DateTime.Now.Minute + "_" + DateTime.Now.Second;
        return time;
    }

    public static void SubmitPostToServer(List<IMultipartFormSection> submissionData)
    {
        // Needs instance to be set by Awake; the upload runs as a coroutine on it.
        instance.StartCoroutine(UploadPostToServer(submissionData));
    }

    /// <summary>
    /// Sends the form once to hostName. Failures are only logged, with no retry or report to the
    /// caller.
    /// </summary>
    static IEnumerator UploadPostToServer(List<IMultipartFormSection> submissionData)
    {
        UnityWebRequest www = UnityWebRequest.Post(hostName, submissionData);
        Debug.LogWarning(www.ToString());
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
            Debug.LogWarning(www.error);
        else
            Debug.Log("Feedback Data Submitted");
    }

    /// <summary>
    /// Posts the comment with IDs and flags only, on separate lines, and logs a fuller message with
    /// hardware and game-state details to the console. The screenshot comes last because it defers
    /// submission.
    /// </summary>
    public static void UploadBugReport(string comment, string category, string rating, bool attachScreenshot, bool attachLog, bool attachSaveFile)
    {
        string commentRecord = AppendSystemInfoToDescription(comment, true);

        string commentMessage = AppendSystemInfoToDescription(comment, true, true);
        Debug.Log("Uploading BugTools report:\n" + commentMessage);//for the game console

        var post = CreatePost(commentRecord, category, rating);

        if (attachLog)
            AttachLogToPost(post);

        if (attachSaveFile)
            AttachSavesToPost(post);

        if (attachScreenshot)
            AttachScreenshotToPost(SubmitPostToServer, post);
        else
            SubmitPostToServer(post);
    }

    //UTILS - Gets the game version number from the build file
    private static string GetGameVersionString()
    {
        BuildInfo info = UtilitiesYAML.LoadDataFromFile<BuildInfo>("Configs", "buildinfo.yaml");
        if (info == null || string.IsNullOrEmpty(info.data))
        {
            return "unknown";
        }
        else
        {
            string[] buildInfo = info.data.Split('-');

            string year = UtilityMath.IsValidIndex(4, buildInfo) ? buildInfo[4] : "?";
            string day = UtilityMath.IsValidIndex(5, buildInfo) ? buildInfo[5] : "?";

            return year + "-" + day;
        }
    }

    //UTILS - Gets formatted build date/version string
    private static string GetGameInfoString()
    {
        BuildInfo info = UtilitiesYAML.LoadDataFromFile<BuildInfo>("Configs", "buildinfo.yaml");
        if (info == null || string.IsNullOrEmpty(info.data))
        {
            return "Version: unknown (no build info)";
        }
        else
        {
            string[] buildInfo = info.data.Split('-');

            string y = UtilityMath.IsValidIndex(0, buildInfo) ? buildInfo[0] : "----";
            string m = UtilityMath.IsValidIndex(1, buildInfo) ? buildInfo[1] : "--";
            string d = UtilityMath.IsValidIndex(2, buildInfo) ? buildInfo[2] : "--";
            string time = UtilityMath.IsValidIndex(3, buildInfo) ? buildInfo[3] : "--:--";
            if (time.Length > 2)
                time = time.Insert(2, ":");
            string commit = UtilityMath.IsValidIndex(6, buildInfo) ? buildInfo[6] : "unknown commit";

            string y2 = UtilityMath.IsValidIndex(4, buildInfo) ? buildInfo[4] : "-.-.-";
            string m2 = UtilityMath.IsValidIndex(5, buildInfo) ? buildInfo[5] : "unknown build";

            if (m2.StartsWith("b"))
                m2 = $"build {m2.Substring(1, m2.Length - 1)}";//replace 'b' with 'build '

            return $"Version: {y2} ({m2})\nBuild time: {y}.{m}.{d} {time}\nCommit: {commit}";
        }
    }
}
