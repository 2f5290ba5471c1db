/*
 * Sets Feather's preferences through the host's pref command and checks the effect on lint output,
 * the editor, windows and the loaded project. All tests share one host and one set of preferences.
 * Each test therefore sets a changed preference back, mostly before its asserts run. Project reads
 * FeatherModule.Instance.Project on the UI thread, and the tests take null there as the plug-in
 * holding no project.
 */
using System.IO;
using DalroMex.Feather;
using DalroMex.Feather.Config;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.Runtime;
using SolbeTec.TextEditor;
using Xunit;

namespace Feather.Tests;

[Collection("host")]
public class SettingsTests
{
    /// <summary>
    /// Prefix of every Feather preference key; setting names are appended to it.
    /// </summary>
    private const string Key = "cloud.Feather Settings.";
    private const string Lint = "print window Lint Messages";
    private readonly HostFixture fx;

    public SettingsTests(HostFixture fx) => this.fx = fx;

    private FeatherProject Project => fx.OnUiThread(() => FeatherModule.Instance.Project);

    [Fact]
    public void ParseDelaySetsTheLiveParseTimer()
    {
        fx.Open("LintWin");
        string waiting = fx.Run($"pref {Key}DocumentParseDelayMs 60000", "edit Alpha", "type \\n", "wait", Lint);
        // The edit waits on the running timer; a short delay lets it elapse.
        string parsed = fx.Run($"pref {Key}DocumentParseDelayMs 250", "wait", Lint);
        Assert.Contains("| Alpha | 4 | 9", waiting);
        Assert.Contains("| Alpha | 5 | 9", parsed);
    }

    [Fact]
    public void EnabledOffHandsBackToSyntaxErrorsAndOnAgainReloads()
    {
        fx.Open("LintWin");
        // Turning Feather off brings back the stock Syntax Errors entry and drops the project.
        // Both syntax-error plug-ins are enabled again, and that pair is read while Feather is
        // still off.
        string off = fx.Run($"pref {Key}Enabled false", "print windows");
        FeatherProject offProject = Project;
        (bool, bool) offDisabled = SyntaxErrorsDisabled();
        string on = fx.Run($"pref {Key}Enabled true", "print windows");

        Assert.Contains("bar_views_syntax_errors \"Syntax Errors\"", off);
        Assert.DoesNotContain("Lint Messages", off);
        Assert.Null(offProject);
        Assert.Equal((false, false), offDisabled);
        Assert.Contains("bar_views_syntax_errors \"Lint Messages\"", on);
        Assert.Contains("GM1021", on);
        Assert.NotNull(Project);
        // With Feather back on, both syntax-error plug-ins are disabled again.
        Assert.Equal((true, true), SyntaxErrorsDisabled());
    }

    /// <summary>
    /// The first item is the gutter plug-in and the second the module; each is true when that
    /// plug-in is disabled.
    /// </summary>
    private (bool, bool) SyntaxErrorsDisabled() => fx.OnUiThread(() =>
        (TextEditorManager.IsGutterPluginDisabled("SyntaxErrorsGutterPlugin"), PluginManager.IsDisabled("SyntaxErrorsModule")));

    [Fact]
    public void UseStrictTypesReloadsTheProject()
    {
        fx.Open("LintWin");
        FeatherProject before = Project;
        fx.Run($"pref {Key}UseStrictTypes true");
        FeatherProject after = Project;
        fx.Run($"pref {Key}UseStrictTypes false");
        Assert.NotNull(after);
        // Turning strict types on loads a new FeatherProject object instead of keeping the old
        // one; the second pref call restores the setting.
        Assert.NotSame(before, after);
    }

    [Theory]
    [InlineData("Message Severity.GM1000", "Warning", "| [LintWarn.png] | GM1000 |")]
    [InlineData("Naming Rules.LocalVariableNameRule", "{\"Style\":\"UpperCamelCase\",\"Prefix\":\"\"}", "Recommended name is 'X'")]
    public void SeverityAndNamingRulesReanalyse(string key, string value, string shown)
    {
        fx.Open("LintWin");
        // The old value is read first, so the key can be set back after the lint window is
        // captured.
        string old = fx.OnUiThread(() => PreferencesManager.Get<string>(Key + key));
        string output = fx.Run($"pref {Key}{key}={value}", Lint);
        fx.Run($"pref {Key}{key}={old}");
        // GM1000 at Warning prints with the warning icon. The UpperCamelCase rule with no prefix
        // turns the local '_x' into the recommended 'X'.
        Assert.Contains(shown, output);
    }

    [Fact]
    public void HighlightingColourRefreshesTheUnderlines()
    {
        fx.Open("LintWin");
        // Pure green (0,255,0,255) makes the underline under obj_b's error print as Green; the
        // next line restores the previous colour.
        string output = fx.Run("edit obj_b Step_0", $"pref {Key}Highlighting.ErrorColor 0,255,0,255", "print editor");
        fx.Run($"pref {Key}Highlighting.ErrorColor 212,12,13,255");
        Assert.Contains("~~~~~ Green", output);
    }

    [Fact]
    public void SecondCodeEditorTakesOverAndHandsBack()
    {
        fx.Open("LintWin");
        // While the second code editor is on, show_syntax_errors opens its diagnostics panel
        // instead of the lint window, and Feather holds no project.
        string on = fx.Run("pref cloud.Code Editor 2.Enabled true", "run show_syntax_errors", "print windows");
        FeatherProject whileOn = Project;
        // Turning it off hands back to Feather: GM1021 shows again and a project is loaded.
        string off = fx.Run("pref cloud.Code Editor 2.Enabled false", Lint);

        Assert.Contains("[diagnostics panel", on);
        Assert.DoesNotContain("LintMessagesWindow", on);
        Assert.Null(whileOn);
        Assert.Contains("GM1021", off);
        Assert.NotNull(Project);
    }

