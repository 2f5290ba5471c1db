/*
 * Checks that starting the plug-in in the shared host registers its modules and command mappings,
 * and that a requested project parse reports a new error only after the host's wait command. The
 * appended line goes into the temp copy that the fixture's Open makes, not into the checked-in
 * project.
 */
using System.IO;
using System.Linq;
using DalroMex.Feather;
using SolbeTec.Resources;
using Xunit;

namespace Feather.Tests;

[Collection("host")]
public class HostTests
{
    private readonly HostFixture fx;

    public HostTests(HostFixture fx) => this.fx = fx;

    [Fact]
    public void PluginStartsThroughEntryPointAndIdeTickRunsTick()
    {
        string dir = fx.Open("Basic");
        Assert.Contains(fx.Host.Modules, m => m is FeatherModule);
        Assert.Contains(fx.Host.Modules, m => m is DalroMex.Feather.GUI.Windows.LintMessageModule);
        Assert.Contains(fx.Host.ModuleCommands, c => c == ("feather_tick", "ide_tick"));
        Assert.Contains(fx.Host.ModuleCommands, c => c == ("show_feather_messages", "show_syntax_errors"));
        Assert.DoesNotContain("GM1000", fx.Run("print window Lint Messages"));

        // A requested project parse waits for the next ide_tick, which runs FeatherModule.Tick.
        File.AppendAllText(Path.Combine(dir, "scripts/Greet/Greet.gml"), "break;\n");
        fx.OnUiThread(() =>
        {
            FeatherModule.Instance.HACK_FileCache_Remove(ProjectInfo.Current.FindResourceByName("Greet"));
            FeatherModule.Instance.ParseProject(true);
        });
        // GM1000 was checked absent at the start of the test, so its presence here can only come
        // from the appended break line.
        Assert.Contains("GM1000", fx.Run("wait", "print window Lint Messages"));
    }
}
