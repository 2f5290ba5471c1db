// IDE stand-in: icon-font references ("icon:<name>" strings) drawn from a glyph page.
using SolbeTec.Graphics;

namespace Graphics
{
    public class IconTTF
    {
        private IconTTF(string name) => Name = name;

        public string Name { get; }
        public float FontSize { get; set; } = 16;

        /// <summary>An icon for "icon:&lt;name&gt;", null for any other string (such as an image path).</summary>
        public static IconTTF FromString(string path) =>
            path != null && path.StartsWith("icon:") ? new IconTTF(path.Substring(5)) : null;

        public CachedGlyph GetGlyph()
        {
            var glyph = new CachedGlyph { width = (int)FontSize, height = (int)FontSize };
            glyph.slot.TexturePage.Image = new ImageRef("icon:" + Name);
            return glyph;
        }
    }
}
