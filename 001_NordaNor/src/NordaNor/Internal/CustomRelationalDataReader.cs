using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

using JaldaTo.Tasks;

using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace NordaNor.Internal
{
    /// <summary>
    /// O EF sai da secao critica do detector de concorrencia ao fim de cada leitura (MoveNext) e so depois descarta o leitor,
    /// o que fecha a conexao compartilhada do contexto; descartado fora da secao em que foi aberto, o leitor entra nela de novo
    /// para nao fechar a conexao enquanto outra consulta do mesmo contexto a abre ou le (no SaveChanges ele ainda esta na secao)
    /// </summary>
    public class CustomRelationalDataReader : RelationalDataReader
    {
        private readonly EntityLockConcurrencyDetector _detectorConcorrencia;
        private readonly ICriticalSection _secaoDeAbertura;

        public CustomRelationalDataReader(IRelationalConnection connection, DbCommand command, DbDataReader reader, Guid commandId, IDiagnosticsLogger<DbLoggerCategory.Database.Command> logger)
            : base(connection, command, reader, commandId, logger)
        {
            _detectorConcorrencia = connection.Context?.GetService<IConcurrencyDetector>() as EntityLockConcurrencyDetector;
            _secaoDeAbertura = _detectorConcorrencia?.SecaoCriticaAtual;
        }
        public override void Dispose()
        {
            using (_detectorConcorrencia?.EntrarSeForaDa(_secaoDeAbertura))
                base.Dispose();
        }
        public override async ValueTask DisposeAsync()
        {
            using (_detectorConcorrencia?.EntrarSeForaDa(_secaoDeAbertura))
                await base.DisposeAsync();
        }
    }
}
