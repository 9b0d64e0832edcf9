/*
 * Tests of validation on model and transfer objects. They cover rule and complex results from
 * Validate, the error text read through Error and the indexer, external results attached per
 * source object, validation switched off, and transfer objects validated through a referenced
 * model property. Each test builds its own Sample or transfer object, so no state is shared
 * between tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Internationalization;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Model
{
    public class ValidationTests
    {
        /// <summary>
        /// The Name length rule's message, compared word for word with what Validate, Error and the
        /// indexer return.
        /// </summary>
        private const string LengthMessage = "The length of the value must lie between 1 and 5.";

        /// <summary>
        /// Builds a set of one result with no target, keyed by the given property name; the
        /// assertions below show its message rendered as [text:&lt;2&gt;]. for the given text.
        /// </summary>
        internal static ValidationResults External(string key, string text)
        {
            var results = new ValidationResults();
            results.AddResult(new ValidationResult(new RalsatraMessage(LogMessages.MessageKeys.Session_InformationString, text, 2), null, key, null));
            return results;
        }

        [Fact]
        public void ValidateReportsTheRuleAndComplexResultsUntilTheValuesAreRight()
        {
            var sample = new Sample { Name = "far too long", ComplexRuleBroken = true };

            ValidationResults results = sample.Validate();

            // The attribute rule's result comes before the one from ComplexValidation.
            Assert.Equal(new[] { "Name", "Volume" }, results.Select(r => r.Key).ToArray());
            Assert.Equal(new[] { LengthMessage, "[complex:<1>]." }, results.Select(r => r.Message).ToArray());
            Assert.False(sample.IsValid());
            // Error and the indexer carry only the Name message although Validate also reported a
            // Volume result; sample["Volume"] stays null.
            Assert.Equal(LengthMessage, sample.Error);
            Assert.Equal(LengthMessage, sample["Name"]);
            Assert.Null(sample["Volume"]);

            sample.Name = "ok";
            sample.ComplexRuleBroken = false;
            // IsValid checks the current values on each call, so fixing both values makes it true
            // without calling Validate again.
            Assert.True(sample.IsValid());
            Assert.Null(sample.Error);
            Assert.Null(sample["Name"]);
        }

        [Fact]
        public void ExternalResultsAreAddedPerSourceAndRemovedAgain()
        {
            var sample = new Sample { Name = "ok" };
            var changed = new List<string>();
            sample.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Attaching results raises PropertyChanged for the key they carry, here Volume, and
            // the message then shows through both the indexer and Error.
            sample.SetExternalValidationResult(this, External("Volume", "too much"));

            Assert.Equal(new[] { "Volume" }, changed.ToArray());
            Assert.False(sample.IsValid());
            Assert.Equal("[too much:<2>].", sample["Volume"]);
            Assert.Equal("[too much:<2>].", sample.Error);

            sample.SetExternalValidationResult(new object(), External("Name", "taken"));
            // Results from two source objects are kept apart, and Error joins their messages with
            // a newline.
            Assert.Equal("[too much:<2>]." + Environment.NewLine + "[taken:<2>].", sample.Error);

            changed.Clear();
            sample.SetExternalValidationResult(this, null);
            // Removing one source's results with null raises the removed key and then an empty
            // name, the signal for all properties; the other source's results stay.
            Assert.Equal(new[] { "Volume", string.Empty }, changed.ToArray());
            Assert.Null(sample["Volume"]);
            Assert.Equal("[taken:<2>].", sample.Error);
        }

        [Fact]
        public void ReplacingExternalResultsRaisesThePropertiesOfTheOldAndTheNewResults()
        {
            var sample = new Sample { Name = "ok" };
            sample.SetExternalValidationResult(this, External("Volume", "too much"));
            var changed = new List<string>();
            sample.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Replacing the results of the same source raises the new key, then the old one, and
            // drops the old Volume result.
            sample.SetExternalValidationResult(this, External("Name", "taken"));

            Assert.Equal(new[] { "Name", "Volume" }, changed.ToArray());
            Assert.Null(sample["Volume"]);
        }

        [Fact]
        public void InactiveValidationReportsValid()
        {
            var sample = new Sample { Name = "far too long", ValidationActive = false };

            // With validation off, Validate returns null rather than an empty set.
            Assert.Null(sample.Validate());
            Assert.True(sample.IsValid());
            Assert.Null(sample.Error);
            Assert.Null(sample["Name"]);
        }

        [Fact]
        public void ATransferObjectIsValidatedByTheReferencedPropertysRules()
        {
            var transfer = new SampleTransfer { Title = "far too long" };

            // Assert.Single fails unless there is exactly one result, the Name length rule applied
            // to Title.
            ValidationResult result = Assert.Single(transfer.Validate());
            Assert.Equal(LengthMessage, result.Message);

            transfer.Title = "ok";
            Assert.True(transfer.IsValid());
        }

        [Fact]
        public void AReferenceToAMissingPropertyIsRefused()
        {
            var exception = Assert.Throws<InvalidOperationException>(() => new BrokenTransfer().Validate());

            // The expected text is the resource format filled with the missing property name and
            // the full name of Sample, using the invariant culture.
            Assert.Equal(string.Format(CultureInfo.InvariantCulture, TechnicalMessages.TransferObjectBase_CreateReferenceValidatorFailed, "Missing", typeof(Sample).FullName), exception.Message);
        }
    }
}
