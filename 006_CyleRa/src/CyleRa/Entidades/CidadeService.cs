/*
 * Holds a database context factory, taken from the service provider when the service is built, for
 * city data access.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using TaldaNo.Enderecos;
using CyleRa.DataBase;

namespace CyleRa.Entidades
{
    public class CidadeService
    {
        protected readonly DBContextFactory DBContextFactory;

        public CidadeService(IServiceProvider pServiceProvider)
        {
            // GetRequiredService throws if no DBContextFactory is registered, so construction
            // fails early rather than later on first use.
            DBContextFactory = pServiceProvider.GetRequiredService<DBContextFactory>();
        }
    }
}
