// Example host: dotnet run --project examples/Host -- <project folder> [commands file]; typed commands come from the file or standard input.
using System;
using System.IO;
using SolbeTec.Host;

var host = new PluginHost();
host.Start(Path.Combine(AppContext.BaseDirectory, "Feather.dll"), Console.Out);
var commands = new HostCommands(host);
if (args.Length > 0)
    commands.Run("open " + args[0]);
using (TextReader input = args.Length > 1 ? File.OpenText(args[1]) : Console.In)
    commands.RunAll(input);
host.Exit();
