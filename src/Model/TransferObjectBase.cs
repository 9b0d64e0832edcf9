using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Foundation.Utility;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Model
{
	/// <summary>
	/// Base class for model classes that only serve as a means of informatin transfer. Cannot be endpoints of own contracts, and can't be referenced
	/// from within endpoint models. Can't contain other transfer objects or endpoints.
	/// Typically uses custom validation properties (known types but no endpoints). Has no ID property.
	/// </summary>
	[Serializable]
	public abstract class TransferObjectBase : CloneBase
		{
		/// <summary>
		/// Pairs each property of this object that carries a ValidationReferenceAttribute with the
		/// model property whose rules apply to it. It is built once per instance.
		/// </summary>
		private IList<Tuple<PropertyInfo, PropertyInfo>> propertiesToValidate;

		/// <summary>
		/// Class constructor to provide a means of creating a new object without any subsequent object initializing required for this model.
		/// </summary>
		protected TransferObjectBase()
			{
			}

		private IList<Tuple<PropertyInfo, PropertyInfo>> PropertiesToValidate
			{
			get
				{
				if (propertiesToValidate == null)
					{
					// The list is kept only once it is complete, so a failed attempt is repeated.
					List<Tuple<PropertyInfo, PropertyInfo>> pairs = new List<Tuple<PropertyInfo, PropertyInfo>>();
					Type t = GetType();
					PropertyInfo[] properties = t.GetProperties();
					foreach (PropertyInfo p in properties)
					{
					// Inherited attributes count. When several are present, only the first is
					// used.
					object[] customAttributes = p.GetCustomAttributes(typeof (ValidationReferenceAttribute), true);
					if (customAttributes.Length != 0)
						{
						ValidationReferenceAttribute validationReferenceAttribute = (ValidationReferenceAttribute) customAttributes[0];
						Type referencedObjectType = validationReferenceAttribute.ValidationReferenceType;
						// A referenced property name that is not found throws on the first access
						// and names both the property and the referenced type.
						PropertyInfo referencedProperty = referencedObjectType.GetProperty(validationReferenceAttribute.ReferencedProperty);
						if (referencedProperty == null)
							throw new InvalidOperationException(StringFormatter.Format(CultureInfo.InvariantCulture, TechnicalMessages.TransferObjectBase_CreateReferenceValidatorFailed, validationReferenceAttribute.ReferencedProperty, referencedObjectType.FullName));
						else 
							pairs.Add(new Tuple<PropertyInfo, PropertyInfo>(p, referencedProperty)); 
						}
					}
					propertiesToValidate = pairs;
					}
				return propertiesToValidate;
				}
			}

		/// <summary>
		/// Overrides the method for building a CompositeValidator for validation of a Model instance so that all ValidationReferenceAttributes are being used.
		/// </summary>
		/// <returns>A <see cref="CompositeValidator" /> for validation of a Model instance.</returns>
		protected override Validator GetValidator()
			{
			List<Validator> validators = new List<Validator>();
            // This object's own rules stay. The AndCompositeValidator requires every validator in
            // the list to pass.
            validators.Add(base.GetValidator());

			// Rules come from the model property in Item2. The value is read from this object's
			// Item1 when validation runs, so changes made after this call are seen.
			foreach ( Tuple<PropertyInfo, PropertyInfo> pair in this.PropertiesToValidate )
                {
				// Special MemberValueAccessBuilder to access a given source object's property TRANSFERRED to validate rather than the one containing the annotation
				var validator = PropertyValidationFactory.GetPropertyValidator(
					pair.Item2.ReflectedType,
					pair.Item2,
					string.Empty,
					ValidationSpecificationSource.All,
					new FixedPropertyMemberValueAccessBuilder(pair.Item2, () => pair.Item1.GetValue(this, null)));
				validators.Add(validator);
				}

			return new AndCompositeValidator(validators.ToArray());
            }

		/// <summary>
		/// Supports only the referenced property. Any field, method or other property throws
		/// NotSupportedException, so the referenced rules cannot read other members.
		/// </summary>
		private class FixedPropertyMemberValueAccessBuilder : MemberValueAccessBuilder
			{
			private readonly PropertyInfo _property;

			private readonly Func<object> _valueAccess;

			public FixedPropertyMemberValueAccessBuilder(PropertyInfo property, Func<object> valueAccess)
				{
				_property = property;
				_valueAccess = valueAccess;
				}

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
				if (_property == propertyInfo)
					return new ExternalValueValueAccess(_valueAccess);
				throw new NotSupportedException();
				}
			}

		private class ExternalValueValueAccess : ValueAccess
			{
			private readonly Func<object> _valueAccess;

			public ExternalValueValueAccess(Func<object> valueAccess)
				{
				_valueAccess = valueAccess;
				}

			/// <summary>
			/// The source argument is ignored and access always reports success. Exceptions from
			/// the property getter propagate.
			/// </summary>
			public override bool GetValue(object source, out object value, out string valueAccessFailureMessage)
				{
				value = _valueAccess();
				valueAccessFailureMessage = null;
				return true;
				}

			public override string Key
				{
				get { return string.Empty; }
				}
		    }
        }
	}
