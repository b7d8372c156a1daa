/*
 * A Xamarin.Forms Picker typed to TItem whose configuration methods each return the picker, so
 * calls can be chained. For an enum or nullable-enum TItem the constructor fills the items with
 * every enum value and shows each one's description. Item sources can load asynchronously, and
 * display-text rebuilds, key bindings and selection-change handlers can run asynchronously as
 * well. Each of these enters a critical section of one shared LockConcurrencyDetector and applies
 * its UI changes on the main thread. After the source is replaced, the earlier SelectedIndex is
 * put back when it still fits the new list. Valid uses SelectedIndexOld as the last accepted index
 * so that a rejected change can be undone.
 */
using JaldaTo;
using JaldaTo.Tasks;
using JaldaTo.UI;
using CyleRa.Applications;
using CyleRa.Util;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;
using Xamarin.Forms;
using System.Collections;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.Extensions;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms.Internals;

namespace CyleRa.Components
{
    public class PickerTyped<TItem> : Picker
    {

        /// <summary>
        /// -1 means no accepted selection yet; only the handler built by Valid moves it, through
        /// the private setter.
        /// </summary>
        private int _oldSelectedIndex = -1;
        public int SelectedIndexOld { get => _oldSelectedIndex; private set { if (_oldSelectedIndex == value) return; _oldSelectedIndex = value; OnPropertyChanged(); } }

        /// <summary>
        /// One detector per picker by default; assigning another changes which instance later
        /// operations enter, while running operations keep the one they already entered.
        /// </summary>
        private LockConcurrencyDetector _lockConcurrencyDetector = new LockConcurrencyDetector();
        public LockConcurrencyDetector LockConcurrencyDetector { get => _lockConcurrencyDetector; set { if(Equals(_lockConcurrencyDetector, value)) return; _lockConcurrencyDetector = value; OnPropertyChanged(); } }


        public PickerTyped()
        {
            var typeParameter = typeof(TItem);

            // For TItem = MyEnum?, Nullable.GetUnderlyingType returns MyEnum, so nullable enums
            // are also filled; for any other type it returns null and "?? false" skips the block.
            if (typeParameter.IsEnum || (Nullable.GetUnderlyingType(typeParameter)?.IsEnum ?? false))
            {
                SetItemsSource(EnumUtil.GetValues<TItem>());
                // The identity expression makes each item its own display source; a null
                // description or a non-Enum item shows as an empty string.
                SetItemDysplay(c => c, c => c is Enum value ? EnumUtil.GetDescription(value) ?? "" : "");
            }

            if (Device.RuntimePlatform == "UWP")
                HeightRequest = 70;
        }

        public PickerTyped<TItem> SetItemsSource(ICollection<TItem> itemsSource)
        {
            // ToList copies the collection, so later changes to the caller's collection do not
            // reach the picker.
            ItemsSource = itemsSource.ToList();
            return this;
        }

        public PickerTyped<TItem> SetItemsSource<TContext, TProperty>(Func<Task<ObservableCollection<TItem>>> funcItemsSource, TContext pContext, Expression<Func<TContext, TProperty>> keySelector) where TContext : INotifyPropertyChanged
        {
            SetItemsSource(funcItemsSource);

            // The property named by keySelector on pContext is bound to a property created around
            // a call that runs this loader again.
            var reloadProperty = ReloadProperty.Create<PickerTyped<TItem>>(() => SetItemsSource(funcItemsSource));
            this.Bind(pContext, keySelector, property: reloadProperty);
            return this;
        }

        public PickerTyped<TItem> SetItemsSource(Func<Task<ObservableCollection<TItem>>> funcItemsSource)
        {
            // Runs without waiting, so the picker keeps its current source until the load
            // completes.
            CyleRa.Util.TaskUtil.RunNoWait(async () =>
            {
                using (await LockConcurrencyDetector.EnterCriticalSectionAsync(default, ""))
                {
                    IList dados = null;
                    try
                    {
                        dados = await funcItemsSource();
                        dados = new ObservableCollectionProxyDispatcher(dados);
                    }
                    finally
                    {
                        // Runs in finally, so ItemsSource is assigned even if the loader throws;
                        // it then receives null, or the unwrapped result if only the wrapping
                        // failed.
                        DeviceUtil.InvokeOnMainThreadNoWait(async () =>
                        {
                            var selectedIndex = base.SelectedIndex;
                            ItemsSource = dados;
                            // Example: index 2 was selected and the new list has 5 items, so 2 is
                            // restored if the assignment moved it; with only 2 items, index 2 is
                            // out of range and the new index stands.
                            if (base.SelectedIndex != selectedIndex && selectedIndex >= 0 && selectedIndex < (base.ItemsSource?.Count ?? 0))
                                base.SelectedIndex = selectedIndex;

                        });
                    }

                }
            });
            return this;
        }

