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

    public class ToolbarItem : MenuItem
    {
    }

    public interface IPageController
    {
        void SendAppearing();
        void SendDisappearing();
    }

    public interface IPageContainer<out T> where T : Page
    {
        T CurrentPage { get; }
    }

    public interface ILayout
    {
        event EventHandler LayoutChanged;
    }

    public class Page : VisualElement, IPageController, ILayout
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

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
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;
        public Rectangle ContainerArea { get; set; }
        public bool IgnoresContainerArea { get; set; }
        internal bool HasAppeared => _hasAppeared;

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;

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
            Application.Current?.OnPageAppearing(this);
        }

        public void SendDisappearing()
        {
            if (!_hasAppeared) return;
            _hasAppeared = false;
            foreach (var child in VisibleChildPages()) child.SendDisappearing();
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
            Application.Current?.OnPageDisappearing(this);
        }

        /// <summary>The pages this page shows inside itself (current page of a stack or tabs, flyout and detail).</summary>
        internal virtual IEnumerable<Page> VisibleChildPages() => Enumerable.Empty<Page>();

        public void ForceLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        protected virtual void OnChildMeasureInvalidated(object sender, EventArgs e) { }
        protected void UpdateChildrenLayout() { }

        public Task DisplayAlert(string title, string message, string cancel)
            => ScreenLayers.Show(new ScreenDialog("alert", title, message, new[] { cancel }) { CancelAnswer = cancel });

        public Task DisplayAlert(string title, string message, string cancel, FlowDirection flowDirection) => DisplayAlert(title, message, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var buttons = accept == null ? new[] { cancel } : new[] { accept, cancel };
            var answer = await ScreenLayers.Show(new ScreenDialog("alert", title, message, buttons.Where(b => b != null)) { CancelAnswer = cancel });
            return accept != null && answer == accept;
        }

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

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, FlowDirection flowDirection, params string[] buttons)
            => DisplayActionSheet(title, cancel, destruction, buttons);

        public async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = default, string initialValue = "")
        {
            var d = new ScreenDialog("prompt", title, message, new[] { accept, cancel }, acceptsText: true, placeholder: placeholder, text: initialValue)
            { CancelAnswer = null, AcceptButton = accept, MaxLength = maxLength };
            return await ScreenLayers.Show(d);
        }
    }

    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { var p = (ContentPage)b; p.RemoveLogical((View)o); p.AddLogical((View)n); });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class TemplatedPage : Page
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedPage), null);
        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public class NavigationPage : Page, IPageContainer<Page>
    {
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(Page), null);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty TitleIconImageSourceProperty = BindableProperty.CreateAttached("TitleIconImageSource", typeof(ImageSource), typeof(NavigationPage), default(ImageSource));
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty IconColorProperty = BindableProperty.CreateAttached("IconColor", typeof(Color), typeof(NavigationPage), Color.Default);
        static readonly BindablePropertyKey CurrentPagePropertyKey = BindableProperty.CreateReadOnly(nameof(CurrentPage), typeof(Page), typeof(NavigationPage), null);
        public static readonly BindableProperty CurrentPageProperty = CurrentPagePropertyKey.BindableProperty;
        static readonly BindablePropertyKey RootPagePropertyKey = BindableProperty.CreateReadOnly(nameof(RootPage), typeof(Page), typeof(NavigationPage), null);
        public static readonly BindableProperty RootPageProperty = RootPagePropertyKey.BindableProperty;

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
        public int StackDepth => _stack.Count;

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static ImageSource GetTitleIconImageSource(BindableObject bindable) => (ImageSource)bindable.GetValue(TitleIconImageSourceProperty);
        public static void SetTitleIconImageSource(BindableObject bindable, ImageSource value) => bindable.SetValue(TitleIconImageSourceProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);
        public static Color GetIconColor(BindableObject bindable) => (Color)bindable.GetValue(IconColorProperty);
        public static void SetIconColor(BindableObject bindable, Color value) => bindable.SetValue(IconColorProperty, value);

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

        public Task PushAsync(Page page) => PushAsync(page, true);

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
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            if (shown) page.SendAppearing();
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public async Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1) return null;
            var page = CurrentPage;
            var r = Renderer;
            if (r != null && !await r.OnPopViewAsync(page, animated)) return null;
            if (CurrentPage != page) return null;
            RemoveTop();
            Popped?.Invoke(this, new NavigationEventArgs(page));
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

        public Task PopToRootAsync() => PopToRootAsync(true);

        public async Task PopToRootAsync(bool animated)
        {
            if (_stack.Count <= 1) return;
            var r = Renderer;
            if (r != null && !await r.OnPopToRootAsync(RootPage, animated)) return;
            var top = CurrentPage;
            bool shown = HasAppeared;
            top.SendDisappearing();
            while (_stack.Count > 1)
            {
                var p = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
                RemoveLogical(p);
            }
            SetValue(CurrentPagePropertyKey, RootPage);
            if (shown) RootPage.SendAppearing();
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(top));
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

        internal void InsertPageBeforeInternal(Page page, Page before)
        {
            int i = _stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be a child of the NavigationPage", nameof(before));
            _stack.Insert(i, page);
            AddLogical(page);
            if (i == 0) SetValue(RootPagePropertyKey, page);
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
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((FlyoutPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty FlyoutLayoutBehaviorProperty = BindableProperty.Create(nameof(FlyoutLayoutBehavior), typeof(FlyoutLayoutBehavior), typeof(FlyoutPage), FlyoutLayoutBehavior.Default);

        Page _flyout, _detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public FlyoutLayoutBehavior FlyoutLayoutBehavior { get => (FlyoutLayoutBehavior)GetValue(FlyoutLayoutBehaviorProperty); set => SetValue(FlyoutLayoutBehaviorProperty, value); }
        public event EventHandler IsPresentedChanged;
        public event EventHandler<BackButtonPressedEventArgs> BackButtonPressed;

        public Page Flyout
        {
            get => _flyout;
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

        public virtual bool ShouldShowToolbarButton() => true;

        protected override bool OnBackButtonPressed()
        {
            var args = new BackButtonPressedEventArgs();
            BackButtonPressed?.Invoke(this, args);
            if (args.Handled) return true;
            if (IsPresented && FlyoutLayoutBehavior != FlyoutLayoutBehavior.Split) { IsPresented = false; return true; }
            if (_detail != null && _detail.SendBackButtonPressed()) return true;
            return base.OnBackButtonPressed();
        }
    }

    public class BackButtonPressedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public abstract class MultiPage<T> : Page, IPageContainer<T> where T : Page
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(MultiPage<Page>), null, BindingMode.TwoWay);

        readonly ElementCollection<T> _children;
        T _current;

        protected MultiPage()
        {
            _children = new ElementCollection<T>(this);
            _children.CollectionChanged += (s, e) =>
            {
                if (_current == null && _children.Count > 0) CurrentPage = _children[0];
                else if (_current != null && !_children.Contains(_current)) CurrentPage = _children.FirstOrDefault();
                PagesChanged?.Invoke(this, e);
            };
        }

        public IList<T> Children => _children;
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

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
                OnCurrentPageChanged();
                if (shown) value?.SendAppearing();
            }
        }

        public event EventHandler CurrentPageChanged;
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler PagesChanged;

        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);
        protected abstract T CreateDefault(object item);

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

        protected override Page CreateDefault(object item) => new Page { Title = item?.ToString() };
    }

    public class ModalPushingEventArgs : ModalEventArgs { public ModalPushingEventArgs(Page modal) : base(modal) { } }
    public class ModalPushedEventArgs : ModalEventArgs { public ModalPushedEventArgs(Page modal) : base(modal) { } }
    public class ModalPoppedEventArgs : ModalEventArgs { public ModalPoppedEventArgs(Page modal) : base(modal) { } }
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

    public class AppThemeChangedEventArgs : EventArgs
    {
        public AppThemeChangedEventArgs(OSAppTheme appTheme) { RequestedTheme = appTheme; }
        public OSAppTheme RequestedTheme { get; }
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
                if (_modalStack.Count == 0) value.SendAppearing();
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
            set { _userAppTheme = value; OnPropertyChanged(); RequestedThemeChanged?.Invoke(this, new AppThemeChangedEventArgs(RequestedTheme)); }
        }

        public OSAppTheme RequestedTheme => _userAppTheme == OSAppTheme.Unspecified ? OSAppTheme.Light : _userAppTheme;
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public IReadOnlyList<Page> ModalStack => _modalStack;
        internal INavigation NavigationProxy { get; }

        public event EventHandler<ModalPushingEventArgs> ModalPushing;
        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPoppingEventArgs> ModalPopping;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;
        public event EventHandler<Page> PageAppearing;
        public event EventHandler<Page> PageDisappearing;
        public event EventHandler<AppThemeChangedEventArgs> RequestedThemeChanged;
        internal event EventHandler PopCanceled;

        internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);
        internal void OnPageDisappearing(Page page) => PageDisappearing?.Invoke(this, page);

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        protected virtual void OnAppLinkRequestReceived(Uri uri) { }

        internal void SendStart() => OnStart();
        internal void SendSleep() => OnSleep();
        internal void SendResume() => OnResume();

        public Task SavePropertiesAsync() => Task.CompletedTask;
        public void Quit() => ScreenLayers.RequestQuit();

        internal async Task PushModal(Page modal, bool animated)
        {
            if (modal == null) throw new ArgumentNullException(nameof(modal));
            ModalPushing?.Invoke(this, new ModalPushingEventArgs(modal));
            var under = TopVisiblePage();
            under?.SendDisappearing();
            _modalStack.Add(modal);
            AddLogical(modal);
            modal.SendAppearing();
            ModalPushed?.Invoke(this, new ModalPushedEventArgs(modal));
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
            TopVisiblePage()?.SendAppearing();
            ModalPopped?.Invoke(this, new ModalPoppedEventArgs(modal));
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
            public void InsertPageBefore(Page page, Page before) => throw NotGlobal();
            public Task<Page> PopAsync() => throw NotGlobal();
            public Task<Page> PopAsync(bool animated) => throw NotGlobal();
            public Task<Page> PopModalAsync() => _app.PopModal(true);
            public Task<Page> PopModalAsync(bool animated) => _app.PopModal(animated);
            public Task PopToRootAsync() => throw NotGlobal();
            public Task PopToRootAsync(bool animated) => throw NotGlobal();
            public Task PushAsync(Page page) => throw NotGlobal();
            public Task PushAsync(Page page, bool animated) => throw NotGlobal();
            public Task PushModalAsync(Page page) => _app.PushModal(page, true);
            public Task PushModalAsync(Page page, bool animated) => _app.PushModal(page, animated);
            public void RemovePage(Page page) => throw NotGlobal();
            static Exception NotGlobal() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        IReadOnlyList<Page> NavigationStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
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
        public void InsertPageBefore(Page page, Page before) => RequireNav().InsertPageBeforeInternal(page, before);
        public Task<Page> PopAsync() => RequireNav().PopAsync(true);
        public Task<Page> PopAsync(bool animated) => RequireNav().PopAsync(animated);
        public Task<Page> PopModalAsync() => App.PopModal(true);
        public Task<Page> PopModalAsync(bool animated) => App.PopModal(animated);
        public Task PopToRootAsync() => RequireNav().PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => RequireNav().PopToRootAsync(animated);
        public Task PushAsync(Page page) => RequireNav().PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => RequireNav().PushAsync(page, animated);
        public Task PushModalAsync(Page page) => App.PushModal(page, true);
        public Task PushModalAsync(Page page, bool animated) => App.PushModal(page, animated);
        public void RemovePage(Page page) => RequireNav().RemovePageInternal(page);
    }
}
