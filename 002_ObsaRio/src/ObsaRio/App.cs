/*
 * Registers the app's services through ConfigurarObsaRio and returns MainPage as the first page
 * type.
 */
using Microsoft.Extensions.DependencyInjection;
using ObsaRio.Configuration;
using ObsaRio.Views;
using CyleRa.Applications;
using CyleRa.Configuration;
using System;
using Xamarin.Forms;

namespace ObsaRio
{
    public class App : BaseApplication
    {
        public App(ISpecificPlatform pSpecificPlatform) : base(pSpecificPlatform)
        {
        }

        protected override Type ConfigureApplication(IServiceCollection serviceCollection)
        {
            serviceCollection.ConfigurarObsaRio();
            // The base class receives a page type here, not an instance.
            return typeof(MainPage);
        }
    }
}