        public PickerTyped<TItem> SetSelectedItem(Func<Task<TItem>> pFunc)
        {
            DeviceUtil.InvokeOnMainThreadNoWait(async () =>
            {
                using (await LockConcurrencyDetector.EnterCriticalSectionAsync(default, ""))
                {
                    var oldTitle = Title;
                    TItem newValue = default;
                    try
                    {
                        // The title gets a suffix while pFunc runs on the thread pool; finally
                        // restores the original title even when pFunc throws.
                        Title = $"{oldTitle} (Carregando...)";
                        newValue = await Task.Run(pFunc);
                    }
                    finally
                    {
                        Title = oldTitle;
                        // For a reference or nullable TItem, a null or failed result leaves the
                        // selection unchanged.
                        if (newValue != null)
                            SelectedItem = newValue;
                    }
                }
            });
            return this;
        }

        public PickerTyped<TItem> BindSelectedItem<TContext>(TContext pContext, Expression<Func<TContext, TItem>> selectedItem, BindingMode mode = default) where TContext : INotifyPropertyChanged
        {
            return this.Bind(pContext, selectedItem, mode, SelectedItemProperty);
        }



        public PickerTyped<TItem> SetItemDysplay(Func<TItem, string> converter)
        {
            return SetItemDysplay(t => t, converter);
        }

        public PickerTyped<TItem> SetItemDysplay<TProperty>(Expression<Func<TItem, TProperty>> itemDisplay, Func<TProperty, string> converter = null)
        {
            // The name taken from the expression becomes the binding path; the optional converter
            // turns the property value into the shown text.
            var itemDisplayName = PropertyUtil.GetPropertyName(itemDisplay);

            IValueConverter valueConverter = default;
            if (converter != null)
                valueConverter = new ValueConverter<TProperty, string>(converter);

            ItemDisplayBinding = new Binding(itemDisplayName, converter: valueConverter);

            return this;
        }


        public PickerTyped<TItem> SetItemDysplay(Func<TItem, Task<string>> funcAsync)
        {
            // Each time ItemsSource changes, every item's text is computed with funcAsync and then
            // written into the picker's Items list instead of using a display binding.
            this.ObservableProperty(p => p.ItemsSource, pFunc: async (IList pItemSource) =>
            {
                // Yield makes the rest run as a continuation rather than inside the ItemsSource
                // change notification.
                await Task.Yield();
                await ApplicationService.ConfigureThreadEvents();
                using (await LockConcurrencyDetector.EnterCriticalSectionAsync(default, ""))
                {
                    var newItemsPicker = new List<string>();
                    await pItemSource.ForEachAsync<TItem>(async item => newItemsPicker.Add(await funcAsync(item)));

                    // Queued and not awaited, so the critical section can be left before the Items
                    // rewrite runs.
                    DeviceUtil.BeginInvokeOnMainThread(() =>
                    {
                        var selectedIndexOld = base.SelectedIndex;
                        var itemsPicker = (LockableObservableListWrapper)Items;
                        //reinit
                        itemsPicker.IsLocked = false;
                        itemsPicker.Clear();
                        newItemsPicker.ForEach(item => itemsPicker.Add(item));
                        itemsPicker.IsLocked = true;

                        // Restores the earlier index when the rewrite moved it and it still fits
                        // the new list.
                        if (base.SelectedIndex != selectedIndexOld && selectedIndexOld >= 0 && selectedIndexOld < itemsPicker.Count)
                            base.SelectedIndex = selectedIndexOld;

                    });
                }
            });
            return this;
        }

