/*
 * Checks the terms flow: reading the terms page from the site folder, converting it to rich text
 * cached in a file, and keeping acceptance in PlayerPrefs. The constructor and Dispose reset the
 * engine and delete the acceptance key, and the constructor points the controller's static
 * FilePath into a fresh temporary folder, so each test starts with no acceptance and no cached
 * file. SiteFile replaces a site file's content for the length of a using block. The rule tests
 * call CheckTAC with two false arguments, while the panel test activates the scene and then calls
 * CheckTAC with no arguments.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The terms panel (P2) and the rules it rests on: the page's conversion to rich text and the
/// comparison of its version with the accepted one.
/// </summary>
[Collection("Program")]
public class TermsTests : IDisposable
{
    /// <summary>
    /// Deleted in both the constructor and Dispose so acceptance never carries over between tests.
    /// </summary>
    const string ACCEPTED = "TermsAndConditionsAccepted";
    /// <summary>
    /// The unchanged page, read once and used as the base for version edits.
    /// </summary>
    static readonly string sitePage = File.ReadAllText(Path.Combine(StandIns.Bin, "site", "terms.html"));
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own random folder.
    /// </summary>
    readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public TermsTests()
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteKey(ACCEPTED);
        TermsAndConditionsController.FilePath = Path.Combine(folder, "TermsAndConditions.txt");
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteKey(ACCEPTED);
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Runs the given action on Dispose, so SiteFile's restore happens at the end of a using block
    /// even when the block throws.
    /// </summary>
    sealed class Undo : IDisposable
    {
        readonly Action undo;
        public Undo(Action undo) => this.undo = undo;
        public void Dispose() => undo();
    }

    /// <summary>
    /// Gives the web stand-in's file other content until disposed.
    /// </summary>
    internal static IDisposable SiteFile(string name, string content)
    {
        // The old content is read before it is overwritten so the Undo can put it back.
        string path = Path.Combine(StandIns.Bin, "site", name), old = File.ReadAllText(path);
        File.WriteAllText(path, content);
        return new Undo(() => File.WriteAllText(path, old));
    }

    [Fact]
    public async Task TermsPanelShowsCachesAndAcceptsTheTerms()
    {
        // LicenseTests.Scene builds the panel, its text and the controller; TestsPath is set
        // before activation, and activating starts the controller, which writes the cached file
        // within 10 seconds.
        var root = LicenseTests.Scene("TermsAndConditionsPanel", typeof(CanvasPanelController),
            "TermsAndConditionsPanel/Container/Panel/Scroll View/Viewport/Content/Text", typeof(TextMeshProUGUI),
            "Terms", typeof(TermsAndConditionsController));
        AltTesterDesktopController.Instance.SettingsData.TestsPath = folder;
        root.SetActive(true);
        var panel = root.GetComponentInChildren<CanvasPanelController>(true).gameObject;
        var text = root.GetComponentInChildren<TMP_Text>(true);
        var terms = root.GetComponentInChildren<TermsAndConditionsController>();
        string file = Path.Combine(folder, "TermsAndConditions.txt"), moved = Path.Combine(folder, "moved");
        Assert.True(EngineLoop.RunUntil(() => File.Exists(file), 10));
        Assert.True(panel.activeSelf && !TermsAndConditionsController.TermsAndConditionsAccepted);
        Assert.StartsWith("\n<size=24><b>Terms and Conditions</b></size>", text.text);
        Assert.Equal(text.text, File.ReadAllText(file));
        // Accepting hides the panel, and the next check is expected to report acceptance and leave
        // the panel hidden.
        terms.AcceptButtonPressed();
        Assert.False(panel.activeSelf);
        await TermsAndConditionsController.CheckTAC();
        Assert.True(TermsAndConditionsController.TermsAndConditionsAccepted);
        Assert.False(panel.activeSelf);
        // Raising the path-changed event after TestsPath changes is expected to move the cached
        // file into the new folder.
        AltTesterDesktopController.Instance.SettingsData.TestsPath = Directory.CreateDirectory(moved).FullName;
        UiEvents.Instance.OnAltTesterFilesPathChanged();
        Assert.True(File.Exists(Path.Combine(moved, "TermsAndConditions.txt")) && !File.Exists(file));
        // Cancelling withdraws acceptance, so the next check reports not accepted and shows the
        // panel again.
        terms.CancelButtonPressed();
        await TermsAndConditionsController.CheckTAC();
        Assert.False(TermsAndConditionsController.TermsAndConditionsAccepted);
        Assert.True(panel.activeSelf);
    }

    /// <summary>
    /// Expected conversions: headings become size tags 24, 16 and 14 with h1 bold; nested list
    /// items indent one more percent per level and switch bullet glyphs; links become link tags and
    /// entities are decoded; output stops at the first d-none element, so "b" after it is dropped;
    /// a page without main leaves no file.
    /// </summary>
    [Theory]
    [InlineData("<main><h1>A</h1><h2>B</h2><h3>C</h3></main>", "\n<size=24><b>A</b></size>\n\n<size=16>B</size>\n\n<size=14>C</size>\n")]
    [InlineData("<main><ul><li>a<ul><li>b<ul><li>c</li></ul></li></ul></li></ul></main>",
        "\n<indent=1%>• a\n<indent=2%>◦ b\n<indent=3%>• c</indent></indent></indent>")]
    [InlineData("<main><p>See <a href=\"https://x/\">it</a> &amp; &#8211;<strong>b</strong><em>i</em></p><div>d</div></main>",
        "\nSee <link=\"https://x/\">it</link> & -<b>b</b><i>i</i>\n\nd\n")]
    [InlineData("<main><p>a</p><p class=\"d-none\">hidden</p><p>b</p></main>", "\na\n")]
    [InlineData("<html><p>Version:1.0.0</p></html>", null)]
    public async Task TermsPageIsConvertedToRichText(string page, string expected)
    {
        using (SiteFile("terms.html", page))
        {
            await TermsAndConditionsController.CheckTAC(false, false);
        }
        // A null expectation means no file is written.
        string file = TermsAndConditionsController.FilePath;
        Assert.Equal(expected, File.Exists(file) ? File.ReadAllText(file) : null);
    }

    [Fact]
    public async Task ChangedOrMissingTermsVersionNeedsNewAcceptance()
    {
        // The first check fetches the page, SaveTACParamsToRegistry records it as accepted, and
        // the second check confirms this.
        await TermsAndConditionsController.CheckTAC(false, false);
        TermsAndConditionsController.SaveTACParamsToRegistry();
        await TermsAndConditionsController.CheckTAC(false, false);
        Assert.True(TermsAndConditionsController.TermsAndConditionsAccepted);
        // A new version with changed text is expected to withdraw acceptance and rewrite the cache
        // with the new text; removing the version line also withdraws it.
        using (SiteFile("terms.html", sitePage.Replace("Version:1.0.0", "Version:1.0.1").Replace("1. Scope", "1. Range")))
        {
            await TermsAndConditionsController.CheckTAC(false, false);
        }
        Assert.False(TermsAndConditionsController.TermsAndConditionsAccepted);
        Assert.Contains("1. Range", File.ReadAllText(TermsAndConditionsController.FilePath));
        using (SiteFile("terms.html", sitePage.Replace("Version:1.0.0", "")))
        {
            await TermsAndConditionsController.CheckTAC(false, false);
        }
        Assert.False(TermsAndConditionsController.TermsAndConditionsAccepted);
    }
}
