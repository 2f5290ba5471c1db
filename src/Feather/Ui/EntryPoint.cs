/*
 * Registers Feather as an IDE plugin with an empty feature flag. Initialise reports two plugin
 * functions: one creates FeatherModule on IDE load, and the other creates LintMessageModule for
 * the lint messages.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;
using DalroMex.Feather;
using DalroMex.Feather.GUI.Windows;

namespace Feather.Ui
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name
        {
            get
            {
                return "Feather";
            }
        }

        public string FeatureFlag
        {
            get
            {
                return "";
            }
        }

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>
            {
                new PluginFunction("feather_initialize", "ide_loaded", "Initialize Feather on IDE Load", "create", typeof(FeatherModule)),
                new PluginFunction("os_feather_lint_messages_initialized", "feather_lint_messages_initialized", "Initialize the Feather Lint Messages on IDE Load", "create", typeof(LintMessageModule)),
            };
        }

        /// <summary>
        /// Unload does nothing, so no state is released when the plugin unloads.
        /// </summary>
        public void Unload()
        {
        }
    }
}
