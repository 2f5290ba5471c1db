// Analysis replacement: namespaces the plug-in imports that hold nothing it uses.
namespace DalroMex.Feather.Message { internal static class Placeholder { } }
namespace DalroMex.Feather.GML.RuleInfo { internal static class Placeholder { } }
