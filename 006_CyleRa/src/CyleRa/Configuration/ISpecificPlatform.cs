using Microsoft.Extensions.DependencyInjection;

namespace CyleRa.Configuration
{
    /// <summary>
    /// O que cada plataforma (Android, iOS, ...) fornece ao framework. A plataforma cria a aplicacao com
    /// <c>new App(platform)</c>; a BaseApplication registra a instancia como singleton.
    /// </summary>
    public interface ISpecificPlatform
    {
        /// <summary>Pasta dos bancos SQLite (DBConfigureService, DBContextFactory).</summary>
        string GetDatabaseFolder();

        /// <summary>Pasta de dados da aplicacao; o FileService guarda tudo em GetAppFolder()/Valmelor.</summary>
        string GetAppFolder();

        /// <summary>Identificador unico e estavel do aparelho (registro do aparelho, VerificaSeLiberado).</summary>
        string GetUniqueID();

        /// <summary>
        /// Garante que o asset da plataforma exista no caminho informado
        /// (caminho = pasta de assets do FileService + nome do asset); copia-o se faltar. Sem o asset, nao faz nada.
        /// </summary>
        void ExtraiAssets(string path);

        /// <summary>
        /// Registros da plataforma, feitos depois dos do framework e da aplicacao, para que prevalecam
        /// (IGeolocationService, ISpeechToText, IImageCropperService, IAtualizador, ...).
        /// </summary>
        void ConfigurePlatformServices(IServiceCollection services) { }
    }
}
