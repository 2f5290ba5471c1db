/*
 * Exercises the plug-in's reference commands on a fresh copy of the Refs project. The tests step
 * through the occurrences of a variable, list them in the search output, rename identifiers across
 * scripts and resolve a dotted path to a variable. The edit command places the editor cursor as
 * resource, optional event, line and column. Editor runs the given commands and then prints the
 * editor. A few tests call plug-in types directly on the UI thread.
 */
using System.IO;
using System.Linq;
using DalroMex.Feather;
using DalroMex.Feather.GUI.Gadgets;
using SolbeTec.Plugins.MiscPlugins.Feather.Utility;
using SolbeTec.Resources;
using Xunit;

namespace Feather.Tests;

[Collection("host")]
public class ReferencesTests
{
    private readonly HostFixture fx;

    public ReferencesTests(HostFixture fx) => this.fx = fx;

    /// <summary>
    /// Appends "print editor", so the output ends with the editor's file, cursor and text after the
    /// given commands.
    /// </summary>
    private string Editor(params string[] commands) => fx.Run(commands.Append("print editor").ToArray());

    [Fact]
    public void EnumerateReferencesMovesTheEditorThroughTheOccurrencesBothWays()
    {
        fx.Open("Refs");
        string o = fx.Run("edit obj_hero Step_0 1 2", "hotkey Enumerate References", "print window OccurrencesGadget", "print editor");
        // The label counts the result the editor went to.
        Assert.Contains("LabelOccurrences \"'hp': occurrence 2 of 5\"", o);
        Assert.Contains("editor objects/obj_hero/Create_0.gml, cursor 1:3", o);
        // ButtonPrevious steps back from occurrence 2 to occurrence 1, at obj_enemy Create_0 2:12.
        o = Editor("click ButtonPrevious", "print window OccurrencesGadget");
        Assert.Contains("editor objects/obj_enemy/Create_0.gml, cursor 2:12", o);
        Assert.Contains("'hp': occurrence 1 of 5", o);
        // Going back from occurrence 1 wraps round to the last occurrence, at obj_hero Step_0
        // 2:15.
        Assert.Contains("editor objects/obj_hero/Step_0.gml, cursor 2:15", Editor("click ButtonPrevious"));
        // The hotkey on an occurrence of the same variable goes on to the next one; the last wraps to the first.
        Assert.Contains("editor objects/obj_enemy/Create_0.gml, cursor 2:12", Editor("hotkey Enumerate References"));
        o = Editor("click ButtonNext", "print window OccurrencesGadget");
        Assert.Contains("'hp': occurrence 2 of 5", o);
        Assert.Contains("editor objects/obj_hero/Create_0.gml, cursor 1:3", o);
    }

    [Theory]
    [InlineData("key Escape")]
    [InlineData("click ButtonClose")]
    [InlineData("close")]
    public void OccurrencesBarCloses(string command)
    {
        fx.Open("Refs");
        // The bar is opened before each way of closing it, so Active is set when the command runs.
        fx.Run("edit obj_hero Step_0 1 2", "hotkey Enumerate References");
        Assert.NotNull(fx.OnUiThread(() => OccurrencesGadget.Active));
        // Every way of closing removes the gadget from the window list and clears the static
        // Active.
        Assert.DoesNotContain("OccurrencesGadget", fx.Run(command, "print windows"));
        Assert.Null(fx.OnUiThread(() => OccurrencesGadget.Active));
    }

    [Fact]
    public void FindAllReferencesFillsTheSearchOutput()
    {
        string dir = fx.Open("Refs");
        // The project folder and carriage returns are stripped, so the expected text can use
        // relative paths and plain \n breaks.
        string o = fx.Run("edit obj_enemy Create_0 2 12", "hotkey Find All References", "print search").Replace(dir + "/", "").Replace("\r", "");
        Assert.Contains("[search output panel: 6 entries]", o);
        // Columns point at 'hp' itself; e.g. 'obj_hero.' is nine characters, so obj_hero.hp gives
        // column 10 in obj_enemy.
        Assert.Contains(string.Join("\n  ", "search output: 6",
            "objects/obj_enemy/Create_0.gml(2,10): objectEvent obj_enemy-Create: obj_hero.hp = global.level;",
            "objects/obj_hero/Create_0.gml(1,1): objectEvent obj_hero-Create: hp = MAX_HP;",
            "objects/obj_hero/Step_0.gml(1,1): objectEvent obj_hero-Step: hp -= 1;",
            "objects/obj_hero/Step_0.gml(2,5): objectEvent obj_hero-Step: if (hp < 0) hp = 0;",
            "objects/obj_hero/Step_0.gml(2,13): objectEvent obj_hero-Step: if (hp < 0) hp = 0;",
            "SearchReplace_Complete"), o);
    }

    [Fact]
    public void RenameIdentifierRenamesEveryReferenceAndReanalyses()
    {
        string dir = fx.Open("Refs");
        // The dialog opens with the old name filled in and selected, so typed text replaces it.
        string o = fx.Run("edit obj_hero Step_0 1 2", "hotkey Rename Identifier", "print window Rename Identifier");
        Assert.Contains("Label LabelOldIdentifier \"Rename 'hp' to:\"", o);
        Assert.Contains("TextBox TextBoxNewIdentifier \"hp\" [selected]", o);
        // After apply and wait, Find All References runs again to check the reanalysed project
        // under the new name.
        o = Editor("text TextBoxNewIdentifier life", "click ButtonApply", "wait", "hotkey Find All References");
        // The open editor gets the edit (not saved); the other scripts are written.
        Assert.Contains("editor objects/obj_hero/Step_0.gml (modified)", o);
        Assert.Contains("| if (life < 0) life = 0;", o);
        // Step_0 is open in the editor, so its file on disk still starts with the old name.
        Assert.StartsWith("hp -= 1;", File.ReadAllText(dir + "/objects/obj_hero/Step_0.gml"));
        Assert.StartsWith("life = MAX_HP;", File.ReadAllText(dir + "/objects/obj_hero/Create_0.gml"));
        Assert.Contains("obj_hero.life = global.level;", File.ReadAllText(dir + "/objects/obj_enemy/Create_0.gml"));
        // The new name still has six search entries, the same count that 'hp' had before the
        // rename.
        Assert.Contains("[search output panel: 6 entries]", o);
    }

