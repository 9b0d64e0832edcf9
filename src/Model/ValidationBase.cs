#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Ralsatra.ApplicationFramework.Foundation.Localization;
using System.Collections;
using Ralsatra.ApplicationFramework.Foundation.Logging;
namespace Ralsatra.ApplicationFramework.Foundation.Model
{
    /// <summary>
    /// Base class that can validate itself.
    /// </summary>
    [Serializable]
#pragma warning disable CS0659 // Type overrides Object.Equals(object o) but does not override Object.GetHashCode()
#pragma warning disable CS0661 // Type defines operator == or operator != but does not override Object.GetHashCode()
    public abstract class ValidationBase : PropertyChangedBase, IDataErrorInfo
#pragma warning restore CS0661 // Type defines operator == or operator != but does not override Object.GetHashCode()
#pragma warning restore CS0659 // Type overrides Object.Equals(object o) but does not override Object.GetHashCode()
    {
        #region Delegates / Events

        #endregion

        #region Constants / Statics

        #endregion

        #region Private Fields
        /// <summary>
        /// External validation results
        /// </summary>
        [NonSerialized]
        private Dictionary<string, ValidationResults> externalValidationResults;

        /// <summary>
        /// We need to memorize the properties that were invalid before to definitely reset the control validation.
        /// Updating the gui only, if a previous invalid state is gone is not enough - because some previously not validated
        /// controls could still exist.
        /// </summary>
        [NonSerialized]
        private List<string> previousPropertiesInErrorState;

        /// <summary>
        /// Flag that indicates that previously invalid properties are reset.
        /// This prevents executing the whole validation process for every overdewritten property.
        /// This is also necessary because resetting properties might lead to a reentrancy situation.
        /// </summary>
        [NonSerialized]
        private bool isResettingValidation;

        /// <summary>
        /// Flag to identify, that another Validation is already ongoing.
        /// </summary>
        [NonSerialized]
        private bool isCrossValidating;
        #endregion

        #region Properties
        private Dictionary<string, ValidationResults> ExternalValidationResults
        {
            get
            {
                // The field is not serialized and is null after deserialization. It is created
                // here on first use.
                if( externalValidationResults == null )
                {
                    externalValidationResults = new Dictionary<string, ValidationResults>();
                }

                return externalValidationResults;
            }
        }

        /// <summary>
        /// Gets or sets the list of properties that were in an invalid state before last validation.
        /// </summary>
        /// <value>
        /// The list of properties that were in an invalid state before last validation.
        /// </value>
        private List<string> PreviousPropertiesInErrorState
        {
            get
            {
                // The field is created on first use for the same reason, since it is not
                // serialized.
                if( previousPropertiesInErrorState == null )
                {
                    previousPropertiesInErrorState = new List<string>();
                }

                return previousPropertiesInErrorState;
            }
        }
        #endregion

        #region Constructor + Destructor

        #endregion

        #region Public methods

        /// <summary>
        /// Creates a validator instance and executes the validation, if validation is active.
        /// To check if this instance is valid after validation <see cref="IsValid"/> and 
        /// <see cref="IsValidationActive"/> shoud be used.
        /// </summary>
        /// <returns>
        /// the current validation results;
        /// null if no validation is active
        /// </returns>
        /// <seealso cref="GetValidator"/>
        public ValidationResults Validate()
        {
            if (this.IsValidationActive())
            {
                // Complex validation adds to the same collection, which already contains the rule
                // and external results.
                ValidationResults results = this.SimpleValidation();
                this.ComplexValidation(results);

                return results;
            }
            
            // Callers must handle null. IsValid returns true instead of calling this when
            // validation is inactive.
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether validation is active for this instance and if it is valid when validating.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is valid; otherwise, <c>false</c> . If no validation active <c>true</c> is returned.
        /// </value>
        public bool IsValid()
        {
            if (this.IsValidationActive())
            {
                var validationResults = this.Validate();
                // Any result, including external ones, makes the instance invalid.
                return validationResults.Count == 0;
            }

            return true;
        }
        
        /// <summary>
        /// Registers a set of external validations for a specific caller/instance handling the provided results.
        /// This is useful for instance when we are using a DataGrid and we want to set
        /// the results returned by the validation of the current inten being edited.
        /// 
        /// NOTE: for now we are using as Key for the dictionary the FullName of the Type because
        /// I can not find a better way to handle a situation where the container WILL BE the output
        /// of a generic collection ( like the DataGrid ) and we have to cast it to the proper type for the
        /// specific item being edited.
        /// If the source is null the method does nothing. If the validations are empty/null a validation with the same type
        /// will be removed.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="results">The results.</param>
        /// <remarks>
        /// Callers must call it with a null results to cancel any existing record of it
        /// as this is not done automatically.
        /// </remarks>
        public void SetExternalValidationResult(object source, ValidationResults results)
        {
            // To facilitate deltas logging, but also meaningful Error messages, the source is required.
            // Since no known usage with null is there, I'll just silently ignore it and return.
            if (source != null)
            {
                // Results are stored per source type, not per instance. A second source of the
                // same type replaces the results of the first.
                string typeKey = source.GetType().FullName;
                
                // Null or empty results remove the entry stored for this type, if there is one.
                if (results != null && results.Count > 0)
                {
                    bool hasChanged = false;

                    if (ExternalValidationResults.ContainsKey(typeKey))
                    {
                        // Check to see if the validations are different from the current app.
                        if (ExternalValidationResults[typeKey].Count == results.Count)
                        {
                            List<ValidationResult> unmatchedResults = results.ToList();
                            foreach (ValidationResult old in ExternalValidationResults[typeKey])
                            {
                                bool found = false;

                                foreach (ValidationResult newResult in unmatchedResults)
                                {
                                    // Two results are equal only if Key, Tag and Message match as
                                    // strings and Target is the same reference. With equal counts,
                                    // every stored result must find an equal new one. A new result
                                    // is matched once only, so stored {A, A} and new {A, B}
                                    // differ.
                                    if (string.Equals(old.Key, newResult.Key) &&
                                        string.Equals(old.Tag, newResult.Tag) &&
                                        string.Equals(old.Message, newResult.Message) &&
                                        old.Target == newResult.Target)
                                    {
                                        found = true;
                                        unmatchedResults.Remove(newResult);
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    hasChanged = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            hasChanged = true;
                        }
                    }
                    else
                    {
                        hasChanged = true;
                    }

                    if (hasChanged)
                    {
                        ExternalValidationResults.TryGetValue(typeKey, out ValidationResults legacyResults);
                        // The given collection object is stored, so later changes the caller makes
                        // to it show up in the next validation.
                        ExternalValidationResults[typeKey] = results;

                        // Each keyed result raises a change for its property, so bound controls
                        // read the indexer again and pick up the new messages. Properties that
                        // only the replaced results named are raised too, so their old errors go.
                        IEnumerable<ValidationResult> replacedResults = legacyResults == null ? Enumerable.Empty<ValidationResult>() : legacyResults.Where(legacy => results.All(result => result.Key != legacy.Key));
                        foreach (var validation in results.Concat(replacedResults))
                        {
                            if(string.IsNullOrEmpty(validation.Key) == false)
                            {
                            OnPropertyChanged(validation.Key);
                            }
                        }
                    }
                }
                else if (ExternalValidationResults.ContainsKey(typeKey))
                {
                    // If we have set results before for this specific FullName and now it is gone indicates this object is now valid.
                    ValidationResults legacyResults = ExternalValidationResults[typeKey];
                    // The entry is removed before notifying, so the indexer reads triggered by
                    // these notifications no longer see the old results.
                    ExternalValidationResults.Remove(typeKey);
                    foreach (var validation in legacyResults)
                    {
                        if (string.IsNullOrEmpty(validation.Key) == false)
                        {
                            OnPropertyChanged(validation.Key);
                        }
                    }

                    if (legacyResults.Count > 0)
                    {
                        // An empty property name signals that all properties may have changed, so
                        // bindings also refresh Error and controls without a keyed result.
                        this.OnPropertyChanged(string.Empty);   
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether validation is active for this instance.
        /// </summary>
        /// <returns>true if validation is active</returns>
        /// <remarks>
        /// For internal use only. Use <see cref="IsValid()"/> instead.
        /// </remarks>
        protected virtual bool IsValidationActive()
        {
            // Derived classes override this to turn off validation. Validate, IsValid, Error and
            // the indexer then report no errors.
            return true;
        }

        /// <summary>
        /// Runs complex validation and adds validation results if
        /// complex validation fails.
        /// </summary>
        /// <param name="results">results for adding more results</param>
        protected virtual void ComplexValidation(ValidationResults results)
        {
        }

        /// <summary>
        /// Resets the properties that are invalid before, but not any longer
        /// in the UI.
        /// </summary>
        /// <param name="results">resulst of the simple validation</param>
        private void ResetPropertiesThatAreNoLongerInvalid(ValidationResults results)
        {
            foreach (string propertyName in this.PreviousPropertiesInErrorState)
            {
                // A match means the property still has an error. Only properties with no remaining
                // result are notified, so their controls can drop the old error.
                bool isValid = results.Any(r => r.Key == propertyName);
                if (!isValid)
                {
                    // While this flag is set the indexer returns null for every property, so the
                    // notified control reads an empty message. It also stops the notification from
                    // starting a new validation pass inside this loop.
                    this.isResettingValidation = true;
                    this.OnPropertyChanged(propertyName);
                    this.isResettingValidation = false;
                }
            }

            // The remembered set becomes the keys of the current results. Keys with several
            // results appear once per result, and null keys are kept, matching no property name.
            this.previousPropertiesInErrorState = results.Select(result => result.Key).ToList();
        }

        /// <summary>
        /// Updates the validations on other properties.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="propertyName">Name of the property.</param>
        private void UpdateValidationsOnOtherProperties(ValidationResults results, string propertyName)
        {
            // Results on the property being read are left out. Its own message is returned to the
            // caller rather than announced.
            IEnumerable<ValidationResult> validationsOnOtherProperties = results.Where(result => result.Key != propertyName);

            // prevent recursive
            this.isCrossValidating = true;
            // The flag is set before this loop, so indexer reads triggered by these notifications
            // do not reset or notify other properties again. This prevents endless mutual
            // notification.
            foreach (ValidationResult result in validationsOnOtherProperties)
            {
                // Only keys accepted by IsDefinedPropertyName are notified. Other keys, including
                // null or class-level ones, are skipped.
                if (IsDefinedPropertyName(result.Key))
                {
                    this.OnPropertyChanged(result.Key);
                }
            }

            // The flag is reset only after the loop. If a handler throws, it stays set.
            this.isCrossValidating = false;
        }

        /// <summary>
        /// Builds a validation message for a specific property.
        /// </summary>
        /// <param name="results">validation results</param>
        /// <param name="propertyName">property name</param>
        /// <returns>formated validation message</returns>
        private static string BuildValidationMessage(ValidationResults results, string propertyName)
        {
            string message = null;

            // Only results keyed exactly to this property count. Class-level results with a null
            // key never appear in a property message.
            IEnumerable<string> relevantMessages = results
            .Where(result => result.Key == propertyName)
            .Select(result => result.LazyResolvedMessage.ToStringUI());

            if (relevantMessages.Count() > 0)
            {
                // Several messages for one property are joined into one text, one per line, for
                // example "Required" and "Too long" become two lines.
                message = string.Join(Environment.NewLine, relevantMessages);
            }

            // Null when the property has no result, which the binding treats as no error.
            return message;
        }

        /// <summary>
        /// Validates validateable attributes on
        /// this and on its children without complex validation.
        /// </summary>
        /// <returns>validation results</returns>
        private ValidationResults SimpleValidation()
        {
            var validator = this.GetValidator();
            // The validator runs on the runtime type, so rules declared on derived classes are
            // included.
            var results = validator.Validate(this);

            // Add all External Validation Results for this instance to the collection.
            // This will be used to display the results in the UI.
            foreach (ValidationResults legacyResults in ExternalValidationResults.Values)
            {
                // I'm not using an AddRange because if we use an external validation of type A
                // and a validation on this object of the same Type, the external validation could potentially overwrite
                // the results of the validation done on this object, so it is better to always call add.
                results.AddAllResults(legacyResults);
            }
            
            return results;
        }

        /// <summary>
        /// Gets the validator used for simple validation of this instance.
        /// If simple validation is active.
        /// If you need to perform simple validation manually, create validator using this method and then
        /// call Validator.Validate( instanceThatInheritsValidablaInformalObject ) method. Validator instances are light and easy to create.
        /// </summary>
        /// <returns>validator used for simple validation of this instance</returns>
        [SuppressMessage(
        "Microsoft.Design",
        "CA1024",
        Justification = "OL: An explicit getter is meant here.")]
        protected virtual Validator GetValidator()
        {
            var topLevelObject = this.GetType();
            return ValidationFactory.CreateValidator(topLevelObject);
        }

        /// <summary>
        /// Uses simple validation and returns validation message.
        /// </summary>
        /// <returns>Validation message.</returns>
        private string BuildValidationMessageText()
        {
            if (this.IsValidationActive())
            {
                var results = this.SimpleValidation();

                return this.BuildValidationMessageText(results);
            }

            return null;
        }

        /// <summary>
        /// Joins the messages of every <see cref="ValidationResult"/> in results
        /// </summary>
        /// <param name="results">specifies a set of 'ValidationResult' objects</param>
        /// <returns>Validation message.</returns>
        private string BuildValidationMessageText(ValidationResults results)
        {
            string validationMessage = null;

            // IsValid is false as soon as the collection holds any result. Then all messages,
            // keyed or not, are joined line by line.
            if (!results.IsValid)
            {
                IEnumerable<string> validationMessages = results.Select(result => result.LazyResolvedMessage.ToStringUI());
                validationMessage = string.Join(Environment.NewLine, validationMessages);
            }
                        
            // Null means no error for Error bindings.
            return validationMessage;
        }

        /// <summary>
        /// Uses simple validation for specific property and returns validation message.
        /// </summary>
        /// <param name="propertyName">name of the validated property</param>
        /// <param name="performCrossValidation">
        /// if false, only the validations for this specific propertyName are performed.
        /// if true, also the properties with cross validations (ValidateAs...) are validated
        /// </param>
        /// <returns>Validation message for a property</returns>
        private string BuildValidationMessageForProperty(string propertyName, bool performCrossValidation)
        {
            var results = default(ValidationResults);
            // When validation is inactive, no validation runs and no notifications are raised.
            if (!this.IsValidationActive())
            {
                return null;
            }

            // cause of empty validation messages as a result of Cross-Validations
            if (this.isResettingValidation)
            {
                return null;
            }

            // A full validation runs for every property read. Message building then filters the
            // results to this property.
            results = this.SimpleValidation();

            string propertyValidationMessage = null;

            // validate all properties, that are depending on wrong properties
            if (!this.isCrossValidating && performCrossValidation)
            {
                this.ResetPropertiesThatAreNoLongerInvalid(results);
            }

            if (!results.IsValid)
            {
                // validate all properties, that are depending on wrong properties
                if (!this.isCrossValidating && performCrossValidation)
                {
                    this.UpdateValidationsOnOtherProperties(results, propertyName);
                }

                propertyValidationMessage = BuildValidationMessage(results, propertyName);
            }

            // only used by customer
            if (!this.isCrossValidating)
            {
                this.BuildValidationMessageText(results);
            }

            return propertyValidationMessage;
        }

        #endregion

        #region Properties

        #endregion

        #region Overrides
        /// <summary>
        /// Returns null once no validation active, otherwise builds errors string representation
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Error
        {
            get
            {
                // This runs a full simple validation on each read, without complex validation.
                return this.BuildValidationMessageText();
            }
        }

        /// <summary>
        /// WARNING: This indexer must not produce a stack overflow because
        /// the methods that are called out of the indexer call other indexers.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>null if once no validation active, otherwise erros string representation</returns>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string this[string columnName]
        {
            get
            {
                // The indexer always passes false, so reading it never resets or notifies other
                // properties. This keeps nested indexer reads from recursing.
                return this.BuildValidationMessageForProperty(columnName, false);
            }
        }
        #endregion
    }
}
