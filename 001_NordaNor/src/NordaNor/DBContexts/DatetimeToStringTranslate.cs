/*
 * Registers DbToLocalString as a database function. Inside a LINQ query, a call to it becomes
 * SQLite's strftime with a fixed day/month/year hour:minute:fractional-second format. A call
 * outside a query throws.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace NordaNor
{
    public static class DatetimeToStringTranslate
    {
        public static string DbToLocalString(this DateTime pDateTime)
        {
            // The method is only a marker for the query translator, and EF does not run this body
            // when it translates the call.
            throw new NotSupportedException();
        }

        public static void RegisterTranslates(ModelBuilder modelBuilder)
        {
            var methodInfo = typeof(DatetimeToStringTranslate).GetMethod(nameof(DatetimeToStringTranslate.DbToLocalString), BindingFlags.Public | BindingFlags.Static);

            modelBuilder.HasDbFunction(methodInfo, x =>
            {
                // The format constant goes first and the date argument second, the order strftime
                // expects. Because nullability propagates from both arguments, a null date gives a
                // null string.
                x.HasTranslation(args => new SqlFunctionExpression
                (
                    functionName: "strftime",
                    arguments: new[]
                    {
                            new SqlConstantExpression(Expression.Constant("%d/%m/%Y/ %H:%M:%f"), new StringTypeMapping("string", System.Data.DbType.String)),
                            args.First()
                    },
                    nullable: true,
                    argumentsPropagateNullability: new[] { true, true },
                    typeof(string),
                    new StringTypeMapping("string", DbType.String)
                ));
            });                         
        }
    }
}
