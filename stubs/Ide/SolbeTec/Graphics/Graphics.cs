// IDE stand-in: the renderer. It draws nothing; every text, rectangle, quad and primitive is recorded in Renderer.Log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;

namespace SolbeTec.Graphics
{
    /// <summary>One recorded drawing call, tagged with the gadget that was being rendered.</summary>
    public sealed class DrawRecord
    {
        public GUIBase Gadget;
        public string Kind;
        public string Text;
        public float X, Y, W, H;
        public Colour Colour;

        public override string ToString() =>
            $"[{Gadget?.Name ?? Gadget?.GetType().Name ?? "-"}] {Kind} {(Text != null ? "\"" + Text + "\" " : "")}@{X:0.#},{Y:0.#}{(W != 0 || H != 0 ? $" {W:0.#}x{H:0.#}" : "")}{(Colour != null ? " " + Colour : "")}";
    }

    /// <summary>The draw log. The frame loop sets Current to the gadget it renders and clears the log at the start of each frame.</summary>
    public static class Renderer
    {
        public static readonly List<DrawRecord> Log = new List<DrawRecord>();
        public static GUIBase Current;

        public static void Record(string kind, string text, float x, float y, float w, float h, Colour c)
        {
            lock (Log)
                Log.Add(new DrawRecord { Gadget = Current, Kind = kind, Text = text, X = x, Y = y, W = w, H = h, Colour = c });
        }

        public static void Clear()
        {
            lock (Log)
                Log.Clear();
        }

        /// <summary>The records drawn by root or its descendants (all records when root is null).</summary>
        public static List<DrawRecord> For(GUIBase root)
        {
            lock (Log)
                return Log.Where(r => root == null || r.Gadget != null && r.Gadget.IsChildOf(root)).ToList();
        }
    }

    public class FontTTF
    {
        public const float CharWidth = 8, Height = 16;
        public static readonly FontTTF Default = new FontTTF();

        public float GetHeight() => Height;
        public float MeasureWidth(string text) => (text?.Length ?? 0) * CharWidth;
    }

    public enum eFontAlign { Left, Middle, Right, Top, Bottom }

    public static class TextRenderer
    {
        public static float DrawOrderedText(string text, float x, float y, FontTTF font, eFontAlign h, eFontAlign v, Colour c)
        {
            float w = (font ?? FontTTF.Default).MeasureWidth(text);
            Renderer.Record("text", text ?? "", x, y, w, FontTTF.Height, c);
            return w;
        }

        public static void DrawRect(rect area, Colour c) => Renderer.Record("rect", null, area.x, area.y, area.w, area.h, c);
    }

    public static class Scene
    {
        public static void DrawQuad(float x, float y, float w, float h, Colour c) => Renderer.Record("quad", null, x, y, w, h, c);

        public static void DrawTexturedQuad(TextureRef tex, point pos, rect region = null) =>
            Renderer.Record("image", tex?.Name, pos.x, pos.y, tex?.width ?? 0, tex?.height ?? 0, null);
    }

    /// <summary>An image file; its size is read from the PNG header, 16x16 when the file is missing.</summary>
    public class ImageRef
    {
        public ImageRef(string path)
        {
            Path = path;
            width = height = 16;
            try
            {
                byte[] head = new byte[24];
                using (var f = File.OpenRead(path))
                    Exists = f.Read(head, 0, 24) == 24;
                if (Exists && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
                {
                    width = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
                    height = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        public string Path { get; }
        public bool Exists { get; }
        public int width, height;
    }

    public class TextureRef
    {
        public TextureRef(ImageRef image)
        {
            Image = image;
            width = image?.width ?? 16;
            height = image?.height ?? 16;
        }

        public ImageRef Image { get; }
        public string Name => System.IO.Path.GetFileName(Image?.Path ?? "");
        public float width, height;
    }

    public static class TextureManager
    {
        public static TextureRef Create(ImageRef image) => new TextureRef(image);
    }

    /// <summary>A glyph of an icon font, kept on a texture page.</summary>
    public class CachedGlyph
    {
        public sealed class Location { public int x, y; }
        public sealed class Texture { public ImageRef ImageRef; }

        public sealed class Page
        {
            public ImageRef Image;
            public Texture GetActualTexture() => new Texture { ImageRef = Image };
        }

        public sealed class Slot
        {
            public Location loc = new Location();
            public Page TexturePage = new Page();
        }

        public int width, height;
        public Slot slot = new Slot();
    }

    public enum ePrimType { TriangleList, LineStrip, LineList, PointList }

    public struct VertexFormatXYCUV { }

    public struct VertexFormatXYC { }

    /// <summary>Collects vertices; End() records the primitive with its bounding box and colour.</summary>
    public class PrimitiveBuilder<TVertex>
    {
        private readonly ePrimType type;
        private readonly string name;
        private readonly List<(float x, float y)> points = new List<(float, float)>();
        private TextureRef texture;
        private Colour colour;

        public PrimitiveBuilder(ePrimType type, int vertexCount, string name)
        {
            this.type = type;
            this.name = name;
        }

        public PrimitiveBuilder<TVertex> SetTexture1(TextureRef t)
        {
            texture = t;
            return this;
        }

        public void AddXYCUV(float x, float y, Colour c, float u, float v) => AddXYC(x, y, c);

        public void AddXYC(float x, float y, Colour c)
        {
            points.Add((x, y));
            colour = c;
        }

        public void End()
        {
            if (points.Count == 0)
                return;
            float x0 = points.Min(p => p.x), y0 = points.Min(p => p.y);
            Renderer.Record(texture != null ? "image" : "prim", $"{name} {type}{(texture != null ? " " + texture.Name : "")}", x0, y0,
                points.Max(p => p.x) - x0, points.Max(p => p.y) - y0, colour);
        }
    }
}
