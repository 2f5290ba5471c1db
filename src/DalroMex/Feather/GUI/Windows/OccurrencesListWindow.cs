/*
 * Turns a list of lexer tokens into search-result entries on the search output stream of the
 * studio console. Each token's resource is matched to the script, object event, timeline moment,
 * room or room instance that holds it, and each match is mapped to a result type, owner resource,
 * display name and code path. When a document handler can be found, the source line holding the
 * token is added as context. The results are written and then followed by a completion entry,
 * after which the search output panel is opened.
 */
using System;
using System.Collections.Generic;
using DalroMex.Feather.GML.Lexer;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.Utils.SearchReplace;

namespace DalroMex.Feather.GUI.Windows
{
    internal static class OccurrencesListWindow
    {
        public static void PrintSearchResults(IReadOnlyList<Token> searchResults)
        {
            if (searchResults is null)
                throw new ArgumentNullException(nameof(searchResults));

            // The search stream is cleared before any token is examined. An unknown context at the
            // final branch therefore leaves the stream empty rather than showing partial output.
            StudioConsole.Clear(eOutputStream.search);
            var results = new List<Result>(searchResults.Count);
            foreach (var searchResult in searchResults)
            {
                Result result = new Result
                {
                    type = ResultType.text,
                    lineNum = searchResult.Line - 1,
                    charNum = searchResult.Column,
                };
                ResourceBase resource = searchResult.Resource;

                // The parent checks run before the checks on the resource's own type. A resource
                // whose parent is a script is therefore reported as that parent script.
                if (resource.parent is GMScript gmScript) // script or function
                {
                    result.type = ResultType.function;
                    result.resource = gmScript;
                    result.name = gmScript.name;
                    result.script = gmScript.adapter<GMScriptAdapter>().GetScriptPath(default);
                }
                else if (resource.parent is GMObject gmObject) // object event
                {
                    GMEvent e = (GMEvent)resource;
                    result.type = ResultType.objectEvent;
                    result.resource = gmObject;
                    result.subresource = e;
                    string name = EventNames.GetShortName(e, out string prefix, out string str);
                    // A non-empty prefix is localised and joined to the localised event name with
                    // a space. The result is used as a format string, with str (or an empty
                    // string) as its argument.
                    string eventName = string.Format((string.IsNullOrEmpty(prefix) ? "" : Language.GetString(prefix) + " ") + Language.GetString(name), str ?? string.Empty);
                    result.name = gmObject.name + "-" + eventName;
                    result.script = e.adapter<GMEventAdapter>().GetCodePath(default);
                }
                else if ((resource.parent as GMTimeline ?? resource.parent?.parent as GMTimeline) is GMTimeline gmTimeline) // timeline event
                {
                    GMEvent e = (GMEvent)resource;
                    result.type = ResultType.timelineMoment;
                    result.resource = gmTimeline;
                    result.subresource = e;
                    result.name = gmTimeline.name + "-moment(" + e.eventNum + ")";
                    result.script = e.adapter<GMEventAdapter>().GetCodePath(default);
                }
                else if (resource is GMRoom gmRoom) // room creation
                {
                    result.type = ResultType.roomCreation;
                    result.resource = resource;
                    result.name = gmRoom.name;
                    result.script = gmRoom.adapter<GMRoomAdapter>().GetCreationCodePath(default);
                }
                else if (resource is GMRInstance gmRInstance) // instance creation
                {
                    // Room instances are reported under their parent room, with the instance as
                    // the subresource. No name is set for them.
                    GMRoom room = (GMRoom)resource.parent;
                    result.type = ResultType.instancePreCreationCode;
                    result.resource = room;
                    result.subresource = gmRInstance;
                    result.script = gmRInstance.adapter<GMRInstanceAdapter>().GetCreationCodePath(default);
                }
                else if (resource is GMScript) // function
                {
                    result.type = ResultType.function;
                    result.resource = resource;
                    result.name = resource.name;
                    result.script = resource.adapter<GMScriptAdapter>().GetScriptPath(default);
                }
                else
                {
                    throw new Exception("Unknown search result context");
                }


                // With no handler, the context field is simply left unset.
                DocumentHandler handler = DocumentHandler.ResolveFor(resource);
                // get context
                if (handler is not null)
                {
                    string docContents = handler.GetContents();
                    // find the start of the line
                    int startIndex = 0;
                    for (int i = searchResult.Line - 1; startIndex != -1 && i > 0; --i)
                        startIndex = docContents.IndexOf("\n", i == searchResult.Line - 1 ? 0 : startIndex + 1, StringComparison.Ordinal);

                    if (startIndex != -1)
                    {
                        // The slice starts at the preceding newline; the Trim below removes it
                        // along with other surrounding whitespace. For the last line, the slice
                        // runs to the end of the text.
                        int endIndex = docContents.IndexOf("\n", startIndex + 1, StringComparison.Ordinal);
                        if (endIndex == -1)
                            endIndex = docContents.Length;

                        result.context = docContents.Substring(startIndex, endIndex - startIndex).Trim();
                    }
                    else
                    {
                        // Reached when the text has fewer newlines than the token's line number
                        // needs.
                        result.context = "...";
                    }
                }

                results.Add(result);
            }

            StudioConsole.Write(eOutputStream.search, StudioConsole.GetKey(eOutputStream.search), results);
            StudioConsole.Write(eOutputStream.search, StudioConsole.GetKey(eOutputStream.search), "SearchReplace_Complete");
            Command.execute("open_search_output_panel");
        }
    }
}
