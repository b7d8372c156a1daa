/*
 * Replaces Entity Framework's relational command pipeline. The factory creates a custom builder,
 * and the builder builds a custom command from its accumulated text and parameters. That command
 * retries asynchronous reader and scalar execution for up to sixty seconds. It also wraps every
 * data reader it creates in CustomRelationalDataReader. Synchronous execution and non-query
 * execution keep the base behaviour.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

using JaldaTo.Exceptions;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace NordaNor.Internal
{
    public class CustomRelationalCommandBuilderFactory : RelationalCommandBuilderFactory
    {
        public CustomRelationalCommandBuilderFactory(RelationalCommandBuilderDependencies dependencies)
            : base(dependencies)
        {

        }
        public override IRelationalCommandBuilder Create()
        {
            return new CustomRelationalCommandBuilder(Dependencies);
        }
    }

    public class CustomRelationalCommandBuilder : RelationalCommandBuilder
    {
        public CustomRelationalCommandBuilder(RelationalCommandBuilderDependencies dependencies)
            : base(dependencies)
        {

        }

        public override IRelationalCommand Build()
        {
            // ToString returns the SQL text accumulated in this builder, which becomes the command
            // text together with the collected parameters.
            return new CustomRelationalCommand(Dependencies, ToString(), Parameters);
        }
    }

    public class CustomRelationalCommand : RelationalCommand
    {
        public CustomRelationalCommand(RelationalCommandBuilderDependencies dependencies, string commandText, IReadOnlyList<IRelationalParameter> parameters)
            : base(dependencies, commandText, parameters)
        {

        }
        public override async Task<RelationalDataReader> ExecuteReaderAsync(
            RelationalCommandParameterObject parameterObject,
            CancellationToken cancellationToken = default)
        {
            return await RetryFunction(async () => await base.ExecuteReaderAsync(parameterObject, cancellationToken), cancellationToken);
        }
        public override async Task<object> ExecuteScalarAsync(
            RelationalCommandParameterObject parameterObject,
            CancellationToken cancellationToken = default)
        {
            return await RetryFunction(async () => await base.ExecuteScalarAsync(parameterObject, cancellationToken), cancellationToken);
        }
        /// <summary>
        /// Retries on any exception while less than sixty wall-clock seconds have passed since the
        /// first attempt, pausing one second after each failure. Example: if every attempt fails
        /// instantly, about sixty attempts run. A slow attempt uses up part of the window, and an
        /// attempt begun at 59.9 seconds still runs to completion. If the token is cancelled,
        /// Task.Delay throws outside the try, so cancellation ends the loop with that exception
        /// instead of the wrapped one.
        /// </summary>
        private async Task<T> RetryFunction<T>(Func<Task<T>> pFunc, CancellationToken cancellationToken = default)
        {
            Exception exception = null;

            DateTime start = DateTime.Now;
            while((DateTime.Now - start).TotalSeconds < 60)
            {
                try
                {
                    return await pFunc();
                }
                catch(Exception ex)
                {
                    exception = ex;
                }

                await Task.Delay(1000, cancellationToken);
            }

            // Carries the last caught exception as the inner cause, with a user-facing message and
            // exceptionReport set to false.
            throw SensumException.CreateInstance(exception, "Ocorreu uma falha ao obter os dados, aguarde alguns segundos e tente novamente. \n\nSe o problema persistir feche e reabra o aplicativo!", exceptionReport: false);
        }
        protected override RelationalDataReader CreateRelationalDataReader(
            IRelationalConnection connection,
            DbCommand command,
            DbDataReader reader,
            Guid commandId,
            IDiagnosticsLogger<DbLoggerCategory.Database.Command> logger)
        {
            // Every reader this command produces is handed back as CustomRelationalDataReader
            // around the provider's reader.
            return new CustomRelationalDataReader(connection, command, reader, commandId, logger);
        }
    }
}
