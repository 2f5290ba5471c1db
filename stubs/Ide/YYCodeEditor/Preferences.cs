// IDE stand-in: the code editor's colour preferences.
using SolbeTec.Core.Utils;
using YYCodeEditor.Preferences;

namespace YYCodeEditor.Preferences
{
    public sealed class CodeEditorColour
    {
        public CodeEditorColour(Colour colour) { this.colour = colour; }
        public Colour colour;
    }

    public interface ICodeEditorColours
    {
        CodeEditorColour Comments { get; }
        CodeEditorColour Keywords { get; }
        CodeEditorColour Constants { get; }
        CodeEditorColour ScriptNames { get; }
        CodeEditorColour BuiltinVariables { get; }
        CodeEditorColour Functions { get; }
        CodeEditorColour ObjectVariables { get; }
        CodeEditorColour Braces { get; }
        CodeEditorColour NormalText { get; }
        CodeEditorColour EnumEntries { get; }
        CodeEditorColour GlobalVariables { get; }
        CodeEditorColour LocalVariables { get; }
        CodeEditorColour StaticVariables { get; }
    }

    public sealed class CodeEditorColours : ICodeEditorColours
    {
        public CodeEditorColour Comments { get; } = new CodeEditorColour(new Colour(91, 153, 91));
        public CodeEditorColour Keywords { get; } = new CodeEditorColour(new Colour(255, 184, 113));
        public CodeEditorColour Constants { get; } = new CodeEditorColour(new Colour(255, 128, 128));
        public CodeEditorColour ScriptNames { get; } = new CodeEditorColour(new Colour(255, 128, 0));
        public CodeEditorColour BuiltinVariables { get; } = new CodeEditorColour(new Colour(88, 227, 90));
        public CodeEditorColour Functions { get; } = new CodeEditorColour(new Colour(128, 128, 255));
        public CodeEditorColour ObjectVariables { get; } = new CodeEditorColour(new Colour(255, 160, 255));
        public CodeEditorColour Braces { get; } = new CodeEditorColour(new Colour(255, 255, 255));
        public CodeEditorColour NormalText { get; } = new CodeEditorColour(new Colour(224, 224, 224));
        public CodeEditorColour EnumEntries { get; } = new CodeEditorColour(new Colour(255, 160, 160));
        public CodeEditorColour GlobalVariables { get; } = new CodeEditorColour(new Colour(255, 255, 128));
        public CodeEditorColour LocalVariables { get; } = new CodeEditorColour(new Colour(192, 192, 255));
        public CodeEditorColour StaticVariables { get; } = new CodeEditorColour(new Colour(160, 224, 255));
    }
}

namespace SolbeTec.TextEditor.Preferences
{
    public sealed class CodeEditorSettings
    {
        public ICodeEditorColours Colours { get; } = new CodeEditorColours();
    }
}
