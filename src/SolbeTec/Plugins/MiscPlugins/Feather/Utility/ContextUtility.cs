using System.Collections.Generic;
using DalroMex.Feather;
using DalroMex.Feather.Rule.Compiler;

namespace SolbeTec.Plugins.MiscPlugins.Feather.Utility
{
    /// <summary>
    /// Finds the scope at an editor position and the variable that a dotted identifier path names
    /// from there.
    /// </summary>
    public static class ContextUtility
    {
        /// <summary>
        /// Narrows a context to the innermost function context at a zero-based line and column, and
        /// gives the project's global context and the context that "self" names there.
        /// </summary>
        public static void ResolveContextAtPosition(ResourceContext context, int line, int column,
            out ResourceContext localContext, out ResourceContext globalContext, out ResourceContext selfContext)
        {
            localContext = context?.Meta.Intellisense.GetScopeAtCursorPos(line, column)?.Local ?? context;
            globalContext = context?.Project.Global;
            selfContext = localContext?.Self;
        }

        /// <summary>
        /// Resolves a path such as "a", "obj.x", "global.y", "E.member" or "self.z" to its variable,
        /// with the text shown before the last name (for example "obj.") and the context that holds
        /// it. Index brackets are skipped, so "a[i].b" resolves like "a.b". Unknown names give null.
        /// </summary>
        public static (GmlVariable, string, ResourceContext) ResolveVariableFromPath(string path,
            ResourceContext localContext, ResourceContext globalContext, ResourceContext selfContext,
            bool includePrefix = true)
        {
            if (localContext == null || string.IsNullOrEmpty(path))
            {
                return (null, null, null);
            }

            string[] parts = path.Split('.');
            ResourceContext owner = parts.Length > 1 && parts[0] == "global" ? globalContext
                : parts.Length > 1 && parts[0] == "self" ? selfContext
                : null;
            GmlVariable variable = owner == null ? localContext.Lookup(WithoutIndex(parts[0])) : null;
            for (int i = 1; i < parts.Length; i++)
            {
                // "global." and "self." name their context; every other name before a dot names
                // the context of its variable's type.
                owner = i == 1 && variable == null ? owner : variable?.Type.Context;
                variable = owner?.Meta.InstanceVariables.GetValueOrDefault(WithoutIndex(parts[i]));
            }

            string prefix = includePrefix && parts.Length > 1 ? path.Substring(0, path.LastIndexOf('.') + 1) : "";
            return (variable, prefix, owner ?? localContext);
        }

        private static string WithoutIndex(string name)
        {
            int bracket = name.IndexOfAny(new[] { '[', '(' });
            return bracket < 0 ? name : name.Substring(0, bracket);
        }
    }
}
