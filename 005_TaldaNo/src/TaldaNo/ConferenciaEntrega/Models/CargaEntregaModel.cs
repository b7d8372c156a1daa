/*
 * Holds a delivery load's notes and computes weight, volume and note count from them on every
 * read, with a null weight or volume counted as zero. Because the totals are not stored, the model
 * raises change notifications for them when notes are added, removed or the whole collection is
 * replaced. A change inside an existing note raises nothing here.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using JaldaTo.Reflection;

namespace TaldaNo.ConferenciaEntrega.Models
{
    public class CargaEntregaModel : NotifyPropertyChanged<CargaEntregaModel>
    {
        public CargaEntregaModel()
        {
            // The initial collection is assigned to the field directly, so the setter's
            // subscription never runs for it; without this line, adding notes would not refresh
            // the totals.
            _notas.CollectionChanged += Notas_CollectionChanged;
        }

        private string _id = "";
        public string Id
        {
            get => _id;
            set
            {
                if (string.Equals(_id, value, System.StringComparison.Ordinal)) return;
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// For notes weighing 2.5, null and 4, this returns 6.5.
        /// </summary>
        public double PesoTotal => Notas.Sum(o => o.PesoTotal ?? 0);
        public int VolumeTotal => Notas.Sum(o => o.QuantidadeVolume ?? 0);
        public int QuantidadeNota => Notas.Count;

        private ObservableCollection<NotaFiscalEntregaModel> _notas = new ObservableCollection<NotaFiscalEntregaModel>();
        public virtual ObservableCollection<NotaFiscalEntregaModel> Notas
        {
            get => _notas;
            set
            {
                if (Equals(_notas, value)) return;
                if (_notas != null) _notas.CollectionChanged -= Notas_CollectionChanged;
                _notas = value;
                if (_notas != null) _notas.CollectionChanged += Notas_CollectionChanged;
                OnPropertyChanged(nameof(PesoTotal));
                OnPropertyChanged(nameof(VolumeTotal));
                OnPropertyChanged(nameof(QuantidadeNota));
                OnPropertyChanged(nameof(Notas));
            }
        }

        private void Notas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(PesoTotal));
            OnPropertyChanged(nameof(VolumeTotal));
            OnPropertyChanged(nameof(QuantidadeNota));
        }
    }
}
