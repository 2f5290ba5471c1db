/*
 * Integration tests of Feather's lint messages. Each test opens the Lint project through the
 * shared HostFixture and drives the IDE with text commands passed to fx.Run. It reads messages
 * back either from the printed lint window or, through Messages, from the analysis context of a
 * resource. Commands such as file, edit, type and pref change the project or the preferences, and
 * wait lets the analysis they start finish before anything is read. Tests that change preferences
 * set them back in a finally block, so the tests that follow see the values they expect.
 */
using System.Collections.Generic;
using System.Linq;
using DalroMex.Feather;
using SolbeTec.Resources;
using Xunit;

namespace Feather.Tests;

/// <summary>
/// Joins the xUnit collection named host; tests of one collection do not run in parallel, which
/// matters because these tests change shared preferences and project files.
/// </summary>
[Collection("host")]
public class AnalysisTests
{
    /// <summary>
    /// Prefix of a preference command: the appended text gives "Name = value" under the Feather
    /// settings key, as in Pref + "MaxDereferenceCount = 1".
    /// </summary>
    private const string Pref = "pref cloud.Feather Settings.";
    private readonly HostFixture fx;

    public AnalysisTests(HostFixture fx) => this.fx = fx;

    /// <summary>The messages of a script's (an object's first event's) context: "code line:column content", with their severities.</summary>
    private List<(string Text, LintType Type)> Messages(string resource) => fx.OnUiThread(() =>
    {
        ResourceBase r = ProjectInfo.Current.FindResourceByName(resource);
        // An object's messages sit in the context of its first event, a script's in the resource
        // itself. Line and column print as the start token holds them. The theory below expects
        // "if (true) break;" at 1:11, where break follows ten characters, so both read 1-based.
        return FeatherModule.Instance.Project.Contexts[(r as GMObject)?.events[0] ?? r].Messages
            .Select(m => ($"{m.Code} {m.StartToken.Line}:{m.StartToken.Column} {m.Content}", m.Type)).ToList();
    });

    [Fact]
    public void OpeningAProjectShowsItsMessagesInTheLintWindow()
    {
        fx.Open("Lint");
        // Keeps only rows holding a message code, dropping the header and any other row the window
        // prints.
        string[] rows = fx.Run("print window MessagesListBox").Split('\n').Where(r => r.Contains("| GM")).ToArray();
        Assert.Equal(3, rows.Length);
        // Each of the three messages is checked by icon, code and text, and by its trailing
        // fields: the resource (an object event appears as obj_a.Create_0) and two numbers.
        Assert.Contains(rows, r => r.Contains("[LintError.png] | GM1000 | No enclosing loop from which to break.") && r.TrimEnd().EndsWith("| Bad | 1 | 1"));
        Assert.Contains(rows, r => r.Contains("[LintError.png] | GM1021 | The function or script 'missingThing' does not exist.") && r.TrimEnd().EndsWith("| Bad | 2 | 1"));
        Assert.Contains(rows, r => r.Contains("[LintSuggestion.png] | GM2017 | Inconsistent naming. Recommended name is 'maxHp'.") && r.TrimEnd().EndsWith("| obj_a.Create_0 | 1 | 1"));
    }

