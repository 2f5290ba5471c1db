// IDE stand-in: project resources (assets, events, moments, room instances), their adapters, event names and helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.Events;
using SolbeTec.Plugins;
using SolbeTec.Utils.SearchReplace;

namespace SolbeTec.Resources
{
    public partial class ResourceBase
    {
        public string name;
        public ResourceBase parent;
        public string resourceType;
        public List<string> tags = new List<string>();

        /// <summary>Fired by Throw_Change (resource, what changed).</summary>
        public static readonly EventHook<Action<ResourceBase, string>> OnChange = new EventHook<Action<ResourceBase, string>>();

        public ResourceBase() { resourceType = GetType().Name; }

        public T adapter<T>() => (T)Activator.CreateInstance(typeof(T), this);

        public void Throw_Change(string what, object arg, bool notify) { OnChange.Fire(h => h(this, what)); }
    }

    public partial class GMScript : ResourceBase { }

    public partial class GMObject : ResourceBase
    {
        public List<GMEvent> events = new List<GMEvent>();
        public GMSprite spriteId;
        public GMSprite spriteMaskId;
        public GMObject parentObjectId;
        public bool visible = true;
        public bool solid;
        public bool persistent;
        public bool physicsObject;
    }

    /// <summary>An event of an object (parent GMObject) or the code of a timeline moment (parent GMMoment).</summary>
    public partial class GMEvent : ResourceBase
    {
        public int eventType;
        public int eventNum;
        public GMObject collisionObjectId;

        /// <summary>The folder of the code: "objects/O" or "timelines/T", under baseDir when given.</summary>
        public string GetDirectory(string baseDir)
        {
            string dir = parent is GMMoment ? "timelines/" + parent.parent.name : "objects/" + parent.name;
            return baseDir == null ? dir : baseDir + "/" + dir;
        }

        internal string FileName => parent is GMMoment
            ? "moment_" + eventNum + ".gml"
            : EventToString.GetEventName_Simple(eventType, eventNum, collisionObjectId?.name) + ".gml";
    }

    public partial class GMTimeline : ResourceBase
    {
        public List<GMMoment> moments = new List<GMMoment>();
    }

    public partial class GMMoment : ResourceBase
    {
        public GMEvent evnt;
    }

    public partial class GMRoom : ResourceBase
    {
        public List<GMRInstance> instances = new List<GMRInstance>();
    }

    public partial class GMRInstance : ResourceBase
    {
        public bool hasCreationCode;

        public GMRoom OwnerRoom => parent as GMRoom;

        /// <summary>The code file, relative to the room's folder.</summary>
        public string GetCodePath(string baseDir) => "InstanceCreationCode_" + name + ".gml";
    }

    public enum eSpriteColKind { Precise, Rectangle, Ellipse, Diamond, PrecisePerFrame, RectangleRotated }

    public enum eOrigin { TopLeft, TopCentre, TopRight, MiddleLeft, MiddleCentre, MiddleRight, BottomLeft, BottomCentre, BottomRight, Custom }

    public enum eShaderType { GLSLES, GLSL, HLSL11 }

    public partial class GMSprite : ResourceBase
    {
        public List<GMSpriteFrame> frames = new List<GMSpriteFrame>();
        public int width = 64;
        public int height = 64;
        public string type = "Bitmap";
        public eSpriteColKind collisionKind = eSpriteColKind.Rectangle;
        public int bbox_left;
        public int bbox_top;
        public int bbox_right = 63;
        public int bbox_bottom = 63;
        public eOrigin origin;
        public int xorigin;
        public int yorigin;
    }

    public partial class GMSpriteFrame : ResourceBase { }

    public partial class GMAudioGroup : ResourceBase { }

    public partial class GMSound : ResourceBase
    {
        public float volume = 1;
        public GMAudioGroup audioGroupId = new GMAudioGroup { name = "audiogroup_default" };
    }

    public partial class GMFont : ResourceBase
    {
        public string fontName = "Arial";
        public string styleName = "Regular";
        public float size = 12;
    }

    public partial class GMShader : ResourceBase
    {
        public eShaderType type;
    }

    public partial class GMPath : ResourceBase { }

    public partial class GMTileSet : ResourceBase { }

    public partial class GMSequence : ResourceBase { }

    public partial class GMAnimCurve : ResourceBase { }

    /// <summary>Gives a resource's file paths in the open project (or under projectDir when given).</summary>
    public abstract class ResourceAdapter
    {
        protected ResourceAdapter(ResourceBase resource) { Resource = resource; }

        public ResourceBase Resource { get; }

        protected static string InProject(string projectDir, string relative) => (projectDir ?? ProjectInfo.Current.Directory) + "/" + relative;
    }

    public class GMScriptAdapter : ResourceAdapter
    {
        public GMScriptAdapter(ResourceBase r) : base(r) { }

        public string GetScriptPath(string projectDir) => InProject(projectDir, "scripts/" + Resource.name + "/" + Resource.name + ".gml");
    }

    public class GMEventAdapter : ResourceAdapter
    {
        public GMEventAdapter(ResourceBase r) : base(r) { }

