using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using SolbeTec.Host;
using Xunit;

namespace Feather.Tests;

/// <summary>
/// One IDE stand-in with the plug-in for the whole test run (the plug-in starts once per process),
/// on its own UI thread. Tests type host commands and read what the host prints.
/// </summary>
public sealed class HostFixture : IDisposable
{
    private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
    private readonly StringWriter output = new StringWriter();
    private HostCommands commands;

    public HostFixture()
    {
        UserDirectory = Directory.CreateTempSubdirectory("feather-user").FullName;
        new Thread(() =>
        {
            foreach (Action action in work.GetConsumingEnumerable())
                action();
        }) { IsBackground = true }.Start();
        OnUiThread(() =>
        {
            Host.Start(typeof(global::Feather.Ui.EntryPoint).Assembly, output, UserDirectory);
            commands = new HostCommands(Host);
        });
    }

    public PluginHost Host { get; } = new PluginHost();

    public string UserDirectory { get; }

    /// <summary>Runs the action on the host's UI thread and waits for it.</summary>
    public T OnUiThread<T>(Func<T> func)
    {
        T result = default;
        Exception error = null;
        using var done = new ManualResetEventSlim();
        work.Add(() =>
        {
            try { result = func(); }
            catch (Exception e) { error = e; }
            done.Set();
        });
        done.Wait();
        if (error != null) throw new Exception("on the UI thread", error);
        return result;
    }

    public void OnUiThread(Action action) => OnUiThread(() => { action(); return 0; });

    /// <summary>Types the commands into the host and gives back what it printed.</summary>
    public string Run(params string[] lines) => OnUiThread(() =>
    {
        output.GetStringBuilder().Clear();
        foreach (string line in lines)
            commands.Run(line);
        return output.ToString();
    });

    /// <summary>Opens a fresh copy of a test project (tests/Feather.Tests/Projects/name) and gives its folder.</summary>
    public string Open(string name)
    {
        string dir = Directory.CreateTempSubdirectory("feather-" + name).FullName;
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Projects", name), "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(dir, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "Projects", name), file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        Run("open " + dir);
        return dir;
    }

    public void Dispose()
    {
        OnUiThread(() => Host.Exit());
        work.CompleteAdding();
    }
}

[CollectionDefinition("host")]
public sealed class HostCollection : ICollectionFixture<HostFixture>
{
}
