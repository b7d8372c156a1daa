/*
 * Holds one SaldoFlexModel with the flex balance of the logged-in representative.
 * CarregaFlexRepresentanteAtual copies the stored record into it, or a blank record that carries
 * the representative id. DescarregaFlexRepresentanteAtual clears it. RecalcularSaldoLocal
 * recomputes the open balance from local orders and adds SaldoFlex to the database. That write
 * uses whatever SaldoFlex holds from the last load.
 */
using JaldaTo;
using TaldaNo.Pedidos;
using CyleRa.DataBase;
using System;
using System.Threading.Tasks;
using System.Linq;
using TaldaNo;
using Microsoft.Extensions.DependencyInjection;
using TaldaNo.Pessoas;
using JaldaTo.Reflection;
using NordaNor;
using Microsoft.EntityFrameworkCore;

namespace CyleRa.Entidades
{
    public class SaldoFlexService : NotifyPropertyChanged<SaldoFlexService>
    {
        protected readonly DBContextFactory DBContextFactory;
        protected readonly IServiceProvider ServiceProvider;

        /// <summary>
        /// The property has no setter, so the same instance is refilled by Clone and emptied by
        /// Clean instead of being replaced.
        /// </summary>
        public SaldoFlexModel SaldoFlex { get; } = new SaldoFlexModel();

        public SaldoFlexService(IServiceProvider pServiceProvider)
        {
            ServiceProvider = pServiceProvider;

            DBContextFactory = ServiceProvider.GetRequiredService<DBContextFactory>();
        }

        public virtual async Task CarregaFlexRepresentanteAtual()
        {
            var service = ServiceProvider.GetRequiredService<RepresentanteService>();
            if (await service.GetRepresentanteLogado() is RepresentanteModel representanteLogado)
            {
                var flexBase = await DBContextFactory.NewDBContext().SaldoFlex.FirstOrDefaultAsync(s => s.Id_Representante == representanteLogado.Id);

                if (flexBase == null)
                {
                    // If no row is stored, a blank balance with the representative id is used; a
                    // null id becomes an empty string.
                    flexBase = new SaldoFlexModel { Id_Representante = representanteLogado.Id ?? "" };
                }

                SaldoFlex.Clone(flexBase);
            }
            else
            {
                await DescarregaFlexRepresentanteAtual();
            }
        }

        public virtual async Task DescarregaFlexRepresentanteAtual()
        {
            SaldoFlex.Clean();
        }

        public virtual async Task RecalcularSaldoLocal()
        {
            DBContext dbContext = DBContextFactory.NewDBContext(true);

            UsuarioModel usuarioLogado = await ServiceProvider.GetRequiredService<UsuarioService>().GetUsuarioLogado();

            // Counts pending orders, plus orders whose status is neither SeparacaoAndamento nor
            // FaturaParcial. CalculamFlex limits them to the logged-in user's representative,
            // passing an empty string when there is none.
            var registros = await dbContext.PedidoFV.QuerySaldoFlex().Where(p => p.PedidoPendente || (p.StatusPedido.Status != StatusPedido.SeparacaoAndamento && p.StatusPedido.Status != StatusPedido.FaturaParcial)).CalculamFlex(usuarioLogado.Id_Representante ?? "").ToListAsync();


            decimal saldoLocal = 0;

            registros.SelectMany(p => p.Itens).ForEach(item =>
            {
                decimal valor = item.DescontoAcrescimo;

                // Only the unbilled share of a positive adjustment counts: a value of 10 with 4 of
                // 10 units billed adds 10 × (1 − 0.4) = 6. Negative values count in full.
                if (valor > 0m)
                {
                    valor *= (1m - item.QuantidadeFaturada / item.Quantidade);
                }

                saldoLocal += valor;
            });

            SaldoFlex.SaldoAberto = saldoLocal;

            // SaldoFlex is added as a new entity to a new context and then saved.
            dbContext.SaldoFlex.Add(SaldoFlex);
            await dbContext.SaveChangesAsync();
            
        }
    }
}
