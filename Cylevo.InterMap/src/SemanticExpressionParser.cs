/*
 * Turns a filter string into a compiled predicate over IMapObjectSemantics. The inherited Parse
 * builds the expression tree, and the overridden hooks here supply the nodes: field names become
 * TryGetValue calls on the lambda parameter, and comparisons go through IComparable.CompareTo or
 * object.Equals. Compiled delegates are cached per expression string in a static MemoryCache, so a
 * repeated filter is compiled once.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Caching;

namespace Cylevo.InterMap
{
    public class SemanticExpressionParser : SqlWhereExpressionParser
    {
        private static readonly MethodInfo ICompareable_CompareToMethod = typeof(IComparable).GetMethod("CompareTo");

        private static readonly MethodInfo Object_EqualsMethod = typeof(object).GetMethod("Equals", new Type[] { typeof(object) });

        private static MemoryCache _Cache = new MemoryCache("SemanticExpressionCache");

        /// <summary>
        /// Default policy with no expiration set here.
        /// </summary>
        private static CacheItemPolicy _CacheItemPolicy = new CacheItemPolicy();

        /// <summary>
        /// Компилирует семантический фильтр.
        /// </summary>
        public static Func<IMapObjectSemantics, bool> GetFromCacheOrCompile(string expression)
        {
            // MemoryCache.Get returns null on a miss. If two callers miss at once, both compile;
            // Add keeps the first entry, and each caller returns its own equivalent delegate.
            object result = _Cache.Get(expression, null);
            if (result == null)
            {
                SemanticExpressionParser parser = new SemanticExpressionParser(expression);
                result = parser.Complile();
                _Cache.Add(expression, result, _CacheItemPolicy, null);
            }
            return (Func<IMapObjectSemantics, bool>)result;
        }

        private ParameterExpression _ParamExpression;
        private Expression<Func<IMapObjectSemantics, string, object>> _TryGetValueExpression;


        public SemanticExpressionParser(string expression)
            : base(null, expression, null)
        {
            // Kept as an expression tree so GetFieldExpression can embed it through
            // Expression.Invoke.
            _TryGetValueExpression = 
                (semantics, fieldName) => semantics.TryGetValue(fieldName);
        }

        public Func<IMapObjectSemantics, bool> Complile()
        {
            // Must be assigned before Parse, because GetFieldExpression references this parameter
            // while the tree is built.
            _ParamExpression = Expression.Parameter(typeof(IMapObjectSemantics), "obj");
            Expression expression = Parse(null);
            return Expression.Lambda<Func<IMapObjectSemantics, bool>>(expression, _ParamExpression).Compile();
        }

        protected Expression GenerateComparisionExpression(Expression left, Expression right, Comparision comparision)
        {
            // Calls right.CompareTo(left) and negates the result so the sign matches
            // left-versus-right. For left 3 and right 5, 5.CompareTo(3) is 1, negated to -1, and
            // LessThan(-1, 0) is true.
            if (typeof(IComparable).IsAssignableFrom(right.Type))
            {
                return GenerateComparisionExpression(Expression.Negate(Expression.Call(right, ICompareable_CompareToMethod, left)), comparision);
            }
            else if (typeof(IComparable).IsAssignableFrom(left.Type) &&
                     left.Type.IsValueType)
            {
                return GenerateComparisionExpression(Expression.Call(left, ICompareable_CompareToMethod, right), comparision);
            }
            else if (typeof(IComparable).IsAssignableFrom(left.Type))
            {
                // A null reference on the left yields false instead of calling CompareTo on null.
                return Expression.Condition(
                    Expression.ReferenceEqual(left, Expression.Constant(null)),
                    Expression.Constant(false),
                    GenerateComparisionExpression(Expression.Call(left, ICompareable_CompareToMethod, right), comparision));
            }
            else
            {
                // Raised while the tree is built, when neither side implements IComparable.
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Turns a CompareTo result into the requested relation by comparing it with zero.
        /// </summary>
        protected Expression GenerateComparisionExpression(Expression expression, Comparision comparision)
        {
            Expression zero = Expression.Constant(0);
            switch (comparision)
            {
                case Comparision.Equals:
                    return Expression.Equal(expression, zero);
                case Comparision.NotEquals:
                    return Expression.NotEqual(expression, zero);
                case Comparision.LessThan:
                    return Expression.LessThan(expression, zero);
                case Comparision.GreaterThan:
                    return Expression.GreaterThan(expression, zero);
                case Comparision.LessThanOrEqual:
                    return Expression.LessThanOrEqual(expression, zero);
                case Comparision.GreaterThanOrEquals:
                    return Expression.GreaterThanOrEqual(expression, zero);
                default:
                    throw new ArgumentException("comparision");
            }
        }

        protected override Expression GetFieldExpression(string fieldName)
        {
            // The field value comes back typed as object, so comparisons against it take the
            // reference-type branches.
            return Expression.Invoke(_TryGetValueExpression, _ParamExpression, Expression.Constant(fieldName));
        }
        protected override Expression GenerateEqual(Expression left, Expression right)
        {
            // Matching value types use ==. A single value-type side calls Equals on that side.
            // With two references, a null left is equal only to a null right: null vs null gives
            // true, and null vs "a" gives false.
            if (left.Type.IsValueType && left.Type == right.Type)
                return Expression.Equal(left, right);
            else if (left.Type.IsValueType)
                return Expression.Call(left, Object_EqualsMethod, right);
            else if (right.Type.IsValueType)
                return Expression.Call(right, Object_EqualsMethod, left);
            else
                return Expression.Condition(
                    Expression.ReferenceEqual(left, Expression.Constant(null)), 
                    Expression.ReferenceEqual(right, Expression.Constant(null)),
                    Expression.Call(left, Object_EqualsMethod, right));
        }
        protected override Expression GenerateLessThan(Expression left, Expression right)
        {
            return GenerateComparisionExpression(left, right, Comparision.LessThan);
        }
        protected override Expression GenerateGreaterThan(Expression left, Expression right)
        {
            return GenerateComparisionExpression(left, right, Comparision.GreaterThan);
        }
        protected override Expression GenerateLessThanEqual(Expression left, Expression right)
        {
            return GenerateComparisionExpression(left, right, Comparision.LessThanOrEqual);
        }
        protected override Expression GenerateGreaterThanEqual(Expression left, Expression right)
        {
            return GenerateComparisionExpression(left, right, Comparision.GreaterThanOrEquals);
        }

        /// <summary>
        /// Used only to pick the node that compares a CompareTo result with zero.
        /// </summary>
        protected enum Comparision
        {
            Equals,
            NotEquals,
            LessThan,
            GreaterThan,
            LessThanOrEqual,
            GreaterThanOrEquals
        }
    }
}
