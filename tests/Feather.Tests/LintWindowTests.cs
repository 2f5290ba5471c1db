/*
 * Drives the Lint Messages window of the shared host through text commands (click, row, text,
 * menu, hotkey) and checks the printed window tree, clipboard, draw list and editor. Every test
 * first opens a fresh copy of the LintWin project, which has four messages. A test that changes
 * shared state, such as a preference, a sort or a window width, sets it back so later tests see
 * the defaults. Codes pulls the lint codes out of printed rows in order, so that filtering and
 * sorting can be compared as arrays.
 */
using System.Linq;
using System.Text.RegularExpressions;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using Xunit;

namespace Feather.Tests;

[Collection("host")]
public class LintWindowTests
{
    /// <summary>
    /// Rows prints only the list panel, while Lint prints the whole window, including its buttons
    /// and count labels.
    /// </summary>
    private const string Rows = "print window ErrorsPanel";
    private const string Lint = "print window Lint Messages";
    /// <summary>
    /// Preference key for GM2017's severity; the severity tests set it back to Suggestion
    /// afterwards.
    /// </summary>
    private const string Severity = "cloud.Feather Settings.Message Severity.GM2017";
    private readonly HostFixture fx;

    public LintWindowTests(HostFixture fx) => this.fx = fx;

    /// <summary>
    /// Takes every code that sits between "| " and " |" in a printed row, in output order; e.g. "|
    /// [LintWarn.png] | GM2044 | ..." yields GM2044.
    /// </summary>
    private static string[] Codes(string output) => Regex.Matches(output, @"\| (GM\d+) \|").Select(m => m.Groups[1].Value).ToArray();

    /// <summary>
    /// First throws when no window has this name, so every caller relies on the project having
    /// already opened the lint window; it is only called inside OnUiThread here.
    /// </summary>
    private static Window LintWindow() => WindowManager.Instance.Windows.OfType<Window>().First(w => w.Name == "LintMessagesWindow");

    [Fact]
    public void RowsAndCountsShowInTheDiagnosticsTab()
    {
        fx.Open("LintWin");
        string output = fx.Run(Lint);
        Assert.Contains("\"2 Errors\"", output);
        Assert.Contains("\"1 Warnings\"", output);
        Assert.Contains("\"1 Suggestions\"", output);
        Assert.Contains("| [LintWarn.png] | GM2044 | Local variable '_x' is already declared. | [icon:GMScript] | Alpha | 4 | 9", output);
        // Default order of the four messages, which the sort tests start from.
        Assert.Equal(new[] { "GM2044", "GM2017", "GM1021", "GM1000" }, Codes(output));
        Assert.Equal("Diagnostics", fx.OnUiThread(() => WindowManager.Instance.DockTabOf(LintWindow()).Name));
    }

    [Theory]
    [InlineData("hotkey feather_lint_messages_show")]
    [InlineData("run feather_lint_messages_show")]
    [InlineData("run show_syntax_errors")]
    public void ShowBringsTheWindowForward(string show)
    {
        fx.Open("LintWin");
        // Editing Alpha first puts the editor in front, so the show command has to bring the lint
        // window forward; the '*' prefix is what the test reads as being in front.
        Assert.DoesNotContain("* Window LintMessagesWindow", fx.Run("edit Alpha", "print windows"));
        Assert.Contains("* Window LintMessagesWindow", fx.Run(show, "print windows"));
    }

    [Theory]
    [InlineData("ButtonErrorsFilter", "GM1021", "2 Errors")]
    [InlineData("ButtonWarningsFilter", "GM2044", "1 Warnings")]
    [InlineData("ButtonSuggestionsFilter", "GM2017", "1 Suggestions")]
    public void SeverityTogglesHideAndShowTheirRows(string button, string code, string label)
    {
        fx.Open("LintWin");
        // The same toggle is clicked twice: the first click releases it and hides that severity's
        // rows, and the second presses it and shows them again. The label count stays the same
        // either way.
        string hidden = fx.Run("click " + button, Lint);
        string shown = fx.Run("click " + button, Lint);
        Assert.Contains($"{button} \"{label}\" [released", hidden);
        Assert.DoesNotContain(code, Codes(hidden));
        Assert.Contains($"{button} \"{label}\" [pressed", shown);
        Assert.Contains(code, Codes(shown));
    }

    [Fact]
    public void FilterTextAppliesOnInputAndClears()
    {
        fx.Open("LintWin");
        // 'THING' matches the 'spawnThing' in GM1021's message, so the filter does not require the
        // same letter case.
        Assert.Equal(new[] { "GM1021" }, Codes(fx.Run("text TextBoxMessageFilter THING", Rows)));
        string cleared = fx.Run("click ButtonCancelTextFilter", Lint);
        Assert.Contains("TextBoxMessageFilter \"\"", cleared);
        // The cancel button both empties the text box and brings back all four rows.
        Assert.Equal(4, Codes(cleared).Length);
    }

