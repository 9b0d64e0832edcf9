// Stand-in for Enterprise Library 5 Validation ("Microsoft.Practices.EnterpriseLibrary.Validation"),
// which is not served here. It holds only the members this framework's model base classes call,
// written from those callers, plus the one rule attribute (StringLengthValidatorAttribute) a
// model needs to declare a rule at all. Messages are the framework's RalsatraMessageBase, so
// they are rendered in the culture asked for.
namespace Microsoft.Practices.EnterpriseLibrary.Validation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
    using Ralsatra.ApplicationFramework.Internationalization;

    /// <summary>
    /// Where validation rules are read from; this stand-in reads attributes only.
    /// </summary>
    public enum ValidationSpecificationSource
    {
        All,
    }

    /// <summary>
    /// One failed rule.
    /// </summary>
    public class ValidationResult
    {
        public ValidationResult(RalsatraMessageBase message, object target, string key, string tag)
        {
            this.LazyResolvedMessage = message;
            this.Target = target;
            this.Key = key;
            this.Tag = tag;
        }

        public RalsatraMessageBase LazyResolvedMessage { get; private set; }

        public string Message
        {
            get { return this.LazyResolvedMessage.ToString(); }
        }

        public string Key { get; private set; }

        public string Tag { get; private set; }

        public object Target { get; private set; }
    }

    /// <summary>
    /// The failed rules of a validation; valid when empty.
    /// </summary>
    public class ValidationResults : IEnumerable<ValidationResult>
    {
        private readonly List<ValidationResult> results = new List<ValidationResult>();

        public int Count
        {
            get { return this.results.Count; }
        }

        public bool IsValid
        {
            get { return this.results.Count == 0; }
        }

        public void AddResult(ValidationResult validationResult)
        {
            this.results.Add(validationResult);
        }

        public void AddAllResults(IEnumerable<ValidationResult> sourceValidationResults)
        {
            this.results.AddRange(sourceValidationResults);
        }

        public IEnumerator<ValidationResult> GetEnumerator()
        {
            return this.results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// Checks an object and reports each failed rule.
    /// </summary>
    public abstract class Validator
    {
        public ValidationResults Validate(object target)
        {
            ValidationResults results = new ValidationResults();
            this.DoValidate(target, target, null, results);
            return results;
        }

        /// <summary>
        /// Checks objectToValidate, which belongs to currentTarget, and adds results under key.
        /// </summary>
        public abstract void DoValidate(object objectToValidate, object currentTarget, string key, ValidationResults validationResults);
    }

    /// <summary>
    /// Reads a member's value for validation.
    /// </summary>
    public abstract class ValueAccess
    {
        public abstract bool GetValue(object source, out object value, out string valueAccessFailureMessage);

        public abstract string Key { get; }
    }

    /// <summary>
    /// Makes the value access of a member.
    /// </summary>
    public abstract class MemberValueAccessBuilder
    {
        public ValueAccess GetPropertyValueAccess(PropertyInfo propertyInfo)
        {
            return this.DoGetPropertyValueAccess(propertyInfo);
        }

        protected abstract ValueAccess DoGetFieldValueAccess(FieldInfo fieldInfo);

        protected abstract ValueAccess DoGetMethodValueAccess(MethodInfo methodInfo);

        protected abstract ValueAccess DoGetPropertyValueAccess(PropertyInfo propertyInfo);
    }

    /// <summary>
    /// Makes the validator of a type from the rules declared on its public properties.
    /// </summary>
    public static class ValidationFactory
    {
        public static Validator CreateValidator(Type targetType)
        {
            ReflectionMemberValueAccessBuilder builder = new ReflectionMemberValueAccessBuilder();
            // Only public instance properties that carry a rule attribute are read in this stub.
            // Enterprise Library's factory also takes rules from configuration and from other
            // members.
            Validator[] validators = targetType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(property => property.IsDefined(typeof(ValidatorAttribute), true))
                .Select(property => PropertyValidationFactory.GetPropertyValidator(targetType, property, string.Empty, ValidationSpecificationSource.All, builder))
                .ToArray();
            return new AndCompositeValidator(validators);
        }

        private class ReflectionMemberValueAccessBuilder : MemberValueAccessBuilder
        {
            protected override ValueAccess DoGetFieldValueAccess(FieldInfo fieldInfo)
            {
                throw new NotSupportedException();
            }

            protected override ValueAccess DoGetMethodValueAccess(MethodInfo methodInfo)
            {
                throw new NotSupportedException();
            }

            protected override ValueAccess DoGetPropertyValueAccess(PropertyInfo propertyInfo)
            {
                return new PropertyValueAccess(propertyInfo);
            }
        }

        private class PropertyValueAccess : ValueAccess
        {
            private readonly PropertyInfo property;

            public PropertyValueAccess(PropertyInfo property)
            {
                this.property = property;
            }

            public override string Key
            {
                get { return this.property.Name; }
            }

            public override bool GetValue(object source, out object value, out string valueAccessFailureMessage)
            {
                // This stub does not check the source, so a null or mismatched source makes
                // PropertyInfo.GetValue throw. Enterprise Library's property value access returns
                // false with a failure message instead.
                value = this.property.GetValue(source, null);
                valueAccessFailureMessage = null;
                return true;
            }
        }
    }

    /// <summary>
    /// Makes the validator of one property: its declared rules applied to the value the
    /// builder's value access reads, with results under the value access's key.
    /// </summary>
    public static class PropertyValidationFactory
    {
        public static Validator GetPropertyValidator(Type type, PropertyInfo propertyInfo, string ruleset, ValidationSpecificationSource validationSpecificationSource, MemberValueAccessBuilder memberValueAccessBuilder)
        {
            // The ruleset, type and specification source arguments are ignored, so every rule
            // attribute on the property is applied. Enterprise Library applies only the rules of
            // the named ruleset.
            Validator[] rules = propertyInfo.GetCustomAttributes(typeof(ValidatorAttribute), true)
                .Cast<ValidatorAttribute>()
                .Select(attribute => attribute.CreateValidator(propertyInfo.PropertyType))
                .ToArray();
            return new ValueAccessValidator(memberValueAccessBuilder.GetPropertyValueAccess(propertyInfo), new AndCompositeValidator(rules));
        }

        private class ValueAccessValidator : Validator
        {
            private readonly ValueAccess valueAccess;
            private readonly Validator valueValidator;

            public ValueAccessValidator(ValueAccess valueAccess, Validator valueValidator)
            {
                this.valueAccess = valueAccess;
                this.valueValidator = valueValidator;
            }

            public override void DoValidate(object objectToValidate, object currentTarget, string key, ValidationResults validationResults)
            {
                object value;
                string failureMessage;
                // When the value access fails, this stub adds no result. Enterprise Library's
                // value access validator reports the failure message as a result.
                if (this.valueAccess.GetValue(objectToValidate, out value, out failureMessage))
                {
                    this.valueValidator.DoValidate(value, objectToValidate, this.valueAccess.Key, validationResults);
                }
            }
        }
    }

    /// <summary>
    /// A validation rule declared on a property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public abstract class ValidatorAttribute : Attribute
    {
        public Validator CreateValidator(Type targetType)
        {
            return this.DoCreateValidator(targetType);
        }

        protected abstract Validator DoCreateValidator(Type targetType);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Validation.Validators
{
    using System;
    using System.Globalization;
    using Ralsatra.ApplicationFramework.Internationalization;

    /// <summary>
    /// Reports every result of every validator it holds.
    /// </summary>
    public class AndCompositeValidator : Validator
    {
        private readonly Validator[] validators;

        public AndCompositeValidator(params Validator[] validators)
        {
            this.validators = validators;
        }

        public override void DoValidate(object objectToValidate, object currentTarget, string key, ValidationResults validationResults)
        {
            foreach (Validator validator in this.validators)
            {
                validator.DoValidate(objectToValidate, currentTarget, key, validationResults);
            }
        }
    }

    /// <summary>
    /// Rule: the value is a string whose length lies within the bounds (inclusive).
    /// </summary>
    public sealed class StringLengthValidatorAttribute : ValidatorAttribute
    {
        private readonly int lowerBound;
        private readonly int upperBound;

        public StringLengthValidatorAttribute(int lowerBound, int upperBound)
        {
            this.lowerBound = lowerBound;
            this.upperBound = upperBound;
        }

        protected override Validator DoCreateValidator(Type targetType)
        {
            return new StringLengthValidator(this);
        }

        private sealed class StringLengthValidator : Validator
        {
            private readonly StringLengthValidatorAttribute rule;

            public StringLengthValidator(StringLengthValidatorAttribute rule)
            {
                this.rule = rule;
            }

            public override void DoValidate(object objectToValidate, object currentTarget, string key, ValidationResults validationResults)
            {
                string text = objectToValidate as string;
                if (text == null || text.Length < this.rule.lowerBound || text.Length > this.rule.upperBound)
                {
                    validationResults.AddResult(new ValidationResult(new BoundsMessage(this.rule), currentTarget, key, null));
                }
            }
        }

        private sealed class BoundsMessage : RalsatraMessageBase
        {
            private readonly StringLengthValidatorAttribute rule;

            public BoundsMessage(StringLengthValidatorAttribute rule)
            {
                this.rule = rule;
            }

            public override string ToString(CultureInfo culture)
            {
                return StringFormatter.Format(culture, "The length of the value must lie between {0} and {1}.", this.rule.lowerBound, this.rule.upperBound);
            }
        }
    }
}
