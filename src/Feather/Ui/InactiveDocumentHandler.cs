/*
 * Reads a resource's code file on disk and queues writes to it, for use when no editor document is
 * open for it. The file path is built from ProjectDirectory and the resource's kind and name, then
 * kept for the handler's life. GetContents reads it through FileCache, and SetContents queues the
 * text with FileCache and evicts the cached copy. TryCreate always returns a new handler, so an
 * unsupported resource type fails only when its path is first needed.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices; // PathFileExists
using SolbeTec.Resources;
using DalroMex.Feather;
using System.Linq;
using DalroMex.Feather.GUI;
using YYCodeEditor;
using Core.CoreOS;

namespace Feather.Ui
{
    public sealed class InactiveDocumentHandler : DocumentHandler
    {
        /// <summary>
        /// One builder shared by all instances; ResolveScriptPath locks it while building a path.
        /// </summary>
        private static readonly StringBuilder sbScriptPath = new StringBuilder(128);

        private string? scriptPath;

        public static string? ProjectDirectory { get; set; }

        public override string Path
        {
            get
            {
                return ScriptPath;
            }
        }

        private string ScriptPath
        {
            get
            {
                // A null result, from a room with no creation code file or an instance without
                // creation code, is not kept, so resolution runs again on the next access.
                return scriptPath ?? (scriptPath = ResolveScriptPath(Resource));
            }
        }

        private InactiveDocumentHandler(ResourceBase resource) : base(resource)
        {
        }

        public override string GetContents()
        {
            return FileCache.GetContent(Resource, ScriptPath);
        }

        public override void SetContents(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The write is only queued here; nothing reaches disk until ProcessContentToSave runs.
            // A failure, such as no path for the resource, reaches the caller.
            FileCache.AddContentToSave(ScriptPath, value);

            // Invalidate cached file contents so GetContents returns the new text on the next property access
            FileCache.Remove(Resource);
        }

        public static InactiveDocumentHandler TryCreate(ResourceBase resource)
        {
            return new InactiveDocumentHandler(resource);
        }

        [DllImport("Shlwapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool PathFileExists(string path);

        private static string ResolveScriptPath(ResourceBase resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException(nameof(resource));
            }

            lock (sbScriptPath)
            {
                sbScriptPath.Clear();
                // ProjectDirectory is appended as it stands; when it is null, nothing is appended
                // and the path starts with '/'.
                sbScriptPath.Append(ProjectDirectory); // this is the project directory root
                sbScriptPath.Append('/');

                // Scripts and object events fall through to the ".gml" suffix at the end, while
                // rooms and room instances return early with their own full path.
                if (resource is GMScript)
                {
                    // Example: $(ProjectDir)/scripts/name/name.gml
                    //
                    sbScriptPath.Append("scripts/");
                    sbScriptPath.Append(resource.name);
                    sbScriptPath.Append('/');
                    sbScriptPath.Append(resource.name);
                }
                else if (resource is GMEvent instanceEvent)
                {
                    if (instanceEvent.parent is GMObject)
                    {
                        // Example: $(ProjectDir)/objects/object_0000/Create_0.gml
                        //
                        sbScriptPath.Append("objects/");
                        sbScriptPath.Append(instanceEvent.parent.name);
                        sbScriptPath.Append('/');
                        // The file name comes from EventToString.GetEventName_Simple, given the
                        // event type, the event number and the collision object's name, which is
                        // null when there is no collision object.
                        sbScriptPath.Append(EventToString.GetEventName_Simple(instanceEvent.eventType, instanceEvent.eventNum, instanceEvent.collisionObjectId?.name));
                    }
                    else if (instanceEvent.parent is GMMoment)
                    {
                        // Moment events use the event's own directory, e.g. eventNum 3 ends the
                        // path with "/moment_3.gml".
                        sbScriptPath.Append(instanceEvent.GetDirectory(null));
                        sbScriptPath.Append('/');
                        sbScriptPath.Append("moment_");
                        sbScriptPath.Append(instanceEvent.eventNum);
                    }
                }
                else if (resource is GMRoom)
                {
                    // Example: $(ProjectDir)/rooms/Room1/RoomCreationCode.gml
                    //
                    sbScriptPath.Append("rooms/");
                    sbScriptPath.Append(resource.name);
                    sbScriptPath.Append('/');
                    sbScriptPath.Append("RoomCreationCode.gml");

                    string path = sbScriptPath.ToString();
                    // Room creation code is optional, so a room whose file is absent resolves to
                    // null instead of a path.
                    return SafeAndFastPathFileExists(path)
                        ? path
                        : null;
                }
                else if (resource is GMRInstance roomInstance)
                {
                    // An instance without creation code has no file, so it resolves to null.
                    if (!roomInstance.hasCreationCode)
                    {
                        return null;
                    }

                    sbScriptPath.Append("rooms/");
                    sbScriptPath.Append(roomInstance.OwnerRoom.name); // room name
                    sbScriptPath.Append('/');
                    // GetCodePath supplies the rest of the path, and no ".gml" is added here.
                    sbScriptPath.Append(roomInstance.GetCodePath(null));
                    return sbScriptPath.ToString();
                }
                else
                {
                    // Any other resource type throws when its path is first resolved.
                    throw new InvalidOperationException("Unable to retrieve script contents for resource type '" + resource.name + "'");
                }

                sbScriptPath.Append(".gml");
                return sbScriptPath.ToString();
            }
        }

        private static bool SafeAndFastPathFileExists(string path)
        {
            // On Windows the Shlwapi PathFileExists call is used; other systems use
            // FileIO.CheckFileExists.
            return Core.CoreOS.System.Platform.OSType == ConstUtils.OperatingSystemType.WindowsNT
                ? PathFileExists(path)
                : FileIO.CheckFileExists(path);
        }
    }
}
