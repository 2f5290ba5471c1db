// IDE stand-in: the IDE's colour and rectangle / point value classes.
using System;

namespace SolbeTec.Core.Utils
{
    /// <summary>An RGBA colour, 0-255 per channel.</summary>
    public class Colour
    {
        public Colour(int r, int g, int b) : this(r, g, b, 255) { }

        public Colour(int r, int g, int b, int a)
        {
            red = Math.Clamp(r, 0, 255);
            green = Math.Clamp(g, 0, 255);
            blue = Math.Clamp(b, 0, 255);
            alpha = Math.Clamp(a, 0, 255);
        }

        /// <summary>Channels from 0 to 1.</summary>
        public Colour(float r, float g, float b) : this((int)MathF.Round(r * 255), (int)MathF.Round(g * 255), (int)MathF.Round(b * 255)) { }

        public int red { get; }
        public int green { get; }
        public int blue { get; }
        public int alpha { get; }
        public float redf => red / 255f;
        public float greenf => green / 255f;
        public float bluef => blue / 255f;

        public static Colour Black => new Colour(0, 0, 0);
        public static Colour White => new Colour(255, 255, 255);
        public static Colour Red => new Colour(255, 0, 0);
        public static Colour Green => new Colour(0, 255, 0);
        public static Colour Blue => new Colour(0, 0, 255);
        public static Colour Yellow => new Colour(255, 255, 0);
        public static Colour Cyan => new Colour(0, 255, 255);
        public static Colour Purple => new Colour(255, 0, 255);
        public static Colour Gray => new Colour(128, 128, 128);
        public static Colour LightGray => new Colour(192, 192, 192);
        public static Colour DarkGray => new Colour(64, 64, 64);
        public static Colour DarkRed => new Colour(128, 0, 0);
        public static Colour DarkGreen => new Colour(0, 128, 0);
        public static Colour DarkBlue => new Colour(0, 0, 128);
        public static Colour DarkYellow => new Colour(128, 128, 0);
        public static Colour DarkCyan => new Colour(0, 128, 128);
        public static Colour DarkPurple => new Colour(128, 0, 128);

        public override bool Equals(object obj) => obj is Colour c && c.red == red && c.green == green && c.blue == blue && c.alpha == alpha;
        public override int GetHashCode() => HashCode.Combine(red, green, blue, alpha);
        public override string ToString() => $"#{red:x2}{green:x2}{blue:x2}{alpha:x2}";
    }

    /// <summary>A float rectangle; left/top are the same as x/y.</summary>
    public class rect
    {
        public float x, y, w, h;

        public rect() { }

        public rect(float x, float y, float w, float h)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
        }

        public float left { get => x; set => x = value; }
        public float top { get => y; set => y = value; }
        public float right => x + w;

        public bool Contains(float px, float py) => px >= x && px < x + w && py >= y && py < y + h;
        public rect Copy() => new rect(x, y, w, h);
        public bool SameAs(rect o) => o != null && o.x == x && o.y == y && o.w == w && o.h == h;
        public override string ToString() => $"({x:0.#},{y:0.#} {w:0.#}x{h:0.#})";
    }

    public class irect
    {
        public int x, y, w, h;

        public irect(int x, int y, int w, int h, bool flag = false)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.h = h;
        }
    }

    public class point
    {
        public float x, y;

        public point() { }

        public point(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
