/*
 * Integration tests of Feather's code-editor features on the Editor project: underlines, the
 * quick-fix icon and its menu, hover tooltips and completion. Each test opens the project through
 * the shared HostFixture and drives the editor with text commands such as edit, type, hover,
 * click, key and complete. It then checks what the print commands output. Bare hover positions are
 * a line and a column, while those after "editor" are panel coordinates. Labels and Underline turn
 * tooltip and underline output into comparable strings, and preferences a test changes are set
 * back in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DalroMex.Feather;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using YYCodeEditor;
using Xunit;

namespace Feather.Tests;

[Collection("host")]
public class EditorTests
{
    /// <summary>
    /// Colour suffixes the printed editor puts after an underline row, telling errors from
    /// suggestions.
    /// </summary>
    private const string Error = " #d40c0dff", Suggestion = " #56c0f2ff";
    private readonly HostFixture fx;

    public EditorTests(HostFixture fx) => this.fx = fx;

    /// <summary>
    /// Single throws unless exactly one document with one view is open; that view's Viewer holds
    /// the TextEditorPanel.
    /// </summary>
    private static TextEditorPanel Panel() => (TextEditorPanel)TextEditorManager.TheCodeEditor.Documents.Single().Views.Single().Viewer;

    /// <summary>The text of the Labels printed, joined (a tooltip's signature is one Label per token).</summary>
    private static string Labels(string output) => string.Concat(Regex.Matches(output, "Label (?:\\w+ )?\"(.*)\"").Select(m => m.Groups[1].Value));

    private static string Underline(int from, int length, string colour) => "| " + new string(' ', from) + new string('~', length) + colour;

    [Fact]
    public void UnderlinesFollowTypingAndAreResetWhenTheCodeIsAnalysedAgain()
    {
        fx.Open("Editor");
        // The unknown name missing_fn, ten characters long, is underlined as an error from index
        // 0.
        string shown = fx.Run("edit Tools 11 3", "wait", "print editor");
        Assert.Contains(Underline(4, 7, Suggestion), shown);
        Assert.Contains(Underline(0, 10, Error), shown);
        // Two letters typed into missing_fn: the underline grows before the analysis runs, and stays at the new name's length after.
        Assert.Contains(Underline(0, 12, Error), fx.Run("type XY", "print editor"));
        Assert.Contains(Underline(0, 12, Error), fx.Run("wait", "print editor"));
    }

    [Fact]
    public void OnlyVisibleLinesAreUnderlined()
    {
        fx.Open("Editor");
        fx.Run("edit Tools 1 1", "wait");
        fx.OnUiThread(() => Panel().MaxVisibleLines = 2);
        string shown = fx.Run("cursor 11 1", "print editor");
        Assert.Contains(Underline(4, 7, Suggestion), shown);
        Assert.DoesNotContain(Underline(9, 11, Suggestion), shown);
    }

    [Fact]
    public void QuickFixIconShowsItsFixAndAClickOpensTheMenuWhoseEntryRenames()
    {
        fx.Open("Editor");
        // In the printed row, > marks the cursor line and @ the icon of a line with a quick-fix
        // action.
        Assert.Contains("  >  10 @ | var BadName", fx.Run("edit Tools 10 6", "wait", "print editor"));
        Assert.Contains("ToolTip \"Rename to '_badName' (Ctrl+Q)\"", fx.Run("hover editor 24 152"));
        Assert.Contains("MenuEntry Rename to '_badName'", fx.Run("click editor 24 152", "print menu"));
        Assert.Contains("  >  10   | var _badName = add_numbers", fx.Run("key RETURN", "wait", "print editor"));
    }

    [Fact]
    public void CreateScriptFixAddsTheScriptAndItsFile()
    {
        string dir = fx.Open("Editor");
        // The first entry of the menu at missing_fn creates the script; RETURN runs it before the
        // editor is printed.
        string shown = fx.Run("edit Tools 11 3", "wait", "run feather_open_quickfix_menu", "key RETURN", "wait", "print editor");
        Assert.True(File.Exists(Path.Combine(dir, "scripts/missing_fn/missing_fn.gml")));
        Assert.IsType<GMScript>(fx.OnUiThread(() => ProjectInfo.Current.FindResourceByName("missing_fn")));
        // With the script created, missing_fn no longer gets the error underline.
        Assert.DoesNotContain(Error, shown);
    }

    [Fact]
    public void MenuNestsPathsSeparatesGroupsAndFollowsTheKeys()
    {
        fx.Open("Editor");
        fx.Run("edit Tools 10 6", "wait");
        fx.OnUiThread(() =>
        {
            var fixes = (List<QuickFixAction>)FeatherModule.Instance.Project.Contexts[ProjectInfo.Current.FindResourceByName("Tools")].QuickFixes;
            foreach (var (group, path) in new[] { ("30_more", "More/Deeper/Fix A"), ("30_more", "More/Fix B"), ("05_first", "First fix") })
                fixes.Add(new QuickFixAction { Line = 9, ColumnStart = 4, ColumnEnd = 11, Group = group, Description = path, Action = () => fx.Host.Output.WriteLine("ran " + path) });
        });
        // The lowest group is not a preferred ("10_") one, so the tooltip names no fix.
        Assert.Contains("ToolTip \"Open Quick Fix Menu (Ctrl+Q)\"", fx.Run("hover editor 24 152"));
        string menu = fx.Run("hotkey Open QuickFix Menu", "print menu");
        Assert.Contains("\"First fix\" [hover]", menu);
        // Groups sort by name, so 05_first comes before the rename's group and 30_more comes last,
        // with a separator between groups. Slashes in a description nest it in submenus, so both
        // More paths fall under one "More >" entry.
        Assert.Equal("First fix|----|Rename to '_badName'|----|More >", string.Join("|", menu.Split('\n').Select(l => l.Trim())
            .Where(l => l.StartsWith("MenuEntry") || l.StartsWith("SubMenuEntry") || l == "----").Select(l => l == "----" ? l : l.Split('"')[1])));
        // Up wraps to the last entry, Right opens its submenu (first entry selected), Left goes back, Right again, Down, Return runs the fix.
        Assert.Matches(@"\* KeyboardContextMenu\s+SubMenuEntry Deeper ""Deeper >"" \[hover\]", fx.Run("key UP", "key RIGHT", "print menu"));
        string back = fx.Run("key LEFT", "print menu");
        Assert.Contains("* KeyboardContextMenu\n    MenuEntry First fix", back.Replace("\r", ""));
        Assert.DoesNotContain("Deeper", back);
        // RIGHT reopens More, DOWN moves from Deeper to Fix B, and RETURN runs its action, which
        // writes to the host output and closes the menu.
        string ran = fx.Run("key RIGHT", "key DOWN", "key RETURN", "print menu");
        Assert.Contains("ran More/Fix B", ran);
        Assert.Contains("no menu open", ran);
        // ESCAPE closes a menu opened by the hotkey.
        Assert.Contains("no menu open", fx.Run("hotkey Open QuickFix Menu", "key ESCAPE", "print menu"));
    }

    [Fact]
    public void HoveringAUserFunctionShowsItsSignatureAndDocumentation()
    {
        fx.Open("Editor");
        string tip = Labels(fx.Run("edit Tools 13 1", "wait", "hover 10 18"));
        Assert.Contains("function add_numbers(_a: Real, _b: Real) -> Real", tip);
        Assert.Contains("Adds two numbers.", tip);
        // Labels joins the parameter name and its text with nothing between, hence "_aThe first
        // number".
        Assert.Contains("_aThe first number", tip);
    }

    [Fact]
    public void HoverTooltipShowsWhatTheNameIs()
    {
        fx.Open("Editor");
        fx.Run("edit Tools 13 1", "wait");
        // Each pair is a line-column position and a fragment of the tooltip's joined labels there,
        // covering diagnostics with types, macros, enums, struct fields, colour values and asset
        // properties.
        foreach (var (at, expected) in new[]
                 {
                     ("10 6", "GM2017 - Inconsistent naming. Recommended name is '_badName'.BadName: Any"), ("10 32", "#macro MAX_HP 100"),
                     ("13 7", "FRUIT: Enum {  APPLE,"), ("9 6", "_p: Struct {  a: Real,  b: String,  c: Real,}"),
                     ("11 13", "c_red: RealRed (#FF0000)Hex#ff0000"), ("11 21", "Hex#ff8000R255G128B0"), ("11 29", "Hex#ff8000"),
                     ("12 82", "room_width: RealThe room's width"), ("12 23", "Size32 px, 48 pxFrames2"), ("12 33", "Volume50%"),
                     ("12 43", "FamilyCourier"), ("12 53", "Spritespr_hero"), ("12 63", "LanguageHLSL11"), ("12 72", "pth_walk: Asset.GMPath")
                 })
            Assert.Contains(expected, Labels(fx.Run("hover " + at)));
        // A colour call without number arguments gets no swatch.
        string hsv = Labels(fx.Run("hover 11 60"));
        Assert.Contains("make_colour_hsv(hue: Real", hsv);
        Assert.DoesNotContain("Hex", hsv);
    }

    [Fact]
    public void CompactTooltipsAndStructFieldLimitCutTheTooltip()
    {
        fx.Open("Editor");
        string tips;
        try
        {
            // Compact mode keeps the summary but drops parameter text. A limit of 2 shows two of
            // _p's three fields (a, b and c) and reports one omitted.
            tips = fx.Run("edit Tools 13 1", "wait", "pref cloud.Feather Settings.CompactTooltips true", "pref cloud.Feather Settings.MaxStructTooltipLength 2",
                "hover 10 18", "hover 9 6");
        }
        finally
        {
            // Sets both preferences back even if a command fails; the assertions run afterwards on
            // the captured output.
            fx.Run("pref cloud.Feather Settings.CompactTooltips false", "pref cloud.Feather Settings.MaxStructTooltipLength 5");
        }
        Assert.Contains("Adds two numbers.", Labels(tips));
        Assert.DoesNotContain("The first number", tips);
        Assert.Contains("/* 1 field(s) omitted */", tips);
    }

    [Fact]
    public void TooltipIsDismissedByAnotherLineAClickOrAKey()
    {
        fx.Open("Editor");
        fx.Run("edit Tools 13 1", "wait");
        Assert.Contains("PopupWindow", fx.Run("hover 10 18", "print windows"));
        fx.OnUiThread(() =>
        {
            WindowManager.Instance.MouseMove(Panel(), Panel().CharPosToPanelPos(8, 5).x, Panel().CharPosToPanelPos(8, 5).y);
            fx.Host.Step(2);
        });
        Assert.DoesNotContain("PopupWindow", fx.Run("print windows"));
        // A click on the editor also closes it.
        fx.Run("hover 10 18", "click editor 300 152");
        Assert.DoesNotContain("PopupWindow", fx.Run("print windows"));
        // So does a cursor key.
        fx.Run("hover 10 18", "key RIGHT");
        Assert.DoesNotContain("PopupWindow", fx.Run("print windows"));
    }

    [Fact]
    public void CompletionGivesTheVisibleNamesStartingWithTheTextAndRemembersThePick()
    {
        fx.Open("Editor");
        string list = fx.Run("edit Tools 15 1", "wait", "type ma", "complete");
        Assert.Contains("(FeatherIntellisenseProvider): 4", list);
        Assert.Contains("1. make_colour_hsv(hue, saturation, value) : Real [Function]", list);
        Assert.Contains("4. MAX_HP : Any [PreprocDirective]", list);
        // Picking MAX_HP ranks it first the next time the prefix ma is completed on a new line.
        Assert.Contains("1. MAX_HP", fx.Run("pick 4", "type \\nma", "complete"));
    }

    [Fact]
    public void CompletionKindsSpellingAndTheDefaultProviderAfterClosing()
    {
        fx.Open("Editor");
        // With no prefix the list holds every visible name; the ". " before room_width ties the
        // match to an entry that starts with that name.
        string all = fx.Run("edit Tools 15 1", "wait", "complete");
        foreach (string item in new[] { "add_numbers(_a, _b) : Callable [Function]", "Point() : constructor [Function]", "FRUIT : Struct.FRUIT [enum_name]",
                     "c_red : Real [symbol]", "BadName : Any [MacroName]", "spr_hero : Asset.GMSprite [Unknown]", ". room_width : Real [Unknown]" })
            Assert.Contains(item, all);
        Assert.DoesNotContain(". _a :", all);
        // After FRUIT. only its members are offered, APPLE first.
        Assert.Contains("1. APPLE : Real [MacroConstant]", fx.Run("type FRUIT.", "complete"));
        try
        {
            // The spelling preference is set after typing but before complete, and the list then
            // offers the US spelling make_color_hsv.
            Assert.Contains("1. make_color_hsv(", fx.Run("type \\nmake_col", "pref cloud.Languages.GML.USSpelling true", "complete"));
        }
        finally
        {
            fx.Run("pref cloud.Languages.GML.USSpelling false");
        }
        // Closing the editor hands completion back to the default SimpleISProvider.
        fx.Run("close");
        Assert.IsType<SimpleISProvider>(fx.OnUiThread(() => TextEditorManager.TheCodeEditor.IntellisenseProvider));
    }
}