    [Theory]
    [InlineData("ButtonSortByCode", "GM2044", "GM1000")]
    [InlineData("ButtonSortByMessage", "GM1021", "GM2017")]
    [InlineData("ButtonSortByResource", "GM1021", "GM2044")]
    public void SortButtonsSwitchBetweenDescendingAndAscending(string button, string firstDescending, string firstAscending)
    {
        // The first click sorts descending and the second ascending; e.g. by code, descending
        // starts with GM2044 and ascending with GM1000.
        fx.Open("LintWin");
        string descending = fx.Run("click " + button, Lint);
        string ascending = fx.Run("click " + button, Lint);
        // Two more clicks put the sort back on resource, ascending, which gives the default order
        // that the other tests expect.
        fx.Run("click ButtonSortByResource", "click ButtonSortByResource");
        Assert.Matches($"{button} \"\\w+\" \\[pressed, ArrowDown.png\\]", descending);
        Assert.Matches($"{button} \"\\w+\" \\[pressed, ArrowUp.png\\]", ascending);
        // Only the pressed button shows the sort direction; the two other sort buttons print as
        // released with the up arrow.
        Assert.Equal(2, Regex.Matches(ascending, @"^ +ToggleButton ButtonSortBy\w+ ""\w+"" \[released, ArrowUp.png\]", RegexOptions.Multiline).Count);
        Assert.Equal(firstDescending, Codes(descending)[0]);
        Assert.Equal(firstAscending, Codes(ascending)[0]);
    }

    [Fact]
    public void ClickSelectsAndCtrlClickAddsToTheSelection()
    {
        fx.Open("LintWin");
        // Rows are numbered from 1 in printed order, so row 1 is GM2044 and row 3 is GM1021; the
        // ctrl click adds row 3 instead of replacing row 1.
        string two = fx.Run("row MessagesListBox 1", "row MessagesListBox 3 ctrl", "run feather_lint_message_copy", "print clipboard");
        string one = fx.Run("row MessagesListBox 2", "run feather_lint_message_copy", "print clipboard");
        Assert.Contains("clipboard: 2", two);
        Assert.Contains("  W GM2044", two);
        Assert.Contains("  E GM1021", two);
        // A clipboard line is severity letter, code, message, resource and line:column. The plain
        // click on row 2 replaced the earlier two-row selection.
        Assert.Contains("clipboard: 1\n  S GM2017 Inconsistent naming. Recommended name is '_badName'. Alpha 5:9", one);
    }

    [Fact]
    public void HoverHighlightsTheRowUnderTheMouse()
    {
        fx.Open("LintWin");
        string draw = fx.Run("row MessagesListBox 2 hover", "print draw");
        // Row 2 is drawn at y 24, so rows are 24 pixels tall; only the hovered row gets the
        // highlight quad, and rows 1 (y 0) and 3 (y 48) get none.
        Assert.Matches(@"\[MessagesListBox\] quad @0,24 \S+ #0000ffff", draw);
        Assert.DoesNotMatch(@"\[MessagesListBox\] quad @0,(0|48)", draw);
    }

    [Fact]
    public void SelectAllAndCopyPutEveryRowOnTheClipboard()
    {
        fx.Open("LintWin");
        // Select All covers all four messages, although only row 1 was selected before.
        string output = fx.Run("row MessagesListBox 1", "run feather_lint_message_select_all", "run feather_lint_message_copy", "print clipboard");
        Assert.Contains("clipboard: 4", output);
        Assert.Contains("  E GM1021 The function or script 'spawnThing' does not exist. obj_b.Step_0 1:1", output);
    }

    [Fact]
    public void SelectAllAndCopyHotkeysWorkAgainAfterTheWindowIsReopened()
    {
        fx.Open("LintWin");
        // Turning Feather off and on reopens the window, and the Select All and Copy hotkeys must
        // still reach it afterwards.
        Assert.Contains("clipboard: 4", fx.Run("pref cloud.Feather Settings.Enabled false", "pref cloud.Feather Settings.Enabled true",
            "row MessagesListBox 1", "hotkey Select All", "hotkey Copy", "print clipboard"));
    }

    [Fact]
    public void ContextMenuCopiesAndSelectsAllAndOffersMessageEntriesForOneRow()
    {
        fx.Open("LintWin");
        // A right-click on a single row offers the per-message entries. After Select All, the same
        // right-click has four rows selected and leaves Go to Issue out.
        string single = fx.Run("row MessagesListBox 2", "row MessagesListBox 2 rclick", "menu Copy", "print clipboard");
        fx.Run("row MessagesListBox 2 rclick", "menu Select All");
        string many = fx.Run("row MessagesListBox 2 rclick");
        Assert.Contains("MenuEntry Go to Issue", single);
        Assert.Contains("SubMenuEntry Configure 'GM2017' Severity", single);
        Assert.Contains("clipboard: 1", single);
        Assert.DoesNotContain("Go to Issue", many);
        // The menu from the last right-click is still open, so Copy here copies the four rows that
        // Select All selected.
        Assert.Contains("clipboard: 4", fx.Run("menu Copy", "print clipboard"));
    }

