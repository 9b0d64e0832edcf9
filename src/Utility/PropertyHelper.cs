namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq.Expressions;

    using Ralsatra.ApplicationFramework.Foundation.Resources;

    /// <summary>
    ///     A helper class for properties related operations.
    /// </summary>
    public static class PropertyHelper
    {
        /// <summary>
        ///     Returns the definition name of the provided property from the specified property source.
        /// </summary>
        /// <typeparam name="TPropertySource">The type of the property source.</typeparam>
        /// <param name="expression">The expression that defines the property from which the name should be returned.</param>
        /// <returns>The definition name of the provided property from the specified property source.</returns>
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "A nested generic is required here.")]
        public static string GetPropertyName<TPropertySource>(Expression<Func<TPropertySource, object>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            LambdaExpression lambda = expression;
            MemberExpression memberExpression;
            // A value-type property is boxed to object, so its body is a Convert node wrapping the
            // member access, e.g. x => x.Count.
            UnaryExpression unaryExpression = lambda.Body as UnaryExpression;
            if (unaryExpression != null)
            {
                memberExpression = unaryExpression.Operand as MemberExpression;
            }
            else
            {
                memberExpression = lambda.Body as MemberExpression;
            }

            // Bodies that are neither a member access nor a converted one, such as method calls or
            // constants, end up here.
            if (memberExpression == null)
            {
                throw new ArgumentException(TechnicalMessages.PropertyHelper_InvalidPropertyExpressionException, nameof(expression));
            }

            // A field access gets through the check above but fails this cast with
            // InvalidCastException.
            var propertyInfo = (System.Reflection.PropertyInfo)memberExpression.Member;
            // Only the outermost member counts, so x => x.Address.Street yields "Street".
            return propertyInfo.Name;
        }
    }
}
