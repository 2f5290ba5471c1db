/*
 * Keeps the text of resource files in memory and batches writes to them. GetContent reads a file
 * once as UTF-8 and caches it per resource, while PathCache maps each cached path back to its
 * resource so that file-system notices can evict by path. Remove evicts by resource, and a project
 * close clears both maps. Writes go the other way: AddContentToSave queues a path with its text,
 * and ProcessContentToSave later saves every queued file in one source control action and empties
 * the queue. The static constructor hooks both events, so they are active from the class's first
 * use.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using SolbeTec;
using SolbeTec.FileAPI;
using SolbeTec.Resources;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;

namespace Feather.Ui
{
    internal static class FileCache
    {
        // Process the current source file into one sync operation
        private static ConcurrentDictionary<string, string> CurrentSourceControlActionFiles = new();

        /// <summary>
        /// Shared read buffer, grown to the largest file read so far and then reused, so only its
        /// first length bytes hold the current file.
        /// </summary>
        private static byte[] buffer = new byte[4096];

        private static readonly Dictionary<ResourceBase, string> Cache;
        private static readonly Dictionary<string, ResourceBase> PathCache;

        static FileCache()
        {
            Cache = new Dictionary<ResourceBase, string>();
            PathCache = new Dictionary<string, ResourceBase>();

            // Invalidate cached entries when files are externally modified
            FileSystem.OnFilesChanged.DoEveryTime(HandleOnFilesChanged);

            // Clear entire cache when a project is closed
            IDE.OnProjectClosed.DoEveryTime(Clear);
        }

        public static string GetContent(ResourceBase resource, string path)
        {
            // A cache hit is returned without checking the path. A resource keeps its text until
            // Remove, a file-change notice or a project close evicts it.
            if (Cache.TryGetValue(resource, out string contents))
            {
                return contents;
            }

            // A null or empty path returns empty text, and nothing is cached for it.
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }

            try
            {
                using var fileHandle = File.OpenHandle(path, FileMode.Open, FileAccess.Read);
                long length = RandomAccess.GetLength(fileHandle);

                if (length > buffer.Length)
                {
                    buffer = new byte[length];
                }

                // Only the first length bytes are decoded, because the buffer may still be larger
                // from an earlier file; e.g. a 100-byte file read after a 10000-byte one decodes
                // bytes 0 to 99.
                Span<byte> span = buffer.AsSpan(0, (int)length);
                RandomAccess.Read(fileHandle, span, 0);
                contents = Encoding.UTF8.GetString(span);
            }
            catch
            {
                // A read failure gives empty text without caching it, so the next call reads the
                // file again.
                return "";
            }

            Cache[resource] = contents;
            PathCache[path] = resource;
            return contents;
        }

        public static void AddContentToSave(string _path, string _contents)
        {
            // A later call for the same path replaces the queued text, so only the last value per
            // path is saved.
            CurrentSourceControlActionFiles[_path] = _contents;
        }

        public static void ProcessContentToSave()
        {
            // Process the current source file into one sync operation
            var sourceControlAction = new SourceControlAction("Feather DocumentHandler", null);

            foreach (var filePathContents in CurrentSourceControlActionFiles)
            {
                sourceControlAction.SaveTextFile(filePathContents.Key, filePathContents.Value);
            }

            // The file watcher is paused only if it was enabled, and resumed afterwards, so the
            // batch's own saves in End happen while it is paused.
            bool willFilewatcherBeDisabled = ProjectInfo.Current.Watcher.Enabled;

            if (willFilewatcherBeDisabled)
            {
                ProjectInfo.PauseFileWatcher(true);
            }

            sourceControlAction.End(true);

            if (willFilewatcherBeDisabled)
            {
                ProjectInfo.PauseFileWatcher(false);
            }

            // A fresh dictionary replaces the queue once the batch has ended.
            CurrentSourceControlActionFiles = new ConcurrentDictionary<string, string>();
        }

        public static void Remove(ResourceBase resource)
        {
            if (resource == null)
            {
                return;
            }

            Cache.Remove(resource);

            // Finding the path takes a linear scan of PathCache by value.
            string path = PathCache.Where(x => x.Value == resource).Select(x => x.Key).FirstOrDefault();

            if (path != null)
            {
                PathCache.Remove(path);
            }
        }

        private static void Clear()
        {
            Cache.Clear();
            PathCache.Clear();
        }

        /// <summary>
        /// Resources are evicted first, while PathCache still maps the changed and deleted paths,
        /// and only then are those paths removed. In the reverse order, the lookups would fail and
        /// stale text would stay cached.
        /// </summary>
        private static void HandleOnFilesChanged(IReadOnlyList<string> changed, IReadOnlyList<string> deleted)
        {
            foreach (string changedPath in changed)
            {
                if (PathCache.TryGetValue(changedPath, out ResourceBase changedResource))
                    Cache.Remove(changedResource);
            }

            foreach (string deletedPath in deleted)
            {
                if (PathCache.TryGetValue(deletedPath, out ResourceBase deletedResource))
                    Cache.Remove(deletedResource);
            }

            foreach (string changedPath in changed)
            {
                PathCache.Remove(changedPath);
            }

            foreach (string deletedPath in deleted)
            {
                PathCache.Remove(deletedPath);
            }
        }
    }
}
