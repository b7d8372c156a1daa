using System;
using JaldaTo.Reflection;

namespace TaldaNo.Pedidos
{
    /// <summary>
    /// A representative's flex balance: <see cref="SaldoAtual"/> as the server last reported it, plus
    /// <see cref="SaldoAberto"/> from the discounts/surcharges of orders the server has not settled yet.
    /// </summary>
    public class SaldoFlexModel : NotifyPropertyChanged<SaldoFlexModel>, IModelo
    {
        /// <summary>
        /// CodContaCorrenteFlex starts null; the other strings start filled.
        /// </summary>
        private string _Id = Guid.NewGuid().ToString(), _Id_Representante = "", _CodContaCorrenteFlex;
        private decimal _SaldoAtual, _SaldoAberto;
        private bool _Ativo = true;
        private DateTime? _DateUpdated;

        public string Id { get => _Id; set => SetProperty(ref _Id, value); }
        public string Id_Representante { get => _Id_Representante; set => SetProperty(ref _Id_Representante, value); }
        /// <summary>
        /// SaldoTotal has no field, so its change is raised here whenever either part changes. For
        /// example, SaldoAtual 100 and SaldoAberto -30 give 70.
        /// </summary>
        public decimal SaldoAtual { get => _SaldoAtual; set { if (SetProperty(ref _SaldoAtual, value)) OnPropertyChanged(nameof(SaldoTotal)); } }
        public decimal SaldoAberto { get => _SaldoAberto; set { if (SetProperty(ref _SaldoAberto, value)) OnPropertyChanged(nameof(SaldoTotal)); } }
        public decimal SaldoTotal => SaldoAtual + SaldoAberto;
        /// <summary>The server's flex account code (not stored on the phone).</summary>
        public string CodContaCorrenteFlex { get => _CodContaCorrenteFlex; set => SetProperty(ref _CodContaCorrenteFlex, value); }
        public bool Ativo { get => _Ativo; set => SetProperty(ref _Ativo, value); }
        public DateTime? DateUpdated { get => _DateUpdated; set => SetProperty(ref _DateUpdated, value); }

        /// <summary>Copies every value of <paramref name="origem"/> into this instance (which the UI keeps bound).</summary>
        public void Clone(SaldoFlexModel origem)
        {
            // Each value goes through its setter, so bindings on this instance see every change. A
            // null origem throws NullReferenceException. Clean also sets a fresh Guid as Id.
            Id = origem.Id;
            Id_Representante = origem.Id_Representante;
            SaldoAtual = origem.SaldoAtual;
            SaldoAberto = origem.SaldoAberto;
            CodContaCorrenteFlex = origem.CodContaCorrenteFlex;
            Ativo = origem.Ativo;
            DateUpdated = origem.DateUpdated;
        }

        /// <summary>Back to an empty balance (log-off).</summary>
        public void Clean() => Clone(new SaldoFlexModel());
    }
}
