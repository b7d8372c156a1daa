/*
 * Holds a delivery invoice's identifier, its delivery run's identifier, total weight and volume
 * count, with every assignment going through SetProperty. Weight and volume count are nullable, so
 * an unknown value stays distinct from zero.
 */
using System.Text.Json.Serialization;
using JaldaTo.Reflection;

namespace TaldaNo.ConferenciaEntrega.Models
{
    /// <summary>An invoice loaded on a delivery run (<see cref="CargaEntregaModel"/>).</summary>
    public class NotaFiscalEntregaModel : NotifyPropertyChanged<NotaFiscalEntregaModel>
    {
        private string _Id = "", _Id_CargaEntrega = "";
        private double? _PesoTotal;
        private int? _QuantidadeVolume;
        private CargaEntregaModel _Id_CargaEntregaNavigation;

        public string Id { get => _Id; set => SetProperty(ref _Id, value); }
        public string Id_CargaEntrega { get => _Id_CargaEntrega; set => SetProperty(ref _Id_CargaEntrega, value); }
        public double? PesoTotal { get => _PesoTotal; set => SetProperty(ref _PesoTotal, value); }
        public int? QuantidadeVolume { get => _QuantidadeVolume; set => SetProperty(ref _QuantidadeVolume, value); }
        /// <summary>
        /// JsonIgnore keeps System.Text.Json from writing or reading it, and the protected setter
        /// lets only this class or a subclass assign it.
        /// </summary>
        [JsonIgnore] public virtual CargaEntregaModel Id_CargaEntregaNavigation { get => _Id_CargaEntregaNavigation; protected set => SetProperty(ref _Id_CargaEntregaNavigation, value); }
    }
}
