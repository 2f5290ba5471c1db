// IDE stand-in: the commands that open a resource's code in an editor tab.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.GUI.Gadgets.Documents;
using SolbeTec.GUI.Gadgets.TextEditor;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.Utils.SearchReplace;
using YYCodeEditor;

namespace SolbeTec.TextEditor
{
    public static class CodeEditorCommands
    {
        /// <summary>Adds open_script_editor, open_object_editor, open_room_editor, open_timeline_editor and highlight_event_search_result.</summary>
        public static void Register()
        {
            foreach (var name in new[] { "open_script_editor", "open_object_editor", "open_room_editor", "open_timeline_editor" })
                Command.add(name, args => Open((args.ElementAtOrDefault(0) as List<ResourceBase>)?.FirstOrDefault(), args.ElementAtOrDefault(1) as Result));
            Command.add("highlight_event_search_result", args => Open(null, args.ElementAtOrDefault(0) as Result));
            IDE.OnProjectClosed.DoEveryTime(() =>
            {
                foreach (var doc in TextEditorManager.TheCodeEditor.Documents.ToList())
                    TextEditorManager.TheCodeEditor.CloseDocument(doc);
            });
        }

        /// <summary>
        /// Opens the code of the result's subresource (else its resource, else the target) in a writable view shown in the active tab
        /// of the active window, and moves the cursor to the result's line and character when lineNum >= 0. Null if it has no code.
        /// </summary>
        public static DocumentView Open(ResourceBase target, Result result)
        {
            var owner = CodeOwner(result?.subresource) ?? CodeOwner(result?.resource) ?? CodeOwner(target);
            if (owner == null)
                return null;
            var editor = TextEditorManager.TheCodeEditor;
            var doc = editor.GetDocument(owner);
            if (doc == null)
            {
                string path = CodePath(owner);
                var top = owner is GMEvent ev ? (ev.parent is GMMoment ? ev.parent.parent : ev.parent)
                    : owner is GMRInstance inst ? inst.OwnerRoom : owner;
                doc = editor.OpenDocument(top, top == owner ? null : owner, File.Exists(path) ? File.ReadAllText(path) : "", path);
            }
            var view = doc.Views.FirstOrDefault(v => !v.ReadOnly);
            if (view == null)
            {
                view = doc.AddView(false);
                var window = DocumentWindow.All.FirstOrDefault(w => w.Resource == doc.Resource) ?? new DocumentWindow(doc.Resource);
                window.AddTab(new TextEditorPanel(view));
            }
            DocumentTabItem.FindDocumentTab(owner, default, false, null).ActivateTab();
            if (result != null && result.lineNum >= 0)
                view.SetCursor(result.lineNum, result.charNum);
            return view;
        }

        private static ResourceBase CodeOwner(ResourceBase r) => r switch
        {
            GMScript or GMRoom or GMEvent => r,
            GMRInstance inst => inst.hasCreationCode ? r : null,
            GMObject obj => obj.events.FirstOrDefault(),
            GMTimeline tl => tl.moments.FirstOrDefault()?.evnt,
            GMMoment m => m.evnt,
            _ => null
        };

        /// <summary>The code file of a code owner, as its resource adapter gives it.</summary>
        private static string CodePath(ResourceBase r) => r switch
        {
            GMScript => r.adapter<GMScriptAdapter>().GetScriptPath(null),
            GMEvent => r.adapter<GMEventAdapter>().GetCodePath(null),
            GMRoom => r.adapter<GMRoomAdapter>().GetCreationCodePath(null),
            _ => r.adapter<GMRInstanceAdapter>().GetCreationCodePath(null)
        };
    }
}
