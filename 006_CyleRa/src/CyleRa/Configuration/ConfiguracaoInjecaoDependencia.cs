/*
 * Builds the app's dependency-injection container in one extension call. It first reads a set of
 * static Xamarin and System.Drawing members and adds logging. It then runs the registration
 * routines of the JaldaTo, Valmelor_Shared_Clients and TaldaNo libraries, the scan of this
 * assembly, the popup navigator, the database services and two singletons. Last, it appends a
 * default HTTP handler factory to JaldaTo.LibHttp. The order matters: logging is registered before
 * the first provider is built, and the final registrations come after the assembly-wide scan.
 */
using Microsoft.Extensions.DependencyInjection;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using JaldaTo.Utils.DI;
using System.Drawing;
using System.Reflection;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Forms;
using Color = System.Drawing.Color;

namespace CyleRa.Configuration
{
    /// <summary>
    /// Static holder of extension methods on IServiceCollection; it keeps no state of its own.
    /// </summary>
    public static class ConfiguracaoInjecaoDependencia
    {
        /// <summary>
        /// Entry point of the whole registration; the steps shown here only add registrations or
        /// handlers without checking for earlier ones, so it is meant to run on a fresh collection
        /// before the container is built.
        /// </summary>
        public static void ConfigurarCyleRa(this IServiceCollection services)
        {
            services.ConfiguracoesIniciais();
            // BuildServiceProvider creates a separate provider from the registrations made so far,
            // so the provider handed to ConfigureJaldaTo sees logging and the initial steps but
            // none of the registrations made on the following lines, and any singletons it creates
            // are separate instances from those of the final container.
            JaldaTo.Configuration.StartConfiguration.ConfigureJaldaTo(services, services.BuildServiceProvider());
            // These library routines receive the same collection, so what they add is visible to
            // the final container but not to the provider built on the previous line.
            Valmelor_Shared_Clients.Configuration.StartConfiguration.ConfigureValmelorSharedClients(services);
            TaldaNo.Configuration.ConfiguracaoInjecaoDependencia.ConfigureMobileInterfaces(services);
            // Passes the assembly that contains this code, so the scan covers this app's own types
            // rather than those of the libraries configured above.
            services.RegisterAllClass(Assembly.GetExecutingAssembly());
            // Registered as a factory, so the branch below runs on the first resolution of
            // IPopupNavigation and its result is reused for the rest of the container's life.
            services.AddSingleton<IPopupNavigation>(s =>
            {
                // Only the UWP platform name takes the path through
                // Util.DeviceUtil.BeginInvokeOnMainThread, whose return value becomes the
                // singleton; every other platform reads PopupNavigation.Instance directly on the
                // resolving thread.
                if (Device.RuntimePlatform == "UWP")
                {
                    return Util.DeviceUtil.BeginInvokeOnMainThread<IPopupNavigation>(() =>
                    {
                        return PopupNavigation.Instance;
                    });
                }
                else
                {
                    return PopupNavigation.Instance;
                }
            });
            // Adds transient DBContext and DBContextApp plus scoped DBContextFactory and
            // DBContextScope; resolving DBContext later asks LoginService for the current login's
            // Area, so it needs a login with a non-null area at that moment.
            CyleRa.Configuration.DBConfigureService.ConfigureDBDependencies(services);
            // These two registrations come after RegisterAllClass; if that scan also registered
            // either type, the container resolves the last registration, so these singleton ones
            // are the ones returned.
            services.AddSingleton<CyleRa.Services.ConfigService>();
            services.AddSingleton<CyleRa.Applications.ApplicationService>();

            // Appends a factory rather than an instance, so each time JaldaTo.LibHttp invokes it a
            // new MobileHttpDefaultHandler is created; this list lives outside the container.
            JaldaTo.LibHttp.NestedHandlers.Add(() =>
            {
                return new CyleRa.Https.MobileHttpDefaultHandler();
            });
        }

