using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Sqlite.Query.Internal;

namespace NordaNor.Internal
{
    /// <summary>
    /// Os tradutores de metodos do provedor SQLite, menos o de byte[]: a copia de EnumerableMethods do provedor 5.0.1
    /// nao inicializa no .NET 6 ou posterior (novas sobrecargas de Enumerable) e derrubava toda consulta com chamada de metodo.
    /// </summary>
    public class CustomSqliteMethodCallTranslatorProvider : RelationalMethodCallTranslatorProvider
    {
        public CustomSqliteMethodCallTranslatorProvider(RelationalMethodCallTranslatorProviderDependencies pDependencies)
            : base(pDependencies)
        {
            var sqlExpressionFactory = pDependencies.SqlExpressionFactory;
            AddTranslators(new IMethodCallTranslator[]
            {
                new SqliteDateTimeAddTranslator(sqlExpressionFactory),
                new SqliteMathTranslator(sqlExpressionFactory),
                new SqliteStringMethodTranslator(sqlExpressionFactory)
            });
        }
    }
}
