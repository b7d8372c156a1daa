/*
 * Rewrites a lambda so that its parameters of one type become same-named parameters of another
 * type, letting a predicate written against an interface serve a concrete entity. VisitLambda
 * first rebuilds and stores the parameter list and then visits the body. There VisitParameter
 * swaps each matching reference for the stored parameter, so body and signature share the same
 * ParameterExpression objects.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using TaldaNo;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace NordaNor.Internal
{
    public static class ExpressionExtensions
    {
        public static LambdaExpression Convert<TExpression>(
            this TExpression root,
            Type typeSource,
            Type typeTarget)
            where TExpression : Expression
        {
            // The root must itself be a lambda, or this cast throws.
            return (LambdaExpression)new ParameterTypeVisitor(typeSource, typeTarget)
                .Visit(root);
        }
        private class ParameterTypeVisitor : ExpressionVisitor
        {
            private ReadOnlyCollection<ParameterExpression> _parameters;
            private Type TypeSource;
            private Type TypeTarget;

            public ParameterTypeVisitor(Type typeSource, Type typeTarget)
            {
                TypeSource = typeSource;
                TypeTarget = typeTarget;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                var parameter = _parameters?.FirstOrDefault(p => p.Name == node.Name);

                if (parameter == null)
                {
                    // A parameter of another type, when no stored parameter shares its name, is
                    // kept unchanged.
                    if (node.Type != TypeSource)
                        return node;

                    parameter = Expression.Parameter(TypeTarget, node.Name);
                }

                return parameter;
            }

            protected override Expression VisitLambda<T>(
                Expression<T> node)
            {
                _parameters = VisitAndConvert(node.Parameters, nameof(VisitLambda));

                return Expression.Lambda(
                    Visit(node.Body), _parameters);
            }
        }
    }
}
