/*
 * Carries one HTML history table as a single string and notifies when the text changes; it does
 * not implement IModelo, so it has no Id, timestamp or active flag.
 */
using System;
using JaldaTo.Reflection;

namespace TaldaNo.Produtos
{
    public class HistoricoProdutoCliente : NotifyPropertyChanged<HistoricoProdutoCliente>
    {
     
        #region Propriedades
        private string _htmlTabelaHistorico = "";
        public string HtmlTabelaHistorico
        {
            get { return _htmlTabelaHistorico; }
            set
            {
                if (string.Equals(_htmlTabelaHistorico, value, StringComparison.Ordinal)) { return; }
                _htmlTabelaHistorico = value;
                OnPropertyChanged();
            }
        }
        #endregion Propriedades

        #region Métodos gerados pelo template

        public HistoricoProdutoCliente()
        {
        }
        #endregion Métodos gerados pelo template
    }
}
