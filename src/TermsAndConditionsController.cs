/*
 * Keeps the user's acceptance of the terms and conditions in step with the published version.
 * UpdateTAC downloads the terms page and records its version line in a static field. It also
 * caches a rich-text rendering in a file and shows it in the panel. CheckTAC wraps that download,
 * then counts the terms as accepted only if PlayerPrefs holds an acceptance for that same version.
 * Awake runs CheckTAC once and schedules it daily, and moves the cached file when the files folder
 * changes. Accepting stores the flag and version; declining clears the flag and quits.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;


public class TermsAndConditionsController : MonoBehaviour
{

    /// <summary>
    /// Set by CheckTAC from PlayerPrefs and by AcceptButtonPressed; read by other components
    /// through this static.
    /// </summary>
    public static bool TermsAndConditionsAccepted = false;

    /// <summary>
    /// Holds the full text matched by VERSION_PATTERN, including the "Version:" prefix. It is set
    /// on every download and is the value stored on acceptance.
    /// </summary>
    private static string currentVersion = "";

    private static string filePath;
    /// <summary>
    /// Until a value is assigned, it defaults to TermsAndConditions.txt in a .alttester folder in
    /// the user profile; Awake replaces it with a path in the tests folder.
    /// </summary>
    public static string FilePath
    {
        get
        {
            if (filePath == null)
            {
                filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".alttester", PATH);
            }
            return filePath;
        }
        set
        {
            filePath = value;
        }
    }
    public static CanvasPanelController TermsAndConditionsPanel;
    public static TMP_Text TermsAndConditionsText;
    public static readonly string LINK = AltTesterDesktop.Networking.NetworkController.ALTTESTERDOTCOM + "/terms-and-conditions/";

    private const string TERMS_AND_CONDITIONS_KEY = "TermsAndConditionsAccepted";

    private const string TERMS_AND_CONDITIONS_VERSION = "TermsAndConditionsAcceptedVersion";
    private const string PATH = "TermsAndConditions.txt";

    /// <summary>
    /// The dots are unescaped and match any single character; a page containing "Version:1.2.3"
    /// yields that whole text as the version.
    /// </summary>
    private const string VERSION_PATTERN = "Version:([0-9]+).([0-9]+).([0-9]+)";

    Tracker tracker;

    /// <summary>
    /// Sets the static panel and text references and the file path before the first CheckTAC, which
    /// reads all of them.
    /// </summary>
    protected async void Awake()
    {
        this.tracker = Tracker.Instance;
        TermsAndConditionsText = GameObject.Find("TermsAndConditionsPanel/Container/Panel/Scroll View/Viewport/Content/Text").GetComponent<TMP_Text>();
        TermsAndConditionsPanel = GameObject.Find("TermsAndConditionsPanel").GetComponent<CanvasPanelController>();
        // 60 × 60 × 24 = 86400 seconds, so the first repeat comes one day after start and then
        // once a day.
        this.InvokeRepeating(nameof(CheckTACInvokeRepeating), 60f * 60f * 24f, 60f * 60f * 24f);
        UiEvents.Instance.AltTesterFilesPathChanged += this.onTermsAndConditionsPathChanged;
        FilePath = Path.Combine(AltTesterDesktopController.Instance.SettingsData.TestsPath, PATH);
        await CheckTAC(true, true);
    }

    /// <summary>
    /// When the files path changes, the cached terms file is moved to the new folder. If no file
    /// exists yet, it is downloaded into the new folder instead.
    /// </summary>
    private async void onTermsAndConditionsPathChanged()
    {
        string newFilePath = Path.Combine(AltTesterDesktopController.Instance.SettingsData.TestsPath, Path.GetFileName(FilePath));
        if (!File.Exists(FilePath))
        {
            FilePath = newFilePath;
            await CheckTAC(true, true);
            return;
        }
        if (!newFilePath.Equals(FilePath))
        {
            File.Delete(newFilePath); // a terms file left in that folder earlier gives way to the current one
        }
        // File.Move fails if the target already exists, which is why a different target is deleted
        // first.
        File.Move(FilePath, newFilePath);
        FilePath = newFilePath;
    }

    /// <summary>
    /// Download and file errors are logged, not thrown. Acceptance is then still decided from
    /// PlayerPrefs and the last version read. sendEvent controls whether the result is broadcast,
    /// and handlePanel controls whether the panel is shown or hidden.
    /// </summary>
    public static async Task CheckTAC(bool sendEvent = true, bool handlePanel = true)
    {
        try
        {
            await UpdateTAC();
        }
        catch (UnauthorizedAccessException)
        {
            UnityEngine.Debug.LogError("Access to the path \"" + FilePath + "\" is denied. Grant write permissions to the folder or change the path in Settings.");
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e.Message);
        }
        // Both the flag and the version must match. For example, an acceptance stored for
        // "Version:1.0.0" and a download of "Version:1.1.0" gives false, so the panel is shown
        // again.
        TermsAndConditionsAccepted = PlayerPrefs.GetInt(TERMS_AND_CONDITIONS_KEY, 0) == 1 && PlayerPrefs.GetString(TERMS_AND_CONDITIONS_VERSION, "").Equals(currentVersion);
        if (sendEvent)
        {
            UiEvents.Instance.OnTermsAndConditionsAccepted(TermsAndConditionsAccepted);
        }
        if (!handlePanel)
        {
            return;
        }
        
        if (TermsAndConditionsAccepted)
        {
            TermsAndConditionsPanel.Hide();
        }
        else
        {
            TermsAndConditionsPanel.Show();
        }
    }

    public async void CheckTACInvokeRepeating()
    {
        await CheckTAC();
    }

    /// <summary>
    /// Stores currentVersion, so the acceptance covers whichever version the last download matched.
    /// </summary>
    public void AcceptButtonPressed()
    {
        this.tracker.AddTracker(TrackerCategory.T_AND_C, new Details("details=accepted"));
        this.tracker.SendTracker();
        TermsAndConditionsAccepted = true;
        UiEvents.Instance.OnTermsAndConditionsAccepted(TermsAndConditionsAccepted);
        SaveTACParamsToRegistry();

        TermsAndConditionsPanel.Hide();
    }

    /// <summary>
    /// Sets the stored flag to 0 and quits the application.
    /// </summary>
    public void CancelButtonPressed()
    {
        this.tracker.AddTracker(TrackerCategory.T_AND_C, new Details("details=declined"));
        this.tracker.SendTracker();
        PlayerPrefs.SetInt(TERMS_AND_CONDITIONS_KEY, 0);
        Application.Quit();
    }


    public static void SaveTACParamsToRegistry()
    {
        PlayerPrefs.SetInt(TERMS_AND_CONDITIONS_KEY, 1);
        PlayerPrefs.SetString(TERMS_AND_CONDITIONS_VERSION, currentVersion);
    }

    /// <summary>
    /// EnsureSuccessStatusCode throws on a non-success status, which CheckTAC catches. Every path
    /// returns an empty string.
    /// </summary>
    public static async Task<string> UpdateTAC()
    {
        string responseString;
        using (HttpClient client = new HttpClient())
        {
            responseString = await (await client.GetAsync(LINK)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
        }

        Match versionMatch = Regex.Match(responseString, VERSION_PATTERN);
        currentVersion = versionMatch.Value;

        if (!File.Exists(FilePath))
        {

            writeTACToFile(responseString, FilePath);
            return "";

        }
        // The cached copy is shown first; a rewrite further down replaces it on screen as well.
        if (TermsAndConditionsText != null)
        {
            TermsAndConditionsText.text = File.ReadAllText(FilePath);
        }

        // Without a version in the page, the cached file is kept as it is.
        if (!versionMatch.Success)
        {
            return "";
        }

        // The file is rewritten whenever the page version differs from the accepted one, including
        // when nothing has been accepted yet.
        if (!currentVersion.Equals(PlayerPrefs.GetString(TERMS_AND_CONDITIONS_VERSION, "")))
        {
            writeTACToFile(responseString, FilePath);
        }
        return "";
    }

    private static void writeTACToFile(string webPageTerms, string filePath)
    {
        string termsAndConditions = formatTermsAndConditions(webPageTerms);
        if (TermsAndConditionsText != null)
        {
            TermsAndConditionsText.text = termsAndConditions;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        File.WriteAllText(filePath, termsAndConditions);
    }
    /// <summary>
    /// Keeps only the text from "&lt;main" through "&lt;/main&gt;". It turns the HTML tags into
    /// TextMeshPro rich-text tags and drops any tag not listed here. If either marker is missing,
    /// Substring throws, and CheckTAC logs the exception.
    /// </summary>
    private static string formatTermsAndConditions(string responseString)
    {
        var startIndex = responseString.IndexOf("<main");
        // The added 7 is the length of "</main>", so the closing tag is kept in the slice.
        var textSectionLength = (responseString.IndexOf("</main>") - startIndex) + 7;
        string pageTextSections = responseString.Substring(startIndex, textSectionLength);

        // Only these four entities are decoded; any others stay as written.
        var cleanedUpString = pageTextSections.Replace("&nbsp;", "").Replace("&amp;", "&").Replace("&#8211;", "-").Replace("&#8217;", "'");

        var tagArray = separateHTMLToTagsAndText(cleanedUpString);
        StringBuilder builder = new StringBuilder();
        // Current depth of nested lists, raised by each opening ul tag and lowered by each closing
        // one.
        int listLevel = 0;
        foreach (var tg in tagArray)
        {
            if (!tg.StartsWith("<"))
            {
                builder.Append(tg.TrimEnd());
                continue;
            }
            if (tg.StartsWith("</"))
            {
                if (tg.StartsWith("</li>"))
                {
                    builder.Append("</indent>");
                    continue;
                }
                if (tg == "</p>") { builder.AppendLine(); continue; }
                if (tg == "</strong>") { builder.Append("</b>"); continue; }
                if (tg == "</h1>") { builder.AppendLine("</b></size>"); continue; }
                if (tg == "</h2>" || tg == "</h3>") { builder.AppendLine("</size>"); continue; }
                if (tg == "</div>") { builder.AppendLine(); continue; }
                if (tg == "</em>") { builder.Append("</i>"); continue; }
                if (tg == "</a>") { builder.Append("</link>"); continue; }
                if (tg.StartsWith("</ul")) { listLevel--; continue; }
            }
            if (tg == "<p>") { builder.AppendLine(""); continue; }
            if (tg == "<strong>") { builder.Append("<b>"); continue; }
            if (tg.StartsWith("<h1")) { builder.AppendLine(); builder.Append("<size=24><b>"); continue; } // H1 = 150%, Regular 16
            if (tg.StartsWith("<h2")) { builder.AppendLine(); builder.Append("<size=16>"); continue; }
            if (tg.StartsWith("<h3")) { builder.AppendLine(); builder.Append("<size=14>"); continue; }
            if (tg.StartsWith("<div")) { builder.AppendLine(""); continue; }
            if (tg.StartsWith("<em>")) { builder.Append("<i>"); continue; }
            // For example, an anchor tag whose href is "x" becomes a space followed by a link tag
            // whose value is "x", closed later by the closing-anchor case.
            if (tg.StartsWith("<a href")) { builder.Append(" " + tg.Replace("<a href", "<link")); continue; }
            if (tg.StartsWith("<li>"))
            {
                // Odd depths get a filled bullet and even depths a hollow one; the indent uses the
                // depth as a percentage. For example, depth 1 gives <indent=1%>• and depth 2 gives
                // <indent=2%>◦.
                var bulletType = ((listLevel % 2) == 1) ? "•" : "◦";
                builder.AppendLine("");
                builder.Append(string.Format("<indent={0}%>{1} ", listLevel, bulletType));
                continue;

            }
            if (tg.StartsWith("<ul")) { listLevel++; continue; }
            // Everything after the first tag of this form is ignored.
            if (tg.StartsWith("<p class=\"d-none")) { break; }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Group 1 matches a whole tag and group 2 a run of text; each match fills exactly one of them.
    /// For example, "&lt;p&gt;Hi&lt;/p&gt;" becomes "&lt;p&gt;", "Hi", "&lt;/p&gt;".
    /// </summary>
    private static string[] separateHTMLToTagsAndText(string pageSections)
    {
        string pattern = @"(</?[^>]+>)|([^<]+)";
        MatchCollection matches = Regex.Matches(pageSections, pattern);

        var matchList = new System.Collections.Generic.List<string>();
        foreach (Match match in matches)
        {
            if (!string.IsNullOrEmpty(match.Groups[1].Value))
            {
                matchList.Add(match.Groups[1].Value);
            }
            else if (!string.IsNullOrEmpty(match.Groups[2].Value))
            {
                matchList.Add(match.Groups[2].Value);
            }
        }
        return matchList.ToArray();
    }
}