    [Theory]
    [InlineData("Error", "Error", "3 Errors")]
    [InlineData("Warn", "Warning", "2 Warnings")]
    [InlineData("Ignore", "Ignore", "0 Suggestions")]
    public void ConfiguredSeverityIsSavedAndReanalysed(string entry, string saved, string label)
    {
        fx.Open("LintWin");
        // After a severity is chosen, wait lets the reanalysis finish before the window and the
        // stored preference are printed; e.g. Error moves GM2017 into the errors, so 2 Errors
        // becomes 3.
        string output = fx.Run("row MessagesListBox 2", "row MessagesListBox 2 rclick", "menu Configure 'GM2017' Severity", "menu " + entry,
            "wait", Lint, "print prefs " + Severity);
        // GM2017 is set back to Suggestion before the asserts, so a failed assert does not leave
        // the changed severity for other tests.
        fx.Run($"pref {Severity} Suggestion");
        Assert.Contains($"{Severity} = {saved}", output);
        Assert.Contains(label, output);
        // With Ignore, GM2017 leaves the list; with the other two choices it stays, under another
        // severity.
        Assert.Equal(entry != "Ignore", Codes(output).Contains("GM2017"));
    }

    [Fact]
    public void GoToPreferenceOpensThePreferencesAtTheSeverityKey()
    {
        fx.Open("LintWin");
        string output = fx.Run("row MessagesListBox 2", "row MessagesListBox 2 rclick", "menu Configure 'GM2017' Severity", "menu Go To Preference");
        // The preferences open at the key with its current value, which is still the default
        // Suggestion here.
        Assert.Contains($"[preferences opened at {Severity} = Suggestion]", output);
    }

    [Theory]
    [InlineData("row MessagesListBox 1 dclick", "scripts/Alpha/Alpha.gml, cursor 4:11")]
    [InlineData("row MessagesListBox 2 rclick\nmenu Go to Issue", "scripts/Alpha/Alpha.gml, cursor 5:16")]
    [InlineData("row MessagesListBox 4 dclick", "objects/obj_b/Step_0.gml, cursor 2:6")]
    public void GoToIssueOpensTheEditorAtTheMessage(string commands, string editor)
    {
        // The editor goes to the message's token as if selecting it: the cursor ends after the token.
        fx.Open("LintWin");
        // Row 2 is selected first, so the double-click cases show that going to an issue follows
        // the clicked row and not the selection.
        fx.Run("row MessagesListBox 2");
        // A newline in the data splits it into several host commands. GM2044 at Alpha 4:9 gives
        // cursor 4:11, two columns on, just after the two-character '_x'.
        Assert.Contains("editor " + editor, fx.Run(commands.Split('\n').Append("print editor").ToArray()));
    }

    [Fact]
    public void GoToADotTokenGoesToTheEndOfThePathBeforeIt()
    {
        fx.Open("LintWin");
        // Alpha becomes one line, so the '.' token at column 8 is the one in list[0].size.
        fx.Run("file scripts/Alpha/Alpha.gml list[0].size = 1;", "wait");
        fx.OnUiThread(() => DalroMex.Feather.Utility.DocumentUtility.GoToToken(new DalroMex.Feather.GML.Lexer.Token
            { Value = ".", Line = 1, Column = 8, Resource = SolbeTec.Resources.ProjectInfo.Current.FindResourceByName("Alpha") }));
        // The path before the dot is 'list[0]', seven characters, so the cursor lands at column 8,
        // just after it; two host frames run before the editor is read.
        Assert.Contains("editor scripts/Alpha/Alpha.gml, cursor 1:8", fx.Run("frames 2", "print editor"));
    }

    [Fact]
    public void PlaceIsSavedWithTheProjectLayoutAndRestored()
    {
        string dir = fx.Open("LintWin");
        // The width is set to 700 pixels before the project closes, so the restored value can be
        // told apart from the 1000 set at the end.
        fx.OnUiThread(() => LintWindow().Width = new GUIAlignmentInput(700, eGUIAlignmentMode.PixelSpace));
        fx.Run("close");
        // The window is closed by hand after the project closes, so reopening the project has to
        // recreate it from the saved layout.
        fx.OnUiThread(() => LintWindow().Close());
        string output = fx.Run("open " + dir, "print windows");
        (float width, string tab) = fx.OnUiThread(() => (LintWindow().Width.value, WindowManager.Instance.DockTabOf(LintWindow())?.Name));
        // The width is set back to 1000 pixels before the asserts, so later tests see the same
        // window size whether or not this test passes.
        fx.OnUiThread(() => LintWindow().Width = new GUIAlignmentInput(1000, eGUIAlignmentMode.PixelSpace));
        Assert.Equal((700f, "Diagnostics"), (width, tab));
        Assert.Contains("Window LintMessagesWindow \"Lint Messages\" [docked]", output);
    }
}
