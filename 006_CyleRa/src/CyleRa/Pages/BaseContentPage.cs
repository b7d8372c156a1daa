/*
 * Non-generic page base, fixing the generic BaseContentPage type argument to bool.
 */
using System;

namespace CyleRa.Pages
{
    public abstract class BaseContentPage : BaseContentPage<bool>
    {
        protected BaseContentPage(IServiceProvider pServiceProvider) : base(pServiceProvider) { }
    }
}
