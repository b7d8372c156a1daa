/*
 * Resolves pages from dependency injection, by default each from a service provider of a freshly
 * created scope. The page's InNewScope flag is set to record whether that happened. The generic
 * and Type-based overloads follow the same steps; the Type-based one first checks that the type
 * implements IBasePage.
 */
using Microsoft.Extensions.DependencyInjection;
using JaldaTo;
using CyleRa.DataBase;
using CyleRa.Services;
using CyleRa.Util;
using System;
using Xamarin.Forms;

namespace CyleRa.Pages
{
    public class PageFactory
    {
        readonly IServiceProvider ServiceProvider;
        readonly IServiceScopeFactory ServiceScopeFactory;

        public PageFactory(IServiceProvider pServiceProvider, IServiceScopeFactory pScopeFactory)
        {
            ServiceProvider = pServiceProvider;
            ServiceScopeFactory = pScopeFactory;
        }

        public T GetPage<T>(bool inCurrentScope = false)
            where T : IBasePage
        {
            IServiceProvider sp = ServiceProvider;

            // Scoped services resolved by this page and its dependencies come from the new scope,
            // not from the ones shared with the caller. inCurrentScope true keeps the factory's
            // own provider.
            if (!inCurrentScope)
                sp = ServiceScopeFactory.CreateScope().ServiceProvider;

            T page = sp.GetRequiredService<T>();

            // InNewScope is false only when the page was taken from the current scope.
            if (page is IBasePage p)
                p.InNewScope = !inCurrentScope;

            return page;
        }

        public IBasePage GetPage(Type pPageType, bool inCurrentScope = false)
        {
            // Rejects non-page types with an ArgumentException before anything is resolved or any
            // scope is created.
            if (!typeof(IBasePage).IsAssignableFrom(pPageType))
                throw new ArgumentException($"A página {pPageType.Name} não é uma página do tipo {nameof(IBasePage)}");

            IServiceProvider sp = ServiceProvider;

            if (!inCurrentScope)
                sp = ServiceScopeFactory.CreateScope().ServiceProvider;

            IBasePage page = (IBasePage)sp.GetRequiredService(pPageType);
            page.InNewScope = !inCurrentScope;

            return page;
        }
    }
}
