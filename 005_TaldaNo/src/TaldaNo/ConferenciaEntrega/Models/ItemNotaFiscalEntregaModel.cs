/*
 * Holds a delivery invoice item's identifier, which starts empty; each assignment goes through the
 * base class's SetProperty.
 */
using JaldaTo.Reflection;

namespace TaldaNo.ConferenciaEntrega.Models
{
    /// <summary>An item of a delivery invoice.</summary>
    public class ItemNotaFiscalEntregaModel : NotifyPropertyChanged<ItemNotaFiscalEntregaModel>
    {
        private string _Id = "";
        public string Id { get => _Id; set => SetProperty(ref _Id, value); }
    }
}