        public PickerTyped<TItem> BindItemKey<TKey, TContext>(Expression<Func<TItem, TKey>> itemKey, TContext pContext, Expression<Func<TContext, TKey>> pContextProperty, BindingMode mode = BindingMode.OneWay) where TKey : IComparable where TContext : INotifyPropertyChanged
        {
            // Example: item keys [10, 20, 30] with id 20 give index 1; id 99 is not found and
            // keeps the current SelectedIndex; a null source gives -1. The key expression is
            // compiled again for each item tested.
            int KeyToIndex(TKey id)
            {
                var selectedIndex = -1;
                var itemSource = GetItemSource();

                if (itemSource != null)
                {
                    selectedIndex = itemSource.FindIndex(c =>
                    {
                        var value = itemKey.Compile().Invoke(c);
                        if (value == null)
                            return false;
                        return value.Equals(id);
                    });
                    if (selectedIndex == -1)
                        selectedIndex = SelectedIndex;
                }

                return selectedIndex;
            }

            // Returns default(TKey) for no selection or no source; otherwise it returns the key of
            // the item at that index.
            TKey IndexToKey(int index)
            {
                if (index == -1 || ItemsSource == null)
                    return default;
                var item = GetItemSource().ElementAt(index);
                return itemKey.Compile().Invoke(item);
            }

            // In OneWay mode no back converter is passed, so picker changes never write the key
            // back to the context.
            void BindKey() => this.Bind<PickerTyped<TItem>, TContext, int, TKey>(pContext, pContextProperty, new Func<TKey, int>(KeyToIndex), mode == BindingMode.OneWay ? null : new Func<int, TKey>(IndexToKey), SelectedIndexProperty);

            // Rebinds after each ItemsSource change so the context key is mapped again against the
            // new list.
            async Task SelectOpConfigure(IList i)
            {
                await Task.Yield();
                using (await LockConcurrencyDetector.EnterCriticalSectionAsync(default, ""))
                    DeviceUtil.BeginInvokeOnMainThread(BindKey);
            }
            BindKey();
            this.ObservableProperty(p => p.ItemsSource, pFunc: SelectOpConfigure);
            return this;
        }

        public PickerTyped<TItem> SetSelectedItemChangedEvent(Func<TItem, Task> pFunc, bool pTravarTela = false)
        {
            SelectedIndexChanged += async (sender, e) =>
            {

                using (await LockConcurrencyDetector.EnterCriticalSectionAsync(default, ""))
                {
                    try
                    {
                        await ApplicationService.ConfigureThreadEvents();
                        if (sender is not PickerTyped<TItem> self)
                            return;
                        var idx = self.SelectedIndex;
                        // Skips -1 and indexes past the end of the source, such as those left by a
                        // shrinking list.
                        if (idx < 0 || idx >= self.ItemsSource.Count) return;
                        var item = self.ItemsSource[idx];
                        if (pTravarTela)
                        {
                            ILoadingScreen loadingScreen = default;
                            // The error is held until the loading screen has been disposed and is
                            // then rethrown to the outer catch.
                            object erro = default;
                            try
                            {
                                loadingScreen = await AppUi.TravarTela();
                                await pFunc((TItem)item);


                            }
                            catch (Exception ex)
                            {
                                erro = ex;
                            }

                            if (loadingScreen != default)
                                await loadingScreen.DisposeAsync();
                            if (erro != default)
                                throw (Exception)erro;

                        }
                        else
                            await pFunc((TItem)item);
                    }
                    catch (Exception ex)
                    {
                        // Every exception, including those rethrown above, ends here so none
                        // escapes the async event handler.
                        await Services.Error.HandleException(ex);
                    }
                }
            };
            return this;
        }

        public PickerTyped<TItem> Valid(Func<TItem, TItem, Task> pFunc, bool pTravarTela = false)
        {
            return Valid(async (oldValue, newValue) => { await pFunc(oldValue, newValue); return true; }, pTravarTela);
        }

        /// <summary>
        /// The validator receives the previously accepted item and the new one; false makes the
        /// picker go back to the previous index.
        /// </summary>
        public PickerTyped<TItem> Valid(Func<TItem, TItem, Task<bool>> pFunc, bool pTravarTela = false)
        {
            async Task funcValidation(TItem pItemNew)
            {
                // Setting the index back raises the event again with both indexes equal, and this
                // return keeps that event from running the validator a second time.
                if (SelectedIndex == SelectedIndexOld)
                    return;
                TItem selectedItem = default;
                // With no earlier selection, the old value passed is default(TItem).
                if (SelectedIndexOld >= 0)
                {
                    var itemList = GetItemSource();
                    if (itemList != null)
                        selectedItem = itemList.ElementAtOrDefault(SelectedIndexOld);
                }

                bool retorno = false;

                await DeviceUtil.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        // If the validator throws, retorno stays false, so the selection is undone
                        // and the exception then reaches the handler's catch.
                        retorno = await Task.Run(() => pFunc(selectedItem, pItemNew));
                    }
                    finally
                    {
                        if (!retorno)
                            SelectedIndex = SelectedIndexOld;
                        // The index left after acceptance or reversal becomes the baseline for the
                        // next change.
                        SelectedIndexOld = SelectedIndex;
                    }

                });
            }
            return SetSelectedItemChangedEvent(funcValidation, pTravarTela);
        }

        private List<TItem> GetItemSource()
        {
            // Builds a new typed list from the untyped ItemsSource on every call.
            return new List<TItem>().AddEnumerable<List<TItem>, TItem>(ItemsSource);
        }
    }
}
