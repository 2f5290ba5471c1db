using System;
using System.Reflection;
using SolbeTec.TextEditor;
using YYCodeEditor;

namespace DalroMex.Feather.GUI.Intellisense
{

	/// <summary>
	/// Manages the intellisense driver.
	/// </summary>
	public sealed class IntellisenseManager
	{

		#region Initialization

		/// <summary>
		/// Initializes the intellisense provider functions of Feather.
		/// </summary>
		public void Initialize()
		{
			// The provider is swapped on each project load and restored to the IDE default on
			// close.
			FeatherModule.Instance.OnProjectLoaded += Feather_OnProjectLoaded;
			FeatherModule.Instance.OnProjectClosed += Feather_OnProjectClosed;
		}

		private void Feather_OnProjectLoaded()
		{
			// lock HARD when things get weird on the IDE's side
			if (FeatherModule.Instance.Project == null)
				return;

			// A new provider is built per project, so its preference handlers subscribe again each
			// time.
			SetIntellisenseProvider(new FeatherIntellisenseProvider());
		}

		private void Feather_OnProjectClosed()
		{
			// Without the editor's own provider, the editor is left unchanged.
			IIntellisenseProvider provider = CreateStudioDefaultIntellisenseProvider();
			if (provider != null)
				SetIntellisenseProvider(provider);
		}

		/// <summary>
		/// Sets the code editor's private provider field by reflection; if either field cannot be
		/// found, the editor is left unchanged.
		/// </summary>
		private static void SetIntellisenseProvider(IIntellisenseProvider provider)
		{
			if (provider == null)
				throw new ArgumentNullException(nameof(provider));

			try
			{
				FieldInfo codeCompletion = TextEditorManager.TheCodeEditor.GetType().GetField("m_codeCompletion", BindingFlags.NonPublic | BindingFlags.Static);
				if (codeCompletion == null)
					return;

				object codeCompletionObject = codeCompletion.GetValue(TextEditorManager.TheCodeEditor);
				FieldInfo iSProvider = codeCompletionObject.GetType().GetField("m_ISProvider", BindingFlags.Instance | BindingFlags.NonPublic);
				if (iSProvider == null)
					return;

				iSProvider.SetValue(codeCompletionObject, provider);
			}

			// swallow all exceptions regardless, 100% crash prevention
			catch {  }
		}

		/// <summary>
		/// Builds the editor's own provider by reflection and returns null on any failure, which
		/// makes the close handler leave the editor's provider unchanged.
		/// </summary>
		private static IIntellisenseProvider CreateStudioDefaultIntellisenseProvider()
		{
			try
			{
				Assembly asm = typeof(IIntellisenseProvider).Assembly;
				Type simpleIntellisenseProviderType = asm.GetType("YYCodeEditor.SimpleISProvider");

				var constructor = simpleIntellisenseProviderType.GetConstructor(Type.EmptyTypes);
				if (constructor == null)
					return null;

				return (IIntellisenseProvider)constructor.Invoke(null);
			}

			// swallow all exceptions regardless, 100% crash prevention
			catch { return null; }
		}

		#endregion

	}
}
