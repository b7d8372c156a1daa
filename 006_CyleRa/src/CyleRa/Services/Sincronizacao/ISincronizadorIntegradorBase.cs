using System.Threading.Tasks;

namespace CyleRa.Services.Sincronizacao
{
    /// <summary>Um sincronizador de entidade, como o GerenciadorSincronizacaoBase e as paginas de sincronizacao o usam.</summary>
    public interface ISincronizadorIntegradorBase
    {
        /// <summary>Nome mostrado nas mensagens de progresso.</summary>
        string FriendlyName { get; set; }

        /// <summary>Envia registros locais na etapa sequencial de envio.</summary>
        bool PossuiEnvios { get; set; }

        /// <summary>Busca registros da API na etapa paralela de buscas.</summary>
        bool PossuiBuscas { get; set; }

        /// <summary>Tem complementos (imagens...) baixados depois da sincronizacao.</summary>
        bool PossuiComplementos { get; set; }

        StatusProgresso Progresso { get; set; }

        StatusProgresso ProgressoComplemento { get; set; }

        Task SincronizarEnvio();

        Task SincronizarBuscas();

        Task SincronizarComplementos();
    }
}
