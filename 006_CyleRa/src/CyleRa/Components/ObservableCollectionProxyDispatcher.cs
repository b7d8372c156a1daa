/*
 * Keeps a main-thread copy of a source list for the UI, while writes pass straight through to the
 * source. The constructor snapshots the source and subscribes to its change event. Each event
 * either replays the same change on the copy (on the main thread) or posts a full recopy to the
 * main thread; CollectionChanged and PropertyChanged are then raised. Reads such as the indexer
 * getter, Count, Contains, IndexOf and enumeration use the copy, so a write shows up only after
 * the source reports it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CyleRa.Components
{
    /// <summary>
    /// Lista vista pela interface no lugar de uma ObservableCollection alterada em qualquer thread:
    /// guarda uma copia dos itens que so muda na thread principal e repassa ali os avisos de alteracao.
    /// Alteracoes feitas na thread principal chegam com o mesmo detalhe; as de outras threads viram um Reset.
    /// </summary>
    public class ObservableCollectionProxyDispatcher : IList, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly IList Origem;
        private readonly List<object> Itens;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollectionProxyDispatcher(IList pOrigem)
        {
            // A null source becomes an empty private list, which never raises events.
            Origem = pOrigem ?? new List<object>();
            Itens = CopiaOrigem();

            // A source that does not raise change events is copied only here.
            if (Origem is INotifyCollectionChanged observavel)
                observavel.CollectionChanged += OrigemAlterada;
        }

        private List<object> CopiaOrigem()
        {
            // Locks on the source's SyncRoot, so a writer that locks the same object cannot change
            // it mid-copy.
            lock (Origem.SyncRoot ?? Origem)
            {
                return Origem.Cast<object>().ToList();
            }
        }

        private void OrigemAlterada(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (MainThread.IsMainThread)
            {
                AplicaAlteracao(e);
            }
            else
            {
                // The event args are dropped here. The posted Ressincroniza recopies whatever the
                // source holds when it runs.
                Device.BeginInvokeOnMainThread(Ressincroniza);
            }
        }

        private void AplicaAlteracao(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Each case runs only when its indexes fit the copy; anything else, such as Reset
                // or an index of -1, falls to a full resync. Example of a Move in a copy of 5
                // items, from index 1 to 3: the item is removed (4 left), then inserted at Min(3,
                // 4) = 3.
                case NotifyCollectionChangedAction.Add when e.NewItems != null && e.NewStartingIndex >= 0 && e.NewStartingIndex <= Itens.Count:
                    Itens.InsertRange(e.NewStartingIndex, e.NewItems.Cast<object>());
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldItems != null && e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= Itens.Count:
                    Itens.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Replace when e.NewItems != null && e.NewStartingIndex >= 0 && e.NewStartingIndex + e.NewItems.Count <= Itens.Count:
                    for (int i = 0; i < e.NewItems.Count; i++)
                        Itens[e.NewStartingIndex + i] = e.NewItems[i];
                    break;
                case NotifyCollectionChangedAction.Move when e.OldItems != null && e.OldStartingIndex >= 0 && e.NewStartingIndex >= 0
                                                            && e.OldStartingIndex + e.OldItems.Count <= Itens.Count:
                    Itens.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
                    Itens.InsertRange(Math.Min(e.NewStartingIndex, Itens.Count), e.OldItems.Cast<object>());
                    break;
                default:
                    Ressincroniza();
                    return;
            }

            Avisa(e);
        }

        private void Ressincroniza()
        {
            Itens.Clear();
            Itens.AddRange(CopiaOrigem());
            Avisa(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void Avisa(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            // "Item[]" is the property name bindings watch for indexer changes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        public object this[int index]
        {
            get => Itens[index];
            // The item is found in the source by equality, so the first equal item there is
            // replaced.
            set => Origem[Origem.IndexOf(Itens[index])] = value;
        }

        public int Count => Itens.Count;

        public bool IsReadOnly => Origem.IsReadOnly;

        public bool IsFixedSize => Origem.IsFixedSize;

        public bool IsSynchronized => false;

        /// <summary>
        /// SyncRoot is this proxy, not the source.
        /// </summary>
        public object SyncRoot => this;

        public int Add(object value)
        {
            return Origem.Add(value);
        }

        public void Clear()
        {
            Origem.Clear();
        }

        public bool Contains(object value)
        {
            return Itens.Contains(value);
        }

        public int IndexOf(object value)
        {
            return Itens.IndexOf(value);
        }

        public void Insert(int index, object value)
        {
            Origem.Insert(index, value);
        }

        public void Remove(object value)
        {
            Origem.Remove(value);
        }

        public void RemoveAt(int index)
        {
            // Removes the first source item equal to the copy's item at index.
            Origem.Remove(Itens[index]);
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)Itens).CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates a snapshot, so changes applied during the loop do not invalidate it.
            return Itens.ToList().GetEnumerator();
        }
    }
}
