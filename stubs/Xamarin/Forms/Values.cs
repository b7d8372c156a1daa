// Stand-in for Xamarin.Forms on this machine: value types (Color, Thickness, LayoutOptions, GridLength, Keyboard, geometry) and enums.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public readonly struct Color : IEquatable<Color>
    {
        readonly bool _isDefault;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
            _isDefault = false;
        }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }
        Color(bool isDefault) { R = G = B = A = -1; _isDefault = isDefault; }

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => _isDefault;

        public static Color Default => new Color(true);
        public static readonly Color Transparent = FromUint(0x00FFFFFF);

        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0, 1);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromUint(uint argb) => FromRgba((int)((argb >> 16) & 0xff), (int)((argb >> 8) & 0xff), (int)(argb & 0xff), (int)(argb >> 24));

        public static Color FromHex(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return Default;
            hex = hex.Trim().TrimStart('#');
            int H(int i, int n) => int.Parse(hex.Substring(i, n), NumberStyles.HexNumber);
            int D(int i) { int v = H(i, 1); return v * 16 + v; }
            switch (hex.Length)
            {
                case 3: return FromRgb(D(0), D(1), D(2));
                case 4: return FromRgba(D(1), D(2), D(3), D(0));
                case 6: return FromRgb(H(0, 2), H(2, 2), H(4, 2));
                case 8: return FromRgba(H(2, 2), H(4, 2), H(6, 2), H(0, 2));
                default: return Default;
            }
        }

        public string ToHex()
        {
            if (IsDefault) return "";
            int C(double v) => (int)Math.Round(v * 255);
            return $"#{C(A):X2}{C(R):X2}{C(G):X2}{C(B):X2}";
        }

        public bool Equals(Color other) => _isDefault == other._isDefault && R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A, _isDefault);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => IsDefault ? "Default" : ToHex();

        public static implicit operator System.Drawing.Color(Color c)
            => c.IsDefault ? System.Drawing.Color.Empty : System.Drawing.Color.FromArgb((int)(c.A * 255), (int)(c.R * 255), (int)(c.G * 255), (int)(c.B * 255));
        public static implicit operator Color(System.Drawing.Color c)
            => c.IsEmpty ? Default : FromRgba(c.R, c.G, c.B, c.A);

        public static readonly Color AliceBlue = FromUint(0xFFF0F8FF);
        public static readonly Color AntiqueWhite = FromUint(0xFFFAEBD7);
        public static readonly Color Aqua = FromUint(0xFF00FFFF);
        public static readonly Color Aquamarine = FromUint(0xFF7FFFD4);
        public static readonly Color Azure = FromUint(0xFFF0FFFF);
        public static readonly Color Beige = FromUint(0xFFF5F5DC);
        public static readonly Color Bisque = FromUint(0xFFFFE4C4);
        public static readonly Color Black = FromUint(0xFF000000);
        public static readonly Color BlanchedAlmond = FromUint(0xFFFFEBCD);
        public static readonly Color Blue = FromUint(0xFF0000FF);
        public static readonly Color BlueViolet = FromUint(0xFF8A2BE2);
        public static readonly Color Brown = FromUint(0xFFA52A2A);
        public static readonly Color BurlyWood = FromUint(0xFFDEB887);
        public static readonly Color CadetBlue = FromUint(0xFF5F9EA0);
        public static readonly Color Chartreuse = FromUint(0xFF7FFF00);
        public static readonly Color Chocolate = FromUint(0xFFD2691E);
        public static readonly Color Coral = FromUint(0xFFFF7F50);
        public static readonly Color CornflowerBlue = FromUint(0xFF6495ED);
        public static readonly Color Cornsilk = FromUint(0xFFFFF8DC);
        public static readonly Color Crimson = FromUint(0xFFDC143C);
        public static readonly Color Cyan = FromUint(0xFF00FFFF);
        public static readonly Color DarkBlue = FromUint(0xFF00008B);
        public static readonly Color DarkCyan = FromUint(0xFF008B8B);
        public static readonly Color DarkGoldenrod = FromUint(0xFFB8860B);
        public static readonly Color DarkGray = FromUint(0xFFA9A9A9);
        public static readonly Color DarkGreen = FromUint(0xFF006400);
        public static readonly Color DarkKhaki = FromUint(0xFFBDB76B);
        public static readonly Color DarkMagenta = FromUint(0xFF8B008B);
        public static readonly Color DarkOliveGreen = FromUint(0xFF556B2F);
        public static readonly Color DarkOrange = FromUint(0xFFFF8C00);
        public static readonly Color DarkOrchid = FromUint(0xFF9932CC);
        public static readonly Color DarkRed = FromUint(0xFF8B0000);
        public static readonly Color DarkSalmon = FromUint(0xFFE9967A);
        public static readonly Color DarkSeaGreen = FromUint(0xFF8FBC8F);
        public static readonly Color DarkSlateBlue = FromUint(0xFF483D8B);
        public static readonly Color DarkSlateGray = FromUint(0xFF2F4F4F);
        public static readonly Color DarkTurquoise = FromUint(0xFF00CED1);
        public static readonly Color DarkViolet = FromUint(0xFF9400D3);
        public static readonly Color DeepPink = FromUint(0xFFFF1493);
        public static readonly Color DeepSkyBlue = FromUint(0xFF00BFFF);
        public static readonly Color DimGray = FromUint(0xFF696969);
        public static readonly Color DodgerBlue = FromUint(0xFF1E90FF);
        public static readonly Color Firebrick = FromUint(0xFFB22222);
        public static readonly Color FloralWhite = FromUint(0xFFFFFAF0);
        public static readonly Color ForestGreen = FromUint(0xFF228B22);
        public static readonly Color Fuchsia = FromUint(0xFFFF00FF);
        public static readonly Color Gainsboro = FromUint(0xFFDCDCDC);
        public static readonly Color GhostWhite = FromUint(0xFFF8F8FF);
        public static readonly Color Gold = FromUint(0xFFFFD700);
        public static readonly Color Goldenrod = FromUint(0xFFDAA520);
        public static readonly Color Gray = FromUint(0xFF808080);
        public static readonly Color Green = FromUint(0xFF008000);
        public static readonly Color GreenYellow = FromUint(0xFFADFF2F);
        public static readonly Color Honeydew = FromUint(0xFFF0FFF0);
        public static readonly Color HotPink = FromUint(0xFFFF69B4);
        public static readonly Color IndianRed = FromUint(0xFFCD5C5C);
        public static readonly Color Indigo = FromUint(0xFF4B0082);
        public static readonly Color Ivory = FromUint(0xFFFFFFF0);
        public static readonly Color Khaki = FromUint(0xFFF0E68C);
        public static readonly Color Lavender = FromUint(0xFFE6E6FA);
        public static readonly Color LavenderBlush = FromUint(0xFFFFF0F5);
        public static readonly Color LawnGreen = FromUint(0xFF7CFC00);
        public static readonly Color LemonChiffon = FromUint(0xFFFFFACD);
        public static readonly Color LightBlue = FromUint(0xFFADD8E6);
        public static readonly Color LightCoral = FromUint(0xFFF08080);
        public static readonly Color LightCyan = FromUint(0xFFE0FFFF);
        public static readonly Color LightGoldenrodYellow = FromUint(0xFFFAFAD2);
        public static readonly Color LightGray = FromUint(0xFFD3D3D3);
        public static readonly Color LightGreen = FromUint(0xFF90EE90);
        public static readonly Color LightPink = FromUint(0xFFFFB6C1);
        public static readonly Color LightSalmon = FromUint(0xFFFFA07A);
        public static readonly Color LightSeaGreen = FromUint(0xFF20B2AA);
        public static readonly Color LightSkyBlue = FromUint(0xFF87CEFA);
        public static readonly Color LightSlateGray = FromUint(0xFF778899);
        public static readonly Color LightSteelBlue = FromUint(0xFFB0C4DE);
        public static readonly Color LightYellow = FromUint(0xFFFFFFE0);
        public static readonly Color Lime = FromUint(0xFF00FF00);
        public static readonly Color LimeGreen = FromUint(0xFF32CD32);
        public static readonly Color Linen = FromUint(0xFFFAF0E6);
        public static readonly Color Magenta = FromUint(0xFFFF00FF);
        public static readonly Color Maroon = FromUint(0xFF800000);
        public static readonly Color MediumAquamarine = FromUint(0xFF66CDAA);
        public static readonly Color MediumBlue = FromUint(0xFF0000CD);
        public static readonly Color MediumOrchid = FromUint(0xFFBA55D3);
        public static readonly Color MediumPurple = FromUint(0xFF9370DB);
        public static readonly Color MediumSeaGreen = FromUint(0xFF3CB371);
        public static readonly Color MediumSlateBlue = FromUint(0xFF7B68EE);
        public static readonly Color MediumSpringGreen = FromUint(0xFF00FA9A);
        public static readonly Color MediumTurquoise = FromUint(0xFF48D1CC);
        public static readonly Color MediumVioletRed = FromUint(0xFFC71585);
        public static readonly Color MidnightBlue = FromUint(0xFF191970);
        public static readonly Color MintCream = FromUint(0xFFF5FFFA);
        public static readonly Color MistyRose = FromUint(0xFFFFE4E1);
        public static readonly Color Moccasin = FromUint(0xFFFFE4B5);
        public static readonly Color NavajoWhite = FromUint(0xFFFFDEAD);
        public static readonly Color Navy = FromUint(0xFF000080);
        public static readonly Color OldLace = FromUint(0xFFFDF5E6);
        public static readonly Color Olive = FromUint(0xFF808000);
        public static readonly Color OliveDrab = FromUint(0xFF6B8E23);
        public static readonly Color Orange = FromUint(0xFFFFA500);
        public static readonly Color OrangeRed = FromUint(0xFFFF4500);
        public static readonly Color Orchid = FromUint(0xFFDA70D6);
        public static readonly Color PaleGoldenrod = FromUint(0xFFEEE8AA);
        public static readonly Color PaleGreen = FromUint(0xFF98FB98);
        public static readonly Color PaleTurquoise = FromUint(0xFFAFEEEE);
        public static readonly Color PaleVioletRed = FromUint(0xFFDB7093);
        public static readonly Color PapayaWhip = FromUint(0xFFFFEFD5);
        public static readonly Color PeachPuff = FromUint(0xFFFFDAB9);
        public static readonly Color Peru = FromUint(0xFFCD853F);
        public static readonly Color Pink = FromUint(0xFFFFC0CB);
        public static readonly Color Plum = FromUint(0xFFDDA0DD);
        public static readonly Color PowderBlue = FromUint(0xFFB0E0E6);
        public static readonly Color Purple = FromUint(0xFF800080);
        public static readonly Color Red = FromUint(0xFFFF0000);
        public static readonly Color RosyBrown = FromUint(0xFFBC8F8F);
        public static readonly Color RoyalBlue = FromUint(0xFF4169E1);
        public static readonly Color SaddleBrown = FromUint(0xFF8B4513);
        public static readonly Color Salmon = FromUint(0xFFFA8072);
        public static readonly Color SandyBrown = FromUint(0xFFF4A460);
        public static readonly Color SeaGreen = FromUint(0xFF2E8B57);
        public static readonly Color SeaShell = FromUint(0xFFFFF5EE);
        public static readonly Color Sienna = FromUint(0xFFA0522D);
        public static readonly Color Silver = FromUint(0xFFC0C0C0);
        public static readonly Color SkyBlue = FromUint(0xFF87CEEB);
        public static readonly Color SlateBlue = FromUint(0xFF6A5ACD);
        public static readonly Color SlateGray = FromUint(0xFF708090);
        public static readonly Color Snow = FromUint(0xFFFFFAFA);
        public static readonly Color SpringGreen = FromUint(0xFF00FF7F);
        public static readonly Color SteelBlue = FromUint(0xFF4682B4);
        public static readonly Color Tan = FromUint(0xFFD2B48C);
        public static readonly Color Teal = FromUint(0xFF008080);
        public static readonly Color Thistle = FromUint(0xFFD8BFD8);
        public static readonly Color Tomato = FromUint(0xFFFF6347);
        public static readonly Color Turquoise = FromUint(0xFF40E0D0);
        public static readonly Color Violet = FromUint(0xFFEE82EE);
        public static readonly Color Wheat = FromUint(0xFFF5DEB3);
        public static readonly Color White = FromUint(0xFFFFFFFF);
        public static readonly Color WhiteSmoke = FromUint(0xFFF5F5F5);
        public static readonly Color Yellow = FromUint(0xFFFFFF00);
        public static readonly Color YellowGreen = FromUint(0xFF9ACD32);
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
        internal static Thickness Parse(string s)
        {
            var p = s.Split(',');
            double D(int i) => double.Parse(p[i], CultureInfo.InvariantCulture);
            return p.Length switch { 1 => new Thickness(D(0)), 2 => new Thickness(D(0), D(1)), _ => new Thickness(D(0), D(1), D(2), D(3)) };
        }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions o && Equals(o);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public override string ToString() => $"{Value}.{GridUnitType}";
    }

    public struct Size : IEquatable<Size>
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static readonly Size Zero = default;
        public bool Equals(Size o) => Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Size s && Equals(s);
        public override int GetHashCode() => HashCode.Combine(Width, Height);
        public static bool operator ==(Size a, Size b) => a.Equals(b);
        public static bool operator !=(Size a, Size b) => !a.Equals(b);
    }

    public struct Point : IEquatable<Point>
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static readonly Point Zero = default;
        public bool Equals(Point o) => X == o.X && Y == o.Y;
        public override bool Equals(object obj) => obj is Point p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
    }

    public struct Rectangle : IEquatable<Rectangle>
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rectangle(Point loc, Size sz) : this(loc.X, loc.Y, sz.Width, sz.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Equals(Rectangle o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is Rectangle r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
    }

    public class Keyboard
    {
        readonly string _name;
        protected Keyboard() { _name = "Custom"; }
        Keyboard(string name) { _name = name; }
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public override string ToString() => _name;
    }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }
    public enum OSAppTheme { Unspecified, Light, Dark }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemsUpdatingScrollMode { KeepItemsInView, KeepScrollOffset, KeepLastItemInView }
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }
    public enum SeparatorVisibility { Default, None }
    public enum FlyoutLayoutBehavior { Default, SplitOnLandscape, Split, Popover, SplitOnPortrait }

    public class Easing
    {
        readonly Func<double, double> _f;
        public Easing(Func<double, double> easingFunc) { _f = easingFunc; }
        public double Ease(double v) => _f(v);
        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI * 0.5));
    }


}
