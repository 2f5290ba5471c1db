/*
 * Connects the editor's completion interface to a CodeCompletionDriver: a request is forwarded
 * with the document's resource and cursor position, and each driver result is turned into the
 * editor's completion item. The driver's locale and language-spec cache are kept in step with GML
 * preferences and language spec changes through event handlers set up in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalroMex.Feather.GML;
using DalroMex.Feather.GML.Lexer;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using YYCodeEditor;
using YYCodeEditor.Config;
using YYCodeEditor.Text;

namespace DalroMex.Feather.GUI.Intellisense
{
	/// <inheritdoc cref="IIntellisenseProvider"/>
	/// <seealso cref="CodeCompletionDriver"/>
	/// <seealso cref="IIntellisenseProvider"/>
	internal sealed class FeatherIntellisenseProvider : IIntellisenseProvider
	{

		/// <summary>
		/// Created once per provider, with every request and preference refresh going through it.
		/// </summary>
		private readonly CodeCompletionDriver driver;

		/// <inheritdoc cref="FeatherIntellisenseProvider"/>
		public FeatherIntellisenseProvider()
		{
			driver = new CodeCompletionDriver(true);
			// Sets the locale before any request arrives.
			RefreshPreferences();

			LanguageSpec.OnSpecChanged += (s, e) => driver.RefreshLanguageSpecCache();
			// Any changed preference key containing "Languages.GML" refreshes both the locale and
			// the spec cache.
			PreferencesManager.OnChange .DoEveryTime(delegate (List<string> _settings)
			{
				if (_settings.Any(_s => _s.Contains("Languages.GML")))
				{
					RefreshPreferences();
					driver.RefreshLanguageSpecCache();
				}
			});

			#region This might be dangerous to do, and is probably a bug with the IDE.

			// Applies the locale once more after preferences finish loading.
			PreferencesManager.OnLoaded .DoOnce(() => RefreshPreferences());

			#endregion
		}

		#region IIntellisenseProvider Implementation

		/// <inheritdoc cref="IIntellisenseProvider.RequestCodeCompletions"/>
		public void RequestCodeCompletions(Document doc, string candidate, string context, TextPos wordPos, CompletionResultsCB callback)
		{
			ResourceBase resource = doc.Subresource ?? doc.Resource;
			IReadOnlyList<FeatherCompletionItem> results = driver.RequestCodeCompletions(resource, candidate, context, wordPos.Line, wordPos.Column);
			// When the driver returns null, the callback receives null rather than an empty list.
			callback(results?.Select(ConvertToCodeCompItem).ToList());
		}

		private static CodeCompItem ConvertToCodeCompItem(FeatherCompletionItem item)
		{
			#region eSymbolType

			eSymbolType type;
			// Each driver kind is mapped to an editor symbol type; kinds without a case become
			// Unknown.
			switch (item.Kind)
			{
				case FeatherCompletionItemKind.Method:
					type = eSymbolType.Function;
					break;

				case FeatherCompletionItemKind.Constructor:
					type = eSymbolType.Function;
					break;

				case FeatherCompletionItemKind.Enum:
					type = eSymbolType.enum_name;
					break;

				case FeatherCompletionItemKind.EnumItem:
					type = eSymbolType.MacroConstant;
					break;

				case FeatherCompletionItemKind.Field:
					type = eSymbolType.MacroName;
					break;

				case FeatherCompletionItemKind.Section:
					type = eSymbolType.module_name;
					break;

				case FeatherCompletionItemKind.Constant:
					type = eSymbolType.symbol;
					break;

				case FeatherCompletionItemKind.Event:
					type = eSymbolType.sdk_proc_name;
					break;

				case FeatherCompletionItemKind.Struct:
					type = eSymbolType.PreprocPragma;
					break;

				case FeatherCompletionItemKind.Macro:
					type = eSymbolType.PreprocDirective;
					break;

				case FeatherCompletionItemKind.Delete:
					type = eSymbolType.Delete;
					break;

				default:
					type = eSymbolType.Unknown;
					break;
			}

			#endregion

			string name = item.Name;

			string args = null;
			// A name with a parameter list is split at the first bracket, e.g. "foo(a, b)" gives
			// name "foo" and args "(a, b)".
			int bracketIndex = name.IndexOf('(');
			if (bracketIndex != -1)
			{
				args = name[bracketIndex..];
				name = name[..bracketIndex];
			}

			// Detail text is the item's type, except for constructors, which always show
			// "constructor".
			string data = item.Type?.ToString();
			if (item.Kind == FeatherCompletionItemKind.Constructor)
				data = "constructor";

			return new CodeCompItem(type, name, args, data);
		}

		/// <inheritdoc cref="IIntellisenseProvider.InformSelectedItem"/>
		public void InformSelectedItem(Document doc, CodeCompItem item)
		{
			driver.InformSelectedItem(doc.Subresource ?? doc.Resource, item.Name);
		}

		#endregion

		private void RefreshPreferences()
		{
			var preferences   = PreferencesManager.Get<GMLPreferences>();
			// The US spelling preference picks the US locale; otherwise the UK locale is used.
			driver.CurrentLocale = preferences.USSpelling ? GmlLocale.US : GmlLocale.UK;
		}

		#region Code Completion Solving Helpers

		private static bool IsAllowedForCodeCompletion( IGMLHideableItem member )
		{
			// A member is allowed only if it is not deprecated and its feature flag is enabled in
			// the IDE.
			return
				!member.Deprecated &&
				SolbeTec.IDE.IsFeatureEnabled( member.FeatureFlag );
		}

		#endregion

	}
}
