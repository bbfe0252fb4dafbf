/*
 * Combines two predicate expression trees into one with AndAlso or OrElse, and the result stays a
 * single lambda that query providers can translate. Each lambda carries its own
 * ParameterExpression, so the visitor replaces the second predicate's parameter with the first's.
 * Without that swap, the combined body would refer to a parameter outside its lambda and could not
 * be compiled or translated.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SELROTEC.GALMEREX.Fractal.Data.Repositories {

    public static class PredicateBuilder {

        public static Expression<Func<T, bool>> And<T> (this Expression<Func<T, bool>> a, Expression<Func<T, bool>> b) {
            var toReuse = a.Parameters[0];
            var substitute = new SubstExpressionVisitor();
            substitute.Subst[b.Parameters[0]] = toReuse;
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(a.Body, substitute.Visit(b.Body)), toReuse);
        }

        public static Expression<Func<T, bool>> Or<T> (this Expression<Func<T, bool>> a, Expression<Func<T, bool>> b) {
            var toReuse = a.Parameters[0];
            var substitute = new SubstExpressionVisitor();
            substitute.Subst[b.Parameters[0]] = toReuse;
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(a.Body, substitute.Visit(b.Body)), toReuse);
        }

        private class SubstExpressionVisitor: ExpressionVisitor {
            public readonly Dictionary<Expression, Expression>
                Subst = new Dictionary<Expression, Expression>();

            protected override Expression VisitParameter
                (ParameterExpression node) {
                    Expression newValue;
                    // Parameters not in the map, such as those of nested lambdas, are kept as they
                    // are.
                    return Subst.TryGetValue(node, out newValue) ? newValue : node;
                }
        }
    }
}
