/*
 * Rewrites a lambda so that parameters of one type become new parameters of another type with the
 * same name, which also changes the lambda's delegate type, for example from Func<A,bool> to
 * Func<B,bool>. The visitor keeps the parameters in scope in _parameters while it visits each
 * lambda, including nested ones.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace JaldaTo
{
    public static class LibExpressions
    {
        public static LambdaExpression ConvertTypeParameter(this LambdaExpression lambda, Type tipoOrigem, Type tipoDestino)
        {
            return ((LambdaExpression)new ParameterTypeConverterVisitor(tipoOrigem, tipoDestino).Visit(lambda));
        }

        private class ParameterTypeConverterVisitor : ExpressionVisitor
        {
            private System.Collections.ObjectModel.ReadOnlyCollection<ParameterExpression>? _parameters;
            private Type TypeSource;
            private Type TypeTarget;
            public ParameterTypeConverterVisitor(Type typeSource, Type typeTarget)
            {
                TypeSource = typeSource;
                TypeTarget = typeTarget;
            }

            protected override Expression VisitLambda<T>(Expression<T> node)
            {
                var externos = _parameters;
                var parametros = VisitAndConvert(node.Parameters, "VisitLambda");
                // Inner parameters come before outer ones, so the lookup by name finds the
                // innermost parameter when names clash.
                _parameters = new(parametros.Concat(externos ?? Enumerable.Empty<ParameterExpression>()).ToList());

                // The body is visited with this scope, so its references resolve to the same
                // parameter instances that the new lambda declares.
                var lambda = Expression.Lambda(Visit(node.Body), parametros);
                // Restores the enclosing scope once this lambda has been rebuilt.
                _parameters = externos;
                return lambda;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                var parameter = _parameters?.FirstOrDefault(p => p.Name == node.Name);

                if (parameter == null)
                {
                    // A parameter that is out of scope and of another type is returned unchanged.
                    if (node.Type != TypeSource)
                        return node;

                    parameter = Expression.Parameter(TypeTarget, node.Name!);
                }

                return parameter;
            }
        }
    }
}