        public string GetCodePath(string projectDir)
        {
            var e = (GMEvent)Resource;
            return InProject(projectDir, e.GetDirectory(null) + "/" + e.FileName);
        }
    }

    public class GMRoomAdapter : ResourceAdapter
    {
        public GMRoomAdapter(ResourceBase r) : base(r) { }

        public string GetCreationCodePath(string projectDir) => InProject(projectDir, "rooms/" + Resource.name + "/RoomCreationCode.gml");
    }

    public class GMRInstanceAdapter : ResourceAdapter
    {
        public GMRInstanceAdapter(ResourceBase r) : base(r) { }

        public string GetCreationCodePath(string projectDir)
        {
            var i = (GMRInstance)Resource;
            return InProject(projectDir, "rooms/" + i.OwnerRoom.name + "/" + i.GetCodePath(null));
        }
    }

    public class GMSpriteFrameAdapter : ResourceAdapter
    {
        public GMSpriteFrameAdapter(ResourceBase r) : base(r) { }

        public string GetCompositePath() => InProject(null, "sprites/" + Resource.parent.name + "/" + Resource.name + ".png");
    }

    /// <summary>Event types by number and their file names ("Create_0", "Alarm_3", "Collision_obj_wall").</summary>
    public static class EventToString
    {
        internal const int CollisionEvent = 4;

        internal static readonly string[] Names =
        {
            "Create", "Destroy", "Alarm", "Step", "Collision", "Keyboard", "Mouse", "Other", "Draw",
            "KeyPress", "KeyRelease", "Trigger", "CleanUp", "Gesture", "PreCreate"
        };

        public static string GetEventName_Simple(int eventType, int eventNum, string collisionObjectName)
        {
            return Names[eventType] + "_" + (eventType == CollisionEvent ? collisionObjectName : eventNum.ToString());
        }
    }

    public static class EventNames
    {
        /// <summary>A display name ("Create", "Alarm {0}") whose {0} takes str (number or collision object).</summary>
        public static string GetShortName(GMEvent e, out string prefix, out string str)
        {
            prefix = null;
            bool collision = e.eventType == EventToString.CollisionEvent;
            str = collision ? e.collisionObjectId?.name : e.eventNum.ToString();
            string name = EventToString.Names[e.eventType];
            return collision || e.eventNum != 0 ? name + " {0}" : name;
        }
    }

    /// <summary>An asset kind: its resource class and project folder.</summary>
    public sealed class IDEAssetData
    {
        internal static readonly IDEAssetData[] Kinds =
        {
            new IDEAssetData(typeof(GMScript), "scripts"), new IDEAssetData(typeof(GMObject), "objects"),
            new IDEAssetData(typeof(GMRoom), "rooms"), new IDEAssetData(typeof(GMTimeline), "timelines"),
            new IDEAssetData(typeof(GMSprite), "sprites"), new IDEAssetData(typeof(GMSound), "sounds"),
            new IDEAssetData(typeof(GMFont), "fonts"), new IDEAssetData(typeof(GMShader), "shaders"),
            new IDEAssetData(typeof(GMPath), "paths"), new IDEAssetData(typeof(GMTileSet), "tilesets"),
            new IDEAssetData(typeof(GMSequence), "sequences"), new IDEAssetData(typeof(GMAnimCurve), "animcurves"),
        };

        private IDEAssetData(Type type, string folder)
        {
            this.type = type;
            this.folder = folder;
        }

        public readonly Type type;
        public readonly string folder;

        /// <summary>The kind named by class ("GMScript"), folder ("scripts") or singular ("script"); null if none.</summary>
        public static IDEAssetData GetData(string assetType)
        {
            return Kinds.FirstOrDefault(k => string.Equals(assetType, k.type.Name, StringComparison.OrdinalIgnoreCase) ||
                                             string.Equals(assetType, k.folder, StringComparison.OrdinalIgnoreCase) ||
                                             string.Equals(assetType + "s", k.folder, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class ResourcesHelper
    {
        /// <summary>A new resource in the open project with its folder (a script also gets its empty code file).</summary>
        public static ResourceBase CreateNewResource(Type type, string name)
        {
            ProjectInfo project = ProjectInfo.Current;
            if (project == null)
                return null;
            var r = (ResourceBase)Activator.CreateInstance(type);
            r.name = name;
            string dir = project.Directory + "/" + Array.Find(IDEAssetData.Kinds, k => k.type == type).folder + "/" + name;
            Directory.CreateDirectory(dir);
            if (r is GMScript)
                File.WriteAllText(dir + "/" + name + ".gml", "");
            lock (project.Resources)
                project.Resources.Add(r);
            return r;
        }

        /// <summary>Executes the resource's editor command, e.g. open_script_editor (List&lt;ResourceBase&gt;, Result).</summary>
        public static void OpenResourceEditor(ResourceBase r) =>
            Command.execute(EditorCommand(r), new List<ResourceBase> { r }, new Result { resource = r });

        internal static string EditorCommand(ResourceBase r) => "open_" + r.GetType().Name.Substring(2).ToLowerInvariant() + "_editor";

        /// <summary>The resource kind's icon in the IDE's icon font ("icon:GMScript").</summary>
        public static string GetResourceIcon(ResourceBase r) => "icon:" + r.resourceType;
    }
}
