/*
 * Holds a DBContextFactory, taken from the service provider at construction, for services over
 * entity types derived from PessoaModel.
 */
using Microsoft.Extensions.DependencyInjection;
using TaldaNo.Pessoas;
using CyleRa.DataBase;
using System;

namespace CyleRa.Entidades{

    public class PessoaService<TEntity> where TEntity : PessoaModel{

        protected readonly DBContextFactory DBContextFactory;

        public PessoaService(IServiceProvider pServiceProvider){
            // GetRequiredService throws if no DBContextFactory is registered, so construction
            // fails rather than leaving the field null.
            DBContextFactory = pServiceProvider.GetRequiredService<DBContextFactory>();
        }
    }
}