    [Fact]
    public void RuntimeFeedsChangeResyncsTheSpecAndReanalyses()
    {
        fx.Open("LintWin");
        string dir = Directory.CreateTempSubdirectory("feather-runtime").FullName;
        RuntimeEntry old = RuntimeEntry.Active;
        string spec = File.ReadAllText(Path.Combine(old.InstallFolder, "GmlSpec.json"));
        // The copied spec adds a function named spawnThing, so once it is active the GM1021 about
        // spawnThing should go away.
        File.WriteAllText(Path.Combine(dir, "GmlSpec.json"), spec.Replace("\"functions\": [", "\"functions\": [{\"name\": \"spawnThing\"},"));
        fx.OnUiThread(() => RuntimeEntry.Active = new RuntimeEntry { InstallFolder = dir, Version = old.Version });
        // Changing the runtime feeds preference makes the plug-in resync the spec; wait lets the
        // reanalysis finish.
        string output = fx.Run("pref machine.Runtime Feeds local", "wait", Lint);
        fx.OnUiThread(() => RuntimeEntry.Active = old);
        // The old runtime is restored and the feeds preference cleared, after which GM1021 comes
        // back.
        fx.Run("pref machine.Runtime Feeds=", "wait");
        Assert.DoesNotContain("GM1021", output);
        Assert.Contains("GM1021", fx.Run(Lint));
    }

    [Fact]
    public void SavedPreferencesAreReadBackFromTheFile()
    {
        fx.Open("LintWin");
        // Three kinds of value are saved: an integer delay, an enum severity and a colour.
        fx.Run($"pref {Key}DocumentParseDelayMs 900", $"pref {Key}Message Severity.GM1000 Ignore", $"pref {Key}Highlighting.WarningColor 1,2,3,4");
        FeatherSettings loaded = fx.OnUiThread(() =>
        {
            // Load rereads the stored preferences, so the checked values come back through the
            // file.
            PreferencesManager.Load();
            return PreferencesManager.Get<FeatherSettings>();
        });
        fx.Run($"pref {Key}DocumentParseDelayMs 250", $"pref {Key}Message Severity.GM1000 Error", $"pref {Key}Highlighting.WarningColor 232,232,53,255");
        Assert.Equal(900, loaded.DocumentParseDelayMs);
        Assert.Equal(LintType.Ignore, loaded.LintRule.GM1000);
        // The colour 1,2,3,4 reads back as red 1 and alpha 4.
        Assert.Equal((1, 4), (loaded.Highlighting.Warning.red, loaded.Highlighting.Warning.alpha));
    }

    [Fact]
    public void AnalysisProgressShowsAndCompletesItsBar()
    {
        fx.Open("LintWin");
        fx.OnUiThread(() => FeatherModule.Instance.SetAnalysisProgress(0.25f, "Feather_Test"));
        Assert.Contains("Feather_Test: 0.25", fx.Run("print progress"));
        fx.OnUiThread(() => FeatherModule.Instance.SetAnalysisProgress(1, "Feather_Test"));
        // The trailing newline keeps the match to exactly 1, so a longer value that starts with 1
        // does not pass.
        Assert.Contains("Feather_Test: 1\n", fx.Run("print progress"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CreatedAssetOpensInItsEditorWhenAlwaysOpenNewResourcesIsSet(bool alwaysOpen)
    {
        string dir = fx.Open("LintWin");
        fx.Run("pref cloud.General Settings.AlwaysOpenNewResources " + alwaysOpen);
        // obj_b Step_0 1:3 is on the call to the missing spawnThing. The quick fix creates the
        // script, and after wait GM1021 is gone.
        string output = fx.Run("edit obj_b Step_0 1 3", "hotkey Open QuickFix Menu", "menu Create script 'spawnThing'", "wait", "print windows");
        // Set back to False whatever the theory value was.
        fx.Run("pref cloud.General Settings.AlwaysOpenNewResources False");
        Assert.True(File.Exists(Path.Combine(dir, "scripts/spawnThing/spawnThing.gml")));
        Assert.Equal(alwaysOpen, output.Contains("DocumentWindow \"spawnThing\""));
        Assert.DoesNotContain("GM1021", output);
    }

    [Fact]
    public void SearchResultOpensOnTheNextFrame()
    {
        fx.Open("LintWin");
        bool openAtOnce = fx.OnUiThread(() =>
        {
            var obj = (GMObject)ProjectInfo.Current.FindResourceByName("obj_b");
            FeatherModule.Instance.HACK_OpenSearchResult(obj, obj.events[0]);
            // The search result is not open in the editor within the same call; one host frame
            // later it is.
            return TextEditorManager.TheCodeEditor.GetDocument(obj.events[0]) != null;
        });
        Assert.False(openAtOnce);
        Assert.Contains("editor objects/obj_b/Step_0.gml", fx.Run("frames 1", "print editor"));
    }

    [Fact]
    public void LanguageStringsComeFromTheShippedFile() =>
        Assert.Equal("Lint Messages", fx.OnUiThread(() => FeatherModule.Instance.HACK_Language_GetString("Feather_LintMessages_Title")));
}
