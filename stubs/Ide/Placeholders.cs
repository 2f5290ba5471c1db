// IDE stand-in: namespaces the plug-in imports that hold nothing it uses.
namespace SolbeTec.Misc { internal static class Placeholder { } }
namespace SolbeTec.Model.Tabs { internal static class Placeholder { } }
namespace SolbeTec.GUI.Menus.TopMenu { internal static class Placeholder { } }
namespace SolbeTec.Core.AssetLoader { internal static class Placeholder { } }
namespace SolbeTec.GUI.GUIObjects { internal static class Placeholder { } }
namespace SolbeTec.GUI.Gadgets.Slider { internal static class Placeholder { } }
namespace SolbeTec.ContextManager { internal static class Placeholder { } }
namespace CoreResources.Logic { internal static class Placeholder { } }
namespace CorePlugins.Logic { internal static class Placeholder { } }
namespace YYCodeEditor.Models { internal static class Placeholder { } }
