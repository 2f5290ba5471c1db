// IDE stand-in: the IDE's resource logic namespace (imported by the plug-in, nothing of it is used).
namespace CoreResources.Logic
{
    public static class ResourceLogic { }
}
