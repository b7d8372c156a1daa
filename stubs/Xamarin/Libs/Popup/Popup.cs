// Stand-in for Rg.Plugins.Popup (PopupPage, IPopupNavigation, PopupNavigation.Instance, ScaleAnimation,
// MoveAnimationOptions): popup pages shown over the current page on the text screen, where their elements are
// used like a page's; `back` offers the back key to the top popup and removes it unless the popup keeps itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Contracts
{
    /// <summary>How a popup would move on and off the screen; the text screen has no movement, so it is only kept.</summary>
    public interface IPopupAnimation { }

    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>A popup does not pop the modal stack: false lets the popup navigation remove it.</summary>
        protected override bool OnBackButtonPressed() => false;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly Lazy<IPopupNavigation> Lazy = new Lazy<IPopupNavigation>(() => new PopupNavigationImpl());

        public static IPopupNavigation Instance => Lazy.Value;
    }

    sealed class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            return Device.InvokeOnMainThreadAsync(() =>
            {
                if (_stack.Contains(page)) throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                _stack.Add(page);
                page.Parent = Application.Current;
                ScreenLayers.ShowPopup(page, () => Back(page));
                page.SendAppearing();
            });
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            return Device.InvokeOnMainThreadAsync(() => Remove(page));
        }

        void Remove(PopupPage page)
        {
            if (!_stack.Contains(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            _stack.Remove(page);
            page.SendDisappearing();
            ScreenLayers.HidePopup(page);
            page.Parent = null;
        }

        /// <summary>The back key on the top popup: the page may keep itself (true), else it is removed.</summary>
        bool Back(PopupPage page)
        {
            if (_stack.LastOrDefault() != page) return false;
            if (page.SendBackButtonPressed()) return false;
            Remove(page);
            return true;
        }
    }
}
