/*
 * Carries the result of a client credit check: a message, whether credit exists, and the available
 * limit. Each property raises a change notification only when its value changes.
 */
using JaldaTo.Reflection;
using System;

namespace TaldaNo.Pessoas
{
    public class CreditoClienteModel : NotifyPropertyChanged<CreditoClienteModel>
    {
        private string _mensagem = "";
        public string Mensagem
        {
            get => _mensagem;
            set
            {
                if (string.Equals(_mensagem, value, StringComparison.Ordinal)) return;
                _mensagem = value;
                OnPropertyChanged();
            }
        }

        private bool _temCredito;
        public bool TemCredito
        {
            get => _temCredito;
            set
            {
                if (_temCredito == value) return;
                _temCredito = value;
                OnPropertyChanged();
            }
        }

        private decimal _limiteDisponivel;
        public decimal LimiteDisponivel
        {
            get => _limiteDisponivel;
            set
            {
                // Decimal.Equals compares numeric value, so setting 1.00m over 1.0m counts as
                // unchanged and raises nothing.
                if (Decimal.Equals(_limiteDisponivel, value)) return;
                _limiteDisponivel = value;
                OnPropertyChanged();
            }
        }
    }
}
