namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    using System;

    /// <summary>
    ///     Attribute that defines references to validations for properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class ValidationReferenceAttribute : Attribute
    {
        /// <summary>
        ///     The referenced property.
        /// </summary>
        private readonly string referencedProperty;

        /// <summary>
        ///     The validation reference type.
        /// </summary>
        private readonly Type validationReferenceType;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ValidationReferenceAttribute"/> class.
        /// </summary>
        /// <param name="validationReferenceType">Type of the validation.</param>
        /// <param name="referencedProperty">The referenced property.</param>
        public ValidationReferenceAttribute(Type validationReferenceType, string referencedProperty)
        {
            // Neither argument is checked, and both are kept exactly as given.
            this.validationReferenceType = validationReferenceType;
            this.referencedProperty = referencedProperty;
        }

        /// <summary>
        ///     Gets the referenced property.
        /// </summary>
        /// <value>
        ///     The referenced property.
        /// </value>
        public string ReferencedProperty
        {
            get
            {
                // A property name as a string, not checked against any property here.
                return this.referencedProperty;
            }
        }

        /// <summary>
        ///     Gets the type of the validation.
        /// </summary>
        /// <value>
        ///     The type of the validation.
        /// </value>
        public Type ValidationReferenceType
        {
            get
            {
                // AllowMultiple is false, so a property carries at most one reference and
                // therefore one validation type.
                return this.validationReferenceType;
            }
        }
    }
}
