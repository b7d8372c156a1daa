// Stand-in for Xamarin.Forms.Svg (SvgImageSource.FromSvgResource): an image source reading an SVG embedded in
// the calling assembly. There are no pixels to draw at a size or in a colour: the text screen names the SVG.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Xamarin.Forms.Svg
{
    public class SvgImageSource : StreamImageSource
    {
        readonly string _resource;

        SvgImageSource(Assembly assembly, string resource)
        {
            _resource = resource ?? throw new ArgumentNullException(nameof(resource));
            // Read when an image asks for it, as the renderer would: a missing resource gives no stream.
            Stream = _ =>
            {
                var names = assembly.GetManifestResourceNames();
                var name = names.FirstOrDefault(n => n == resource) ?? names.FirstOrDefault(n => n.EndsWith(resource, StringComparison.Ordinal));
                return Task.FromResult(name == null ? null : assembly.GetManifestResourceStream(name));
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImageSource FromSvgResource(string resource, double width, double height, Color color = default, Assembly assembly = null)
            => new SvgImageSource(assembly ?? Assembly.GetCallingAssembly(), resource);

        /// <summary>"CyleRa.Assets.Images.barcode_scan.svg" reads as "barcode_scan.svg".</summary>
        public override string Describe()
        {
            var stem = _resource.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) ? _resource.Substring(0, _resource.Length - 4) : _resource;
            return stem.Substring(stem.LastIndexOf('.') + 1) + ".svg";
        }
    }
}
