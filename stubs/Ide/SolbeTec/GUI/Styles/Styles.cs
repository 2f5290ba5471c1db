// IDE stand-in: style sheet attributes and default style colours.
using System;
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Styles
{
    public enum eCSSMode { CopyValue }

    /// <summary>Marks a gadget property that a style sheet can set.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CSS : Attribute
    {
        public CSS(string name, string description, eCSSMode mode) { }
    }

    public static class StyleManager
    {
        public static Colour DefaultFontIconColour => Colour.White;
    }
}