    [Theory]
    [InlineData("while (false) break;\\ndoubleIt(1);", null, LintType.None)]
    [InlineData("if (true) break;", "GM1000 1:11 No enclosing loop from which to break.", LintType.Error)]
    [InlineData("switch (1) { case 1: continue; }", "GM1001 1:22 No enclosing loop from which to continue.", LintType.Error)]
    [InlineData("var _n = nothing(1);", "GM1021 1:10 The function or script 'nothing' does not exist.", LintType.Error)]
    [InlineData("var _a = 1;\\nvar _a = 2;", "GM2044 2:5 Local variable '_a' is already declared.", LintType.Warning)]
    [InlineData("function f(_a) { var Max_Hp = _a; }", "GM2017 1:22 Inconsistent naming. Recommended name is '_maxHp'.", LintType.Suggestion)]
    [InlineData("function vec_2() constructor { }", "GM2017 1:10 Inconsistent naming. Recommended name is 'Vec2'.", LintType.Suggestion)]
    [InlineData("enum dir { Up_Left }", "GM2017 1:6 Inconsistent naming. Recommended name is 'DIR'.|GM2017 1:12 Inconsistent naming. Recommended name is 'UP_LEFT'.", LintType.Suggestion)]
    [InlineData("var _a = (1;", "GM1100 1:10 Syntax Error", LintType.Error)]
    [InlineData("var _s = \"open;", "GM1100 1:10 Syntax Error", LintType.Error)]
    public void ChangedScriptOnDiskGivesTheMessagesOfItsCode(string code, string expected, LintType type)
    {
        fx.Open("Lint");
        // wait lets the analysis of the changed file finish before Messages reads the context.
        fx.Run("file scripts/T/T.gml " + code, "wait");
        List<(string Text, LintType Type)> messages = Messages("T");
        // Assert.Equal compares the sequences in order, so the enum case must report the enum name
        // before its member.
        Assert.Equal(expected?.Split('|') ?? new string[0], messages.Select(m => m.Text));
        Assert.All(messages, m => Assert.Equal(type, m.Type));
    }

    [Fact]
    public void SeverityProfileBlocklistAndDereferenceLimitChangeTheMessages()
    {
        fx.Open("Lint");
        try
        {
            fx.Run(Pref + "Naming Rules.NameBlocklist = _temp", Pref + "MaxDereferenceCount = 1",
                Pref + "Message Severity.GM1065 = Warning", Pref + "Message Severity.GM1000 = Suggestion",
                "file scripts/T/T.gml var _temp = _s.a.b;\\nvar _ok = _s.a;", "wait");
            Assert.Equal(new[] { ("GM2017 1:5 Inconsistent naming. Recommended name is '_temp1'.", LintType.Suggestion),
                ("GM1065 1:13 Excessive dot dereferences.", LintType.Warning) }, Messages("T"));
            // GM1000 in Bad now reports at Suggestion, the lowered severity.
            Assert.Equal(LintType.Suggestion, Messages("Bad")[0].Type);

            // The minimum profile leaves out exhaustive rules (GM2017); GM1065 has no profile entry.
            fx.Run(Pref + "Message Severity.Profile = minimum", "wait");
            Assert.Equal(new[] { "GM1065 1:13 Excessive dot dereferences." }, Messages("T").Select(m => m.Text));
            // obj_a's only message was the GM2017 naming suggestion, so the minimum profile leaves
            // it none.
            Assert.Empty(Messages("obj_a"));
        }
        finally
        {
            // Sets every preference changed above back, including the profile, so later tests of
            // the collection get exhaustive analysis, Error for GM1000 and no GM1065.
            fx.Run(Pref + "Message Severity.Profile = exhaustive", Pref + "Message Severity.GM1000 = Error",
                Pref + "Message Severity.GM1065 = None", Pref + "MaxDereferenceCount = 25", Pref + "Naming Rules.NameBlocklist = ", "wait");
        }
    }

    [Fact]
    public void TypingIsReanalysedAfterTheParseDelayAndOnSave()
    {
        fx.Open("Lint");
        try
        {
            fx.Run(Pref + "DocumentParseDelayMs = 60000", "edit Bad 1 1", "type //", "wait");
            Assert.Contains(Messages("Bad"), m => m.Text.StartsWith("GM1000"));
            // Saving analyses the file at once, without the delay, so GM1000 is gone.
            fx.Run("save");
            Assert.DoesNotContain(Messages("Bad"), m => m.Text.StartsWith("GM1000"));

            // Two backspaces remove the slashes again; under the long delay the message has not
            // come back yet.
            fx.Run("type \\b\\b", "wait");
            Assert.DoesNotContain(Messages("Bad"), m => m.Text.StartsWith("GM1000"));
            // With the shorter delay the pending edit is analysed within the wait and GM1000
            // returns.
            fx.Run(Pref + "DocumentParseDelayMs = 250", "wait");
            Assert.Contains(Messages("Bad"), m => m.Text.StartsWith("GM1000"));
        }
        finally
        {
            // Only the delay was changed; it is set back even when an assertion fails.
            fx.Run(Pref + "DocumentParseDelayMs = 250");
        }
    }
}
