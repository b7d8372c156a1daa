/*
 * Shows a picker whose items load asynchronously, using a disabled placeholder picker with a
 * loading title while the data function runs. After loading, the caller's factory builds the real
 * picker from the loaded items. When no items come back, the picker is paired with a reload button
 * so the user can retry. Loading starts only once both the data function and the factory are set.
 * It runs again on a reload tap or a change to the reload property.
 */
using CyleRa.Util;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyleRa.Components
{
    public class LazyPicker<TItemPicker> : ContentView
    {
        public Func<Task<ObservableCollection<TItemPicker>>> FuncDados
        {
            set
            {
                if (Equals(_FuncDados, value))
                    return;
                _FuncDados = value;
                OnPropertyChanged(nameof(FuncDados));
            }
            get { return _FuncDados; }
        }
        private Func<Task<ObservableCollection<TItemPicker>>> _FuncDados;

        public Func<ObservableCollection<TItemPicker>, PickerTyped<TItemPicker>> FuncCreatePicker
        {
            set
            {
                if (Equals(_FuncCreatePicker, value))
                    return;
                _FuncCreatePicker = value;
                OnPropertyChanged(nameof(FuncCreatePicker));
            }
            get { return _FuncCreatePicker; }
        }
        private Func<ObservableCollection<TItemPicker>, PickerTyped<TItemPicker>> _FuncCreatePicker;

        public ObservableCollection<TItemPicker> Registros
        {
            set
            {
                if (Equals(_Registros, value))
                    return;
                _Registros = value;
                OnPropertyChanged(nameof(Registros));
            }
            get { return _Registros; }
        }
        private ObservableCollection<TItemPicker> _Registros = new ObservableCollection<TItemPicker>();

        public View CurrentContent
        {
            private set
            {
                if (Equals(_CurrentContent, value))
                    return;
                _CurrentContent = value;
                OnPropertyChanged(nameof(CurrentContent));
            }
            get { return _CurrentContent; }
        }
        private View _CurrentContent;

        public View ButtonReload
        {
            set
            {
                if (Equals(_ButtonReload, value))
                    return;
                _ButtonReload = value;
                OnPropertyChanged(nameof(ButtonReload));
            }
            get { return _ButtonReload; }
        }
        private View _ButtonReload = new IconButton(MaterialIconsEnum.refresh);

        public static BindableProperty ReloadProperty
        {
            get
            {
                // Any change to the property value starts a reload without waiting for it, so the
                // callback returns before the data arrives.
                return CyleRa.Components.ReloadProperty.Create<LazyPicker<TItemPicker>>((bindable, oldValue, newValue) =>
                {
                    TaskUtil.RunNoWait(async () => await ((LazyPicker<TItemPicker>)bindable).LoadDados());
                });
            }
        }

        public LazyPicker()
        {            
            // Binding Content to CurrentContent lets ChangeContent swap the displayed view by
            // setting one property.
            this.Bind<LazyPicker<TItemPicker>, LazyPicker<TItemPicker>, View>(this, t => t.CurrentContent, BindingMode.Default, ContentView.ContentProperty);

            // A tap reruns the full load, including the loading placeholder.
            ButtonReload.SetTapCommand(LoadDados);
        }

        /// <summary>
        /// Returns this for chaining, and can be called before or after SetPicker: whichever comes
        /// first finds the other function null and LoadDados returns at once.
        /// </summary>
        public LazyPicker<TItemPicker> SetLazyDados(Func<Task<ObservableCollection<TItemPicker>>> pFuncGetDados)
        {
            FuncDados = pFuncGetDados;
            TaskUtil.RunNoWait(LoadDados);
            return this;
        }

        public LazyPicker<TItemPicker> SetPicker(Func<ObservableCollection<TItemPicker>, PickerTyped<TItemPicker>> pFuncCreatePicker)
        {
            FuncCreatePicker = pFuncCreatePicker;
            TaskUtil.RunNoWait(LoadDados);
            return this;
        }

        public async Task LoadDados()
        {
            // With only one of the two functions set there is nothing to build, so the current
            // content is left as is.
            if (FuncDados == null || FuncCreatePicker == null)
                return;

            try
            {
                Picker lPicker = new Picker();
                lPicker.IsEnabled = false;
                lPicker.Title = "Carregando...";

                ChangeContent(lPicker);

                Registros = await FuncDados.Invoke();
            }
            finally
            {                
                // Runs even when the data function throws, so the placeholder is replaced by a
                // picker built from the previous Registros instead of staying disabled.
                _HabilitaDesabilitaComponentes();
            }
        }

        protected void _HabilitaDesabilitaComponentes()
        {
            PickerTyped<TItemPicker> lPicker = FuncCreatePicker.Invoke(Registros);
            // The factory is called on every load, so each load shows a new picker instance.
            if (Registros.Count > 0)
            {
                ChangeContent(lPicker);
            }
            else
            {
                ChangeContent(new InputGroup(() => lPicker, () => ButtonReload));
            }
        }

        private void ChangeContent(View pPicker)
        {
            // Once attached to a parent, the view is live, so the change is queued to the main
            // thread without waiting. Before that it is assigned directly.
            if (this.Parent != null)
            {
                DeviceUtil.InvokeOnMainThreadNoWait(async () =>
                {
                    CurrentContent = pPicker;
                });
                return;
            }

            CurrentContent = pPicker;
        }
    }
}
