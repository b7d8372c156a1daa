/*
 * Runs a set of synchronizers in two phases: first every pending send, one after another, then all
 * fetches in parallel. Complements run only through a separate call. Send progress is written to
 * the shared ProgressoEnvio, while fetch and complement progress goes to each synchronizer's own
 * status objects.
 */
using JaldaTo.Reflection;
using System.Linq;
using System.Threading.Tasks;
using JaldaTo.Exceptions;
using System.Collections.ObjectModel;
using JaldaTo;

namespace CyleRa.Services.Sincronizacao
{
    public abstract class GerenciadorSincronizacaoBase : NotifyPropertyChanged<GerenciadorSincronizacaoBase>
    {
        /// <summary>
        /// These setters raise PropertyChanged only when the new value differs by object.Equals.
        /// </summary>
        public StatusProgresso ProgressoEnvio { get => _progressoEnvio; set { if (object.Equals(_progressoEnvio, value)) return; _progressoEnvio = value; OnPropertyChanged(nameof(ProgressoEnvio)); } }
        public ObservableCollection<ISincronizadorIntegradorBase> Sincronizadores { get => _sincronizadores; set { if (object.Equals(_sincronizadores, value)) return; _sincronizadores = value; OnPropertyChanged(nameof(Sincronizadores)); } }

        private StatusProgresso _progressoEnvio = new StatusProgresso();
        private ObservableCollection<ISincronizadorIntegradorBase> _sincronizadores = new ObservableCollection<ISincronizadorIntegradorBase>();

        public GerenciadorSincronizacaoBase(params ISincronizadorIntegradorBase[] pSincronizadores)
        {
            Sincronizadores.AddRange(pSincronizadores.ToList());
        }

        public virtual async Task Sincronizar()
        {
            int atual = 0;

            /* Os envios são do tipo sequencial por dois motivos: 
             * 1 - Garante a integridade de dados
             * 2 - Não é necessário envios paralelos pois normalmente são envios pequenos com uma ou poucas requisições apenas.
             * */
            await Sincronizadores
                .Where(s => s.PossuiEnvios)
                .ForEachAsync(async (sincronizador) =>
                {
                    ProgressoEnvio.MensagemTitulo = $"Enviando {sincronizador.FriendlyName}...";

                    await sincronizador.SincronizarEnvio();

                    // The integer percent is recomputed after each send, with the senders counted
                    // again each time: with three senders it reads 33, then 66, then 100. With no
                    // senders this line never runs, so there is no division by zero.
                    ProgressoEnvio.Percentual = ++atual * 100 / Sincronizadores.Where(s => s.PossuiEnvios).Count();
                });

            /* As buscas são paralelas para melhorar o desempenho de sincronização
             * */
            await Sincronizadores
                .Where(s => s.PossuiBuscas)
                .ForEachParallelAsync(async (sincronizador) =>
                {
                    // Fetches begin only after the awaited send loop has finished.
                    sincronizador.Progresso.MensagemTitulo = $"Sincronizando {sincronizador.FriendlyName}...";

                    await sincronizador.SincronizarBuscas();
                });
        }

        /// <summary>
        /// Sincronizar does not call this method. Complements run only when a caller invokes it
        /// separately, and each one reports through its ProgressoComplemento.
        /// </summary>
        public async Task SincronizarComplementos()
        {
            await Sincronizadores
                .Where(s => s.PossuiComplementos)
                .ForEachParallelAsync(async (sincronizador) =>
                {
                    sincronizador.ProgressoComplemento.MensagemTitulo = $"Sincronizando {sincronizador.FriendlyName}...";

                    await sincronizador.SincronizarComplementos();
                });
        }
    }
}
