// IDE stand-in: one entry of the search output.
using SolbeTec.Resources;

namespace SolbeTec.Utils.SearchReplace
{
    public enum ResultType { text, function, objectEvent, timelineMoment, roomCreation, instancePreCreationCode }

    public class Result
    {
        public ResultType type;
        public ResourceBase resource;
        public ResourceBase subresource;
        public string name;
        public string script;
        public string context;
        public int lineNum;
        public int charNum;

        public override string ToString() => $"{script}({lineNum + 1},{charNum}): {type} {name}: {context}";
    }
}
