// IDE stand-in: the plug-in interface and the attributes that describe a plug-in's modules and commands.
using System;
using System.Collections.Generic;
using CorePlugins.Attributes;

namespace CorePlugins
{
    public interface IPlugin
    {
        string Name { get; }

        string FeatureFlag { get; }

        void Initialise(out List<PluginFunction> pluginCommands);

        void Unload();
    }
}

namespace CorePlugins.Attributes
{
    /// <summary>A plug-in entry: kind "create" makes ModuleType when trigger fires; kind "command" is a named command run on trigger.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class PluginFunction : Attribute
    {
        public PluginFunction(string name, string trigger, string description, string kind, Type moduleType = null)
        {
            Name = name;
            Trigger = trigger;
            Description = description;
            Kind = kind;
            ModuleType = moduleType;
        }

        public string Name { get; }

        public string Trigger { get; }

        public string Description { get; }

        public string Kind { get; }

        public Type ModuleType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public ModuleAttribute(string name, string description) { }
    }
}
