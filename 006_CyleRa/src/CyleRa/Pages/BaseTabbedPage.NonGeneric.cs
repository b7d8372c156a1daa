/*
 * Gives a non-generic tabbed page base by fixing the generic argument to bool.
 */
using System;
using Xamarin.Forms;

namespace CyleRa.Pages
{
    public abstract class BaseTabbedPage : BaseTabbedPage<bool>
    {
        protected BaseTabbedPage(IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
        }
    }
}
