// IDE stand-in: file change notifications and the batched file writes of a source-control action.
using System;
using System.Collections.Generic;
using System.IO;
using SolbeTec.Events;

namespace SolbeTec.FileAPI
{
    public static class FileSystem
    {
        /// <summary>(changed paths, deleted paths), forward slashes.</summary>
        public static readonly EventHook<Action<IReadOnlyList<string>, IReadOnlyList<string>>> OnFilesChanged =
            new EventHook<Action<IReadOnlyList<string>, IReadOnlyList<string>>>();

        public static void ReportChanges(IReadOnlyList<string> changed, IReadOnlyList<string> deleted)
        {
            OnFilesChanged.Fire(h => h(changed, deleted));
        }
    }

    /// <summary>Collects file writes; End writes them, and the project's watcher reports them unless paused.</summary>
    public class SourceControlAction
    {
        private readonly Dictionary<string, string> files = new Dictionary<string, string>();

        public SourceControlAction(string name, object owner) { }

        public void SaveTextFile(string path, string contents)
        {
            files[path.Replace('\\', '/')] = contents;
        }

        public void End(bool commit)
        {
            var written = new List<string>();
            foreach (var kv in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(kv.Key));
                File.WriteAllText(kv.Key, kv.Value);
                written.Add(kv.Key);
            }
            files.Clear();
            // A paused watcher does not see these writes.
            if (SolbeTec.Resources.ProjectInfo.Current?.Watcher.Paused != true)
                FileSystem.ReportChanges(written, new List<string>());
        }
    }
}
