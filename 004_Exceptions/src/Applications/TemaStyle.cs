/*
 * Holds the thirteen colours of the app's theme as properties that notify through SetProperty.
 * Each colour is serialized by ColorJsonConverter. GetTemaDefault returns a new instance on every
 * call, so a caller can change it without affecting other defaults. Reading falls back to
 * Color.Empty for anything ColorHexConverter.HexToColor cannot parse.
 */
using System;
using System.Drawing;
using System.Text.Json;
using System.Text.Json.Serialization;
using JaldaTo.Converter.Colors;
using JaldaTo.Reflection;

namespace JaldaTo.Applications
{
    /// <summary>The app's colour theme (the APP_TEMA setting); each colour goes to JSON as "#AARRGGBB".</summary>
    public class TemaStyle : NotifyPropertyChanged<TemaStyle>
    {
        /// <summary>
        /// Backing fields start as default(Color), which is Color.Empty. A theme built without
        /// GetTemaDefault therefore writes every unset colour as "#00000000".
        /// </summary>
        private Color _PageBackgroundColor, _CardBackgroundColor, _NavigationBarColor, _PrimaryColor, _NavigationBarTextColor,
            _TitleTextColor, _PrimaryTextColor, _SecondaryTextColor, _PlaceholderColor, _SideMenuBackgroundColor,
            _SideMenuTextColor, _SideMenuBackgroundSelectedColor, _SideMenuSelectedTextColor;

        /// <summary>
        /// Each property pairs its own backing field with SetProperty and the converter attribute.
        /// A new colour needs all three, or it is not written in the hex form.
        /// </summary>
        [JsonConverter(typeof(ColorJsonConverter))] public Color PageBackgroundColor { get => _PageBackgroundColor; set => SetProperty(ref _PageBackgroundColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color CardBackgroundColor { get => _CardBackgroundColor; set => SetProperty(ref _CardBackgroundColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color NavigationBarColor { get => _NavigationBarColor; set => SetProperty(ref _NavigationBarColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color PrimaryColor { get => _PrimaryColor; set => SetProperty(ref _PrimaryColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color NavigationBarTextColor { get => _NavigationBarTextColor; set => SetProperty(ref _NavigationBarTextColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color TitleTextColor { get => _TitleTextColor; set => SetProperty(ref _TitleTextColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color PrimaryTextColor { get => _PrimaryTextColor; set => SetProperty(ref _PrimaryTextColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color SecondaryTextColor { get => _SecondaryTextColor; set => SetProperty(ref _SecondaryTextColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color PlaceholderColor { get => _PlaceholderColor; set => SetProperty(ref _PlaceholderColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color SideMenuBackgroundColor { get => _SideMenuBackgroundColor; set => SetProperty(ref _SideMenuBackgroundColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color SideMenuTextColor { get => _SideMenuTextColor; set => SetProperty(ref _SideMenuTextColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color SideMenuBackgroundSelectedColor { get => _SideMenuBackgroundSelectedColor; set => SetProperty(ref _SideMenuBackgroundSelectedColor, value); }
        [JsonConverter(typeof(ColorJsonConverter))] public Color SideMenuSelectedTextColor { get => _SideMenuSelectedTextColor; set => SetProperty(ref _SideMenuSelectedTextColor, value); }

        /// <summary>The built-in light theme: blue bars, white pages, dark text.</summary>
        public static TemaStyle GetTemaDefault() => new TemaStyle
        {
            PageBackgroundColor = Color.FromArgb(0xFF, 0xF5, 0xF5, 0xF5),
            CardBackgroundColor = Color.White,
            NavigationBarColor = Color.FromArgb(0xFF, 0x15, 0x65, 0xC0),
            PrimaryColor = Color.FromArgb(0xFF, 0x19, 0x76, 0xD2),
            NavigationBarTextColor = Color.White,
            TitleTextColor = Color.FromArgb(0xFF, 0x21, 0x21, 0x21),
            PrimaryTextColor = Color.FromArgb(0xFF, 0x21, 0x21, 0x21),
            SecondaryTextColor = Color.FromArgb(0xFF, 0x61, 0x61, 0x61),
            PlaceholderColor = Color.FromArgb(0xFF, 0x75, 0x75, 0x75),
            SideMenuBackgroundColor = Color.White,
            SideMenuTextColor = Color.FromArgb(0xFF, 0x21, 0x21, 0x21),
            SideMenuBackgroundSelectedColor = Color.FromArgb(0xFF, 0xBB, 0xDE, 0xFB),
            SideMenuSelectedTextColor = Color.FromArgb(0xFF, 0x0D, 0x47, 0xA1),
        };

        /// <summary>A colour as "#AARRGGBB" (also reads "#RRGGBB").</summary>
        public class ColorJsonConverter : JsonConverter<Color>
        {
            /// <summary>
            /// A JSON null becomes "", and text that HexToColor rejects becomes Color.Empty instead
            /// of failing the whole theme.
            /// </summary>
            public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
                ColorHexConverter.HexToColor(reader.GetString() ?? "") ?? Color.Empty;

            /// <summary>
            /// Alpha comes first and every channel takes two uppercase hex digits. For example,
            /// FromArgb(0xFF, 0x19, 0x76, 0xD2) is written as "#FF1976D2", which Read turns back
            /// into the same colour.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options) =>
                writer.WriteStringValue($"#{value.A:X2}{value.R:X2}{value.G:X2}{value.B:X2}");
        }
    }
}