    [Fact]
    public void AWriteThatCannotBeQueuedFailsInsteadOfBeingLost()
    {
        fx.Open("Refs");
        // A room without creation code has no file to write to.
        var e = Assert.ThrowsAny<System.Exception>(() => fx.OnUiThread(() =>
            global::Feather.Ui.InactiveDocumentHandler.TryCreate(new GMRoom { name = "rm_without_code" }).SetContents("x = 1;")));
        Assert.IsType<System.ArgumentNullException>(e.InnerException);
    }

    [Fact]
    public void RenameIdentifierLeavesTheSameNamedLocalOfAnotherFunction()
    {
        fx.Open("Refs");
        // Util 5:10 is on the local 'total' of count_up, as the path-resolution cases show; only
        // that function's 'total' becomes 'sum'.
        string o = Editor("edit Util 5 10", "hotkey Rename Identifier", "text TextBoxNewIdentifier sum", "click ButtonApply", "wait");
        Assert.Contains("|     var sum = n + 1;", o);
        Assert.Contains("|     return sum;", o);
        // The other function keeps its own local 'total' and its use with MAX_HP.
        Assert.Contains("|     var total = 5;", o);
        Assert.Contains("|     return total * MAX_HP;", o);
    }

    [Fact]
    public void RenameIdentifierRenamesAnAssetAndRefusesABuiltIn()
    {
        fx.Open("Refs");
        string o = fx.Run("edit obj_hero Create_0 4 3", "hotkey Rename Identifier", "print dialog", "print windows");
        Assert.Contains("Cannot Rename: This identifier cannot be renamed.", o);
        Assert.DoesNotContain("RefactorDialog", o);
        o = Editor("edit obj_hero Create_0 4 24", "hotkey Rename Identifier", "text TextBoxNewIdentifier spr_player", "click ButtonApply", "wait");
        Assert.Contains("| sprite_index = spr_player;", o);
        // Renaming an asset also renames the resource, so the project finds it under the new name.
        Assert.NotNull(fx.OnUiThread(() => ProjectInfo.Current.FindResourceByName("spr_player")));
    }

    [Fact]
    public void RenameWithAScriptThatFailsToParseShowsTheFailureWindow()
    {
        fx.Open("Refs");
        // The escaped \n makes Util end after an unclosed '{', so the rename cannot rewrite it and
        // the failure window opens.
        string o = fx.Run("file scripts/Util/Util.gml function f()\\n{\\n", "edit obj_hero Step_0 1 2", "hotkey Rename Identifier",
            "text TextBoxNewIdentifier life", "click ButtonApply", "wait", "print window Rewrite Failed");
        Assert.Contains("RewriteFailedWindow RefactorFailedDialog \"Rewrite Failed\"", o);
        Assert.Contains("Label \"Unclosed '{'\"", o);
        Assert.Contains("editor scripts/Util/Util.gml, cursor 2:2", Editor("row TableListBox 1 dclick"));
    }

    /// <summary>
    /// Each case places the context at a line and column counted from 1 and expects "kind
    /// identifier context prefix", or null when nothing resolves; e.g. 'self.z' in obj_hero gives
    /// an instance variable of obj_hero with prefix 'self.'.
    /// </summary>
    [Theory]
    [InlineData("Util", null, 5, 10, "total", "Local total count_up ")]
    [InlineData("Util", null, 1, 1, "total", null)]
    [InlineData("obj_enemy", "Create_0", 2, 1, "obj_hero.hp", "Instance hp obj_hero obj_hero.")]
    [InlineData("obj_enemy", "Create_0", 2, 1, "global.level", "Global level global global.")]
    [InlineData("obj_enemy", "Create_0", 2, 1, "E.b", "EnumMember b E E.")]
    [InlineData("obj_hero", "Create_0", 2, 1, "self.z", "Instance z obj_hero self.")]
    [InlineData("obj_hero", "Create_0", 2, 1, "nothing", null)]
    public void ResolveVariableFromPath(string resource, string ev, int line, int col, string path, string expected)
    {
        fx.Open("Refs");
        string got = fx.OnUiThread(() =>
        {
            ResourceBase r = ProjectInfo.Current.FindResourceByName(resource);
            if (ev != null)
                r = ((GMObject)r).events.First(e => e.name == ev);
            // The line and column are moved to count from 0 before the call, which gives back the
            // local, global and self contexts at that spot.
            ContextUtility.ResolveContextAtPosition(FeatherModule.Instance.Project.Contexts[r], line - 1, col - 1,
                out ResourceContext local, out ResourceContext global, out ResourceContext self);
            var (v, prefix, _) = ContextUtility.ResolveVariableFromPath(path, local, global, self);
            // A variable that does not resolve maps to null, which matches the null expectations;
            // the third tuple element is not used.
            return v == null ? null : $"{v.Kind} {v.Identifier} {v.Context.Name} {prefix}";
        });
        Assert.Equal(expected, got);
    }
}