        /// <summary>
        /// Runs first so that its steps precede the BuildServiceProvider call; AddLogging supplies
        /// the ILoggerFactory that DBConfigureService.DefaultConfiguration resolves with
        /// GetRequiredService, so without it, or another ILoggerFactory registration, building any
        /// DbContext would throw.
        /// </summary>
        private static void ConfiguracoesIniciais(this IServiceCollection services)
        {
            // Keyboards and colors are read before logging is added; none of the three steps
            // depends on the others.
            LoadKeyboards();
            LoadColors();
            services.AddLogging();
        }

        /// <summary>
        /// The method's whole effect is evaluating the eight static Keyboard properties; nothing is
        /// returned or stored outside the method.
        /// </summary>
        private static void LoadKeyboards()
        {
            //Para pegar todas as dependencias de teclados
            var chat = Keyboard.Chat;
            var default_ = Keyboard.Default;
            var email = Keyboard.Email;
            var numeric = Keyboard.Numeric;
            var plain = Keyboard.Plain;
            var telephone = Keyboard.Telephone;
            var text = Keyboard.Text;
            var url = Keyboard.Url;
        }

        /// <summary>
        /// Each condition reads one static color property and its body is an empty statement, so
        /// the only effect is evaluating the named colors in sequence; nothing is stored or
        /// returned.
        /// </summary>
        private static void LoadColors()
        {
            // Color here is System.Drawing.Color through the alias at the top of the file, not
            // Xamarin.Forms.Color, even though both namespaces are imported; the same holds for
            // every check below.
            if (Color.AliceBlue == null)
                ;
            if (Color.AntiqueWhite == null)
                ;
            if (Color.Aqua == null)
                ;
            if (Color.Aquamarine == null)
                ;
            if (Color.Azure == null)
                ;
            if (Color.Beige == null)
                ;
            if (Color.Bisque == null)
                ;
            if (Color.Black == null)
                ;
            if (Color.BlanchedAlmond == null)
                ;
            if (Color.Blue == null)
                ;
            if (Color.BlueViolet == null)
                ;
            if (Color.Brown == null)
                ;
            if (Color.BurlyWood == null)
                ;
            if (Color.CadetBlue == null)
                ;
            if (Color.Chartreuse == null)
                ;
            if (Color.Chocolate == null)
                ;
            if (Color.Coral == null)
                ;
            if (Color.CornflowerBlue == null)
                ;
            if (Color.Cornsilk == null)
                ;
            if (Color.Crimson == null)
                ;
            if (Color.Cyan == null)
                ;
            if (Color.DarkBlue == null)
                ;
            if (Color.DarkCyan == null)
                ;
            if (Color.DarkGoldenrod == null)
                ;
            if (Color.DarkGray == null)
                ;
            if (Color.DarkGreen == null)
                ;
            if (Color.DarkKhaki == null)
                ;
            if (Color.DarkMagenta == null)
                ;
            if (Color.DarkOliveGreen == null)
                ;
            if (Color.DarkOrange == null)
                ;
            if (Color.DarkOrchid == null)
                ;
            if (Color.DarkRed == null)
                ;
            if (Color.DarkSalmon == null)
                ;
            if (Color.DarkSeaGreen == null)
                ;
            if (Color.DarkSlateBlue == null)
                ;
            if (Color.DarkSlateGray == null)
                ;
            if (Color.DarkTurquoise == null)
                ;
            if (Color.DarkViolet == null)
                ;
            if (Color.DeepPink == null)
                ;
            if (Color.DeepSkyBlue == null)
                ;
            if (Color.DimGray == null)
                ;
            if (Color.DodgerBlue == null)
                ;
            if (Color.Firebrick == null)
                ;
            if (Color.FloralWhite == null)
                ;
            if (Color.ForestGreen == null)
                ;
            if (Color.Fuchsia == null)
                ;
            if (Color.Gainsboro == null)
                ;
            if (Color.GhostWhite == null)
                ;
            if (Color.Gold == null)
                ;
            if (Color.Goldenrod == null)
                ;
            if (Color.Gray == null)
                ;
            if (Color.Green == null)
                ;
            if (Color.GreenYellow == null)
                ;
            if (Color.Honeydew == null)
                ;
            if (Color.HotPink == null)
                ;
            if (Color.IndianRed == null)
                ;
            if (Color.Indigo == null)
                ;
            if (Color.Ivory == null)
                ;
            if (Color.Khaki == null)
                ;
            if (Color.Lavender == null)
                ;
            if (Color.LavenderBlush == null)
                ;
            if (Color.LawnGreen == null)
                ;
            if (Color.LemonChiffon == null)
                ;
            if (Color.LightBlue == null)
                ;
            if (Color.LightCoral == null)
                ;
            if (Color.LightCyan == null)
                ;
            if (Color.LightGoldenrodYellow == null)
                ;
            if (Color.LightGray == null)
                ;
            if (Color.LightGreen == null)
                ;
            if (Color.LightPink == null)
                ;
            if (Color.LightSalmon == null)
                ;
            if (Color.LightSeaGreen == null)
                ;
            if (Color.LightSkyBlue == null)
                ;
            if (Color.LightSlateGray == null)
                ;
            if (Color.LightSteelBlue == null)
                ;
            if (Color.LightYellow == null)
                ;
            if (Color.Lime == null)
                ;
            if (Color.LimeGreen == null)
                ;
            if (Color.Linen == null)
                ;
            if (Color.Magenta == null)
                ;
            if (Color.Maroon == null)
                ;
            if (Color.MediumAquamarine == null)
                ;
            if (Color.MediumBlue == null)
                ;
            if (Color.MediumOrchid == null)
                ;
            if (Color.MediumPurple == null)
                ;
            if (Color.MediumSeaGreen == null)
                ;
            if (Color.MediumSlateBlue == null)
                ;
            if (Color.MediumSpringGreen == null)
                ;
            if (Color.MediumTurquoise == null)
                ;
            if (Color.MediumVioletRed == null)
                ;
            if (Color.MidnightBlue == null)
                ;
            if (Color.MintCream == null)
                ;
            if (Color.MistyRose == null)
                ;
            if (Color.Moccasin == null)
                ;
            if (Color.NavajoWhite == null)
                ;
            if (Color.Navy == null)
                ;
            if (Color.OldLace == null)
                ;
            if (Color.Olive == null)
                ;
            if (Color.OliveDrab == null)
                ;
            if (Color.Orange == null)
                ;
            if (Color.OrangeRed == null)
                ;
            if (Color.Orchid == null)
                ;
            if (Color.PaleGoldenrod == null)
                ;
            if (Color.PaleGreen == null)
                ;
            if (Color.PaleTurquoise == null)
                ;
            if (Color.PaleVioletRed == null)
                ;
            if (Color.PapayaWhip == null)
                ;
            if (Color.PeachPuff == null)
                ;
            if (Color.Peru == null)
                ;
            if (Color.Pink == null)
                ;
            if (Color.Plum == null)
                ;
            if (Color.PowderBlue == null)
                ;
            if (Color.Purple == null)
                ;
            if (Color.Red == null)
                ;
            if (Color.RosyBrown == null)
                ;
            if (Color.RoyalBlue == null)
                ;
            if (Color.SaddleBrown == null)
                ;
            if (Color.Salmon == null)
                ;
            if (Color.SandyBrown == null)
                ;
            if (Color.SeaGreen == null)
                ;
            if (Color.SeaShell == null)
                ;
            if (Color.Sienna == null)
                ;
            if (Color.Silver == null)
                ;
            if (Color.SkyBlue == null)
                ;
            if (Color.SlateBlue == null)
                ;
            if (Color.SlateGray == null)
                ;
            if (Color.Snow == null)
                ;
            if (Color.SpringGreen == null)
                ;
            if (Color.SteelBlue == null)
                ;
            if (Color.Tan == null)
                ;
            if (Color.Teal == null)
                ;
            if (Color.Thistle == null)
                ;
            if (Color.Tomato == null)
                ;
            if (Color.Transparent == null)
                ;
            if (Color.Turquoise == null)
                ;
            if (Color.Violet == null)
                ;
            if (Color.Wheat == null)
                ;
            if (Color.White == null)
                ;
            if (Color.WhiteSmoke == null)
                ;
            if (Color.Yellow == null)
                ;
            // Last of the checks; adding or removing a color in this list changes only which
            // properties get evaluated, not any registration.
            if (Color.YellowGreen == null)
                ;
        }
    }
}
