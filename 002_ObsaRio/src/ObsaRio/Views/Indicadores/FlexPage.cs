/*
 * Shows the current flex balance for the representative: on init it loads the representative's
 * flex data and then recalculates the local balance, and its labels bind through the
 * SaldoFlexService property to SaldoFlex totals.
 */
using JaldaTo.Utils;
using TaldaNo.Configuracoes;
using TaldaNo.Pedidos;
using CyleRa.Components;
using CyleRa.Entidades;
using CyleRa.Pages;
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ObsaRio.Views.Indicadores
{
    public class FlexPage : BaseContentPage
    {
        SaldoFlexService _SaldoFlexService;
        public SaldoFlexService SaldoFlexService
        {
            get { return this._SaldoFlexService;  }
            set
            {
                // Skipping an identical service avoids raising PropertyChanged and re-evaluating
                // every label binding.
                if (object.Equals(this._SaldoFlexService, value))
                    return;
                this._SaldoFlexService = value;
                this.OnPropertyChanged(nameof(SaldoFlexService));
            }
        }
        public FlexPage(SaldoFlexService pSaldoFlexService, IServiceProvider pServiceProvider) : base(pServiceProvider)
        {
            SaldoFlexService = pSaldoFlexService;
        }

        protected override async Task OnInitAsync()
        {
            // The load is awaited first, so the local recalculation runs only after it finishes.
            await SaldoFlexService.CarregaFlexRepresentanteAtual();
            await SaldoFlexService.RecalcularSaldoLocal();
        }

        /// <summary>
        /// The total is green when it is zero or more (0 shows green, -0.01 red), and the two
        /// detail lines round to two decimals.
        /// </summary>
        protected override void InitializeComponent()
        {
            this.Title = "Saldo Flex";
            this.Content = new Frame
            {
                Content = new StackLayout
                {
                    Padding = 10,
                    Children =
                    {
                        new Label().Bind(this, c => c.SaldoFlexService.SaldoFlex.SaldoTotal, BindingMode.Default)
                                   .Bind(this, e => e.SaldoFlexService.SaldoFlex.SaldoTotal, (saldo) => ((saldo >= 0) ? Color.Green : Color.Red), null, Label.TextColorProperty)
                                   .SetFontSize(22),
                        new FlexLayout
                        {
                            Children =
                            {
                                new Label().Bind(this, c => c.SaldoFlexService.SaldoFlex.SaldoAtual, (saldo) => $"Saldo atual: {Math.Round(saldo, 2)}").SetFontSize(10),
                                new Label().Bind(this, c => c.SaldoFlexService.SaldoFlex.SaldoAberto, (saldo) => $" + Saldo em aberto: {Math.Round(saldo, 2)}").SetFontSize(10)
                            }
                        }
                    },
                }
            };
        }
    }
}
