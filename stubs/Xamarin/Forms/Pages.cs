// Stand-in for Xamarin.Forms on this machine: pages, toolbar items, the application and navigation
// (NavigationPage stack offered to the registered renderer first, the modal stack, flyout and tabs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace Xamarin.Forms
{
    public class MenuItem : Element
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        public event EventHandler Clicked;

        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);

        /// <summary>The person tapped the item.</summary>
        public void Activate()
        {
            if (!IsEnabled) return;
            var c = Command;
            if (c != null && c.CanExecute(CommandParameter)) c.Execute(CommandParameter);
            OnClicked();
        }
    }

    /// <summary>
    /// In this stub a toolbar item has no Order or Priority, both of which Xamarin.Forms'
    /// ToolbarItem has.
    /// </summary>
    public class ToolbarItem : MenuItem
    {
    }



    public interface ILayout { }

    public class Page : VisualElement, ILayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);

        readonly ObservableCollection<ToolbarItem> _toolbarItems = new ObservableCollection<ToolbarItem>();
        bool _hasAppeared;

        public Page()
        {
            _toolbarItems.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (ToolbarItem t in e.NewItems) { t.Parent = this; }
                if (e.OldItems != null) foreach (ToolbarItem t in e.OldItems) if (t.Parent == this) t.Parent = null;
            };
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;
        internal bool HasAppeared => _hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        internal override IEnumerable<BindableObject> InheritingObjects() => base.InheritingObjects().Concat(_toolbarItems);

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }

        protected virtual bool OnBackButtonPressed()
        {
            var app = RealParent as Application;
            if (app == null || this == app.MainPage) return false;
            bool canceled = false;
            void Handler(object s, EventArgs e) => canceled = true;
            app.PopCanceled += Handler;
            app.NavigationProxy.PopModalAsync(true).ContinueWith(t => { if (t.IsFaulted) UiLoop.Report(t.Exception.InnerException); });
            app.PopCanceled -= Handler;
            return !canceled;
        }

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public void SendAppearing()
        {
            if (_hasAppeared) return;
            _hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var child in VisibleChildPages()) child.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!_hasAppeared) return;
            _hasAppeared = false;
            foreach (var child in VisibleChildPages()) child.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The pages this page shows inside itself (current page of a stack or tabs, flyout and detail).</summary>
        internal virtual IEnumerable<Page> VisibleChildPages() => Enumerable.Empty<Page>();


        public Task DisplayAlert(string title, string message, string cancel)
            => ScreenLayers.Show(new ScreenDialog("alert", title, message, new[] { cancel }) { CancelAnswer = cancel });

        /// <summary>
        /// The flow direction is ignored here, whereas Xamarin.Forms passes it on with the alert it
        /// shows.
        /// </summary>
        public Task DisplayAlert(string title, string message, string cancel, FlowDirection flowDirection) => DisplayAlert(title, message, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var buttons = accept == null ? new[] { cancel } : new[] { accept, cancel };
            var answer = await ScreenLayers.Show(new ScreenDialog("alert", title, message, buttons.Where(b => b != null)) { CancelAnswer = cancel });
            return accept != null && answer == accept;
        }

        /// <summary>
        /// The flow direction is dropped here too, unlike Xamarin.Forms, which hands it to the
        /// alert.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel, FlowDirection flowDirection)
            => DisplayAlert(title, message, accept, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var all = new List<string>();
            if (destruction != null) all.Add(destruction);
            all.AddRange(buttons ?? new string[0]);
            if (cancel != null) all.Add(cancel);
            return ScreenLayers.Show(new ScreenDialog("action sheet", title, null, all) { CancelAnswer = cancel });
        }

        /// <summary>
        /// The flow direction is dropped, unlike Xamarin.Forms, which hands it to the action sheet.
        /// </summary>
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, FlowDirection flowDirection, params string[] buttons)
            => DisplayActionSheet(title, cancel, destruction, buttons);

        /// <summary>
        /// The keyboard argument is never used in this stub, whereas Xamarin.Forms gives the
        /// prompt's entry that keyboard.
        /// </summary>
        public async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = default, string initialValue = "")
        {
            var d = new ScreenDialog("prompt", title, message, new[] { accept, cancel }, acceptsText: true, placeholder: placeholder, text: initialValue)
            { CancelAnswer = null, AcceptButton = accept, MaxLength = maxLength };
            return await ScreenLayers.Show(d);
        }
    }

    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { var p = (ContentPage)b; p.RemoveLogical((View)o); p.AddLogical((View)n); });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }



    /// <summary>
    /// This navigation page has no PopToRootAsync, InsertPageBefore, or Pushed and Popped events,
    /// all of which Xamarin.Forms' NavigationPage offers.
    /// </summary>
    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        static readonly BindablePropertyKey CurrentPagePropertyKey = BindableProperty.CreateReadOnly(nameof(CurrentPage), typeof(Page), typeof(NavigationPage), null);
        public static readonly BindableProperty CurrentPageProperty = CurrentPagePropertyKey.BindableProperty;
        static readonly BindablePropertyKey RootPagePropertyKey = BindableProperty.CreateReadOnly(nameof(RootPage), typeof(Page), typeof(NavigationPage), null);

        readonly List<Page> _stack = new List<Page>();
        NavigationPageRenderer _renderer;
        bool _rendererLooked;

        public NavigationPage() { }
        public NavigationPage(Page root) { PushPage(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => (Page)GetValue(CurrentPageProperty);
        public Page RootPage => (Page)GetValue(RootPagePropertyKey.BindableProperty);
        internal IReadOnlyList<Page> Stack => _stack;


        internal override IEnumerable<Page> VisibleChildPages() => CurrentPage == null ? Enumerable.Empty<Page>() : new[] { CurrentPage };

        NavigationPageRenderer Renderer
        {
            get
            {
                if (!_rendererLooked) { _rendererLooked = true; _renderer = Forms.CreateNavigationRenderer(this); }
                return _renderer;
            }
        }

        void PushPage(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            _stack.Add(page);
            AddLogical(page);
            if (_stack.Count == 1) SetValue(RootPagePropertyKey, page);
            SetValue(CurrentPagePropertyKey, page);
        }

        public async Task PushAsync(Page page, bool animated)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already have a parent.");
            var r = Renderer;
            if (r != null && !await r.OnPushAsync(page, animated)) return;
            var previous = CurrentPage;
            bool shown = HasAppeared;
            previous?.SendDisappearing();
            PushPage(page);
            if (shown) page.SendAppearing();
        }

        public async Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1) return null;
            var page = CurrentPage;
            var r = Renderer;
            if (r != null && !await r.OnPopViewAsync(page, animated)) return null;
            if (CurrentPage != page) { if (!_stack.Contains(page)) return null; RemovePageInternal(page); return page; } // pushed over meanwhile: Forms still removes the page it asked about
            RemoveTop();
            return page;
        }

        void RemoveTop()
        {
            var page = CurrentPage;
            bool shown = HasAppeared;
            page.SendDisappearing();
            _stack.RemoveAt(_stack.Count - 1);
            RemoveLogical(page);
            SetValue(CurrentPagePropertyKey, _stack.LastOrDefault());
            if (shown) CurrentPage?.SendAppearing();
        }

        internal void RemovePageInternal(Page page)
        {
            if (!_stack.Contains(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            if (page == CurrentPage && _stack.Count == 1)
                throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (page == CurrentPage) { RemoveTop(); return; }
            _stack.Remove(page);
            RemoveLogical(page);
            if (_stack.Count > 0) SetValue(RootPagePropertyKey, _stack[0]);
        }


        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (_stack.Count > 1)
            {
                PopAsync(true).ContinueWith(t => { if (t.IsFaulted) UiLoop.Report(t.Exception.InnerException); });
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }

    public class FlyoutPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false, BindingMode.TwoWay);
        public static readonly BindableProperty FlyoutLayoutBehaviorProperty = BindableProperty.Create(nameof(FlyoutLayoutBehavior), typeof(FlyoutLayoutBehavior), typeof(FlyoutPage), FlyoutLayoutBehavior.Default);

        Page _flyout, _detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public FlyoutLayoutBehavior FlyoutLayoutBehavior { get => (FlyoutLayoutBehavior)GetValue(FlyoutLayoutBehaviorProperty); set => SetValue(FlyoutLayoutBehaviorProperty, value); }

        public Page Flyout
        {
            get => _flyout;
            // Null and a page whose Title is null are both accepted here. Xamarin.Forms throws for
            // a Flyout page without a Title, and for setting null once a page has been set.
            set
            {
                if (_flyout == value) return;
                OnPropertyChanging();
                Swap(ref _flyout, value);
                OnPropertyChanged();
            }
        }

        public Page Detail
        {
            get => _detail;
            // Null is accepted here even after a page has been set, where Xamarin.Forms throws.
            set
            {
                if (_detail == value) return;
                OnPropertyChanging();
                Swap(ref _detail, value);
                OnPropertyChanged();
            }
        }

        void Swap(ref Page field, Page value)
        {
            var old = field;
            bool shown = HasAppeared;
            if (old != null) { if (shown) old.SendDisappearing(); RemoveLogical(old); }
            field = value;
            if (value != null) { AddLogical(value); if (shown) value.SendAppearing(); }
        }

        internal override IEnumerable<Page> VisibleChildPages() => new[] { _flyout, _detail }.Where(p => p != null);

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented && FlyoutLayoutBehavior != FlyoutLayoutBehavior.Split) { IsPresented = false; return true; }
            if (_detail != null && _detail.SendBackButtonPressed()) return true;
            return base.OnBackButtonPressed();
        }
    }


    /// <summary>
    /// There is no CurrentPageChanged event, ItemsSource or ItemTemplate here, unlike
    /// Xamarin.Forms' MultiPage.
    /// </summary>
    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ElementCollection<T> _children;
        T _current;

        protected MultiPage()
        {
            _children = new ElementCollection<T>(this);
            _children.CollectionChanged += (s, e) =>
            {
                if (_current == null && _children.Count > 0) CurrentPage = _children[0];
                else if (_current != null && !_children.Contains(_current)) CurrentPage = _children.FirstOrDefault();
            };
        }

        public IList<T> Children => _children;

        public T CurrentPage
        {
            get => _current;
            set
            {
                if (_current == value) return;
                var old = _current;
                bool shown = HasAppeared;
                OnPropertyChanging();
                _current = value;
                if (shown) old?.SendDisappearing();
                OnPropertyChanged();
                if (shown) value?.SendAppearing();
            }
        }


        internal override IEnumerable<Page> VisibleChildPages() => _current == null ? Enumerable.Empty<Page>() : new Page[] { _current };
    }

    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty UnselectedTabColorProperty = BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Color UnselectedTabColor { get => (Color)GetValue(UnselectedTabColorProperty); set => SetValue(UnselectedTabColorProperty, value); }
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
    }

    public class ModalPushingEventArgs : ModalEventArgs { public ModalPushingEventArgs(Page modal) : base(modal) { } }
    public class ModalPoppingEventArgs : ModalEventArgs
    {
        public ModalPoppingEventArgs(Page modal) : base(modal) { }
        public bool Cancel { get; set; }
    }

    public abstract class ModalEventArgs : EventArgs
    {
        protected ModalEventArgs(Page modal) { Modal = modal; }
        public Page Modal { get; }
    }


    public class Application : Element
    {
        static Application _current;
        Page _mainPage;
        ResourceDictionary _resources;
        readonly List<Page> _modalStack = new List<Page>();
        OSAppTheme _userAppTheme;

        public Application()
        {
            _current = this;
            NavigationProxy = new ApplicationNavigation(this);
        }

        public static Application Current { get => _current; set => _current = value; }

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (_mainPage == value) return;
                OnPropertyChanging();
                var old = _mainPage;
                if (old != null)
                {
                    old.SendDisappearing();
                    RemoveLogical(old);
                }
                _mainPage = value;
                AddLogical(value);
                OnPropertyChanged();
                if (_loaded && _modalStack.Count == 0) value.SendAppearing();
            }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null) Resources = new ResourceDictionary();
                return _resources;
            }
            set
            {
                if (_resources != null) _resources.ValuesChanged -= ResourcesChanged;
                _resources = value;
                if (_resources != null) _resources.ValuesChanged += ResourcesChanged;
                DynamicResourceRegistry.Refresh();
            }
        }

        void ResourcesChanged(object sender, EventArgs e) => DynamicResourceRegistry.Refresh();

        internal override ResourceDictionary OwnResources => _resources;

        public OSAppTheme UserAppTheme
        {
            get => _userAppTheme;
            set { _userAppTheme = value; OnPropertyChanged(); }
        }

        public IReadOnlyList<Page> ModalStack => _modalStack;
        internal INavigation NavigationProxy { get; }

        /// <summary>
        /// Only the pushing and popping events exist in this stub. Xamarin.Forms' Application also
        /// raises ModalPushed and ModalPopped once the change is done.
        /// </summary>
        public event EventHandler<ModalPushingEventArgs> ModalPushing;
        public event EventHandler<ModalPoppingEventArgs> ModalPopping;
        internal event EventHandler PopCanceled;

        /// <summary>
        /// OnStart is the only lifecycle hook here. Xamarin.Forms' Application also has OnSleep and
        /// OnResume.
        /// </summary>
        protected virtual void OnStart() { }

        bool _loaded;

        /// <summary>The platform shows the app (its pages appear), then starts it, as the Android activity does.</summary>
        internal void Load()
        {
            _loaded = true;
            TopVisiblePage()?.SendAppearing();
            OnStart();
        }


        /// <summary>
        /// The animated flag is ignored in this stub, while Xamarin.Forms forwards it to the
        /// platform for the transition.
        /// </summary>
        internal async Task PushModal(Page modal, bool animated)
        {
            if (modal == null) throw new ArgumentNullException(nameof(modal));
            ModalPushing?.Invoke(this, new ModalPushingEventArgs(modal));
            var under = TopVisiblePage();
            under?.SendDisappearing();
            _modalStack.Add(modal);
            AddLogical(modal);
            if (_loaded) modal.SendAppearing();
            await Task.Yield();
        }

        internal async Task<Page> PopModal(bool animated)
        {
            if (_modalStack.Count == 0) throw new ArgumentOutOfRangeException(nameof(animated), "There is no modal page to pop.");
            var modal = _modalStack[_modalStack.Count - 1];
            var args = new ModalPoppingEventArgs(modal);
            ModalPopping?.Invoke(this, args);
            if (args.Cancel)
            {
                PopCanceled?.Invoke(this, EventArgs.Empty);
                return null;
            }
            modal.SendDisappearing();
            _modalStack.RemoveAt(_modalStack.Count - 1);
            RemoveLogical(modal);
            if (_loaded) TopVisiblePage()?.SendAppearing();
            await Task.Yield();
            return modal;
        }

        internal Page TopVisiblePage() => _modalStack.Count > 0 ? _modalStack[_modalStack.Count - 1] : _mainPage;

        sealed class ApplicationNavigation : INavigation
        {
            readonly Application _app;
            public ApplicationNavigation(Application app) { _app = app; }
            public IReadOnlyList<Page> ModalStack => _app._modalStack.ToList();
            public IReadOnlyList<Page> NavigationStack => new List<Page>();
            public Task<Page> PopAsync() => throw NotGlobal();
            public Task<Page> PopModalAsync() => _app.PopModal(true);
            public Task<Page> PopModalAsync(bool animated) => _app.PopModal(animated);
            public Task PushAsync(Page page) => throw NotGlobal();
            public Task PushModalAsync(Page page) => _app.PushModal(page, true);
            public void RemovePage(Page page) => throw NotGlobal();
            static Exception NotGlobal() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        Task<Page> PopAsync();
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PushAsync(Page page);
        Task PushModalAsync(Page page);
        void RemovePage(Page page);
    }

    /// <summary>
    /// An element's Navigation: stack operations go to the nearest NavigationPage above it (or the one it is),
    /// modal operations to the application.
    /// </summary>
    sealed class NavigationProxy : INavigation
    {
        readonly Element _owner;
        NavigationProxy(Element owner) { _owner = owner; }

        internal static INavigation For(Element e) => new NavigationProxy(e);

        NavigationPage Nav
        {
            get
            {
                for (var e = _owner; e != null; e = e.Parent)
                    if (e is NavigationPage n) return n;
                return null;
            }
        }

        Application App
        {
            get
            {
                for (var e = _owner; e != null; e = e.Parent)
                    if (e is Application a) return a;
                return Application.Current;
            }
        }

        NavigationPage RequireNav() => Nav ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        public IReadOnlyList<Page> ModalStack => App?.ModalStack.ToList() ?? new List<Page>();
        public IReadOnlyList<Page> NavigationStack => Nav?.Stack.ToList() ?? new List<Page>();
        public Task<Page> PopAsync() => RequireNav().PopAsync(true);
        public Task<Page> PopModalAsync() => App.PopModal(true);
        public Task<Page> PopModalAsync(bool animated) => App.PopModal(animated);
        public Task PushAsync(Page page) => RequireNav().PushAsync(page, true);
        public Task PushModalAsync(Page page) => App.PushModal(page, true);
        public void RemovePage(Page page) => RequireNav().RemovePageInternal(page);
    }
}
