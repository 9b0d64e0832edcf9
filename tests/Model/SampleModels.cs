/*
 * Sample model types built on the library's model and transfer base classes, for the validation
 * and cloning tests. Sample has a length rule on Name, a complex rule that can be switched on,
 * several collection properties and a persistence-specific Revision. It also makes the base
 * class's protected cloning, subscription and property-name helpers public. Each With class holds
 * one property of a stack, queue, interface or bit-array type. Tray is a collection with its own
 * properties, and ListCodec exposes the base class's list string helpers. The two transfer types
 * point their Title at a Sample property for validation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Ralsatra.ApplicationFramework.Foundation.Model;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Foundation.Utility;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Model
{
    /// <summary>
    /// Model classes written as a user of the library writes them.
    /// </summary>
    [Serializable]
    public class Sample : ObjectModelBase
    {
        private string name;
        private Sample child;

        /// <summary>
        /// Every collection starts empty rather than null, Wells as a zero-length array. Revision
        /// starts at -1 rather than the int default of 0.
        /// </summary>
        public Sample()
        {
            this.Tags = new List<string>();
            this.Labels = new Dictionary<string, string>();
            this.Counts = new Dictionary<string, int>();
            this.Parts = new Dictionary<string, Sample>();
            this.Items = new ObservableCollection<Sample>();
            this.Wells = new int[0];
            this.Revision = -1;
        }

        /// <summary>
        /// A Name of 1 to 5 characters passes; ValidationTests expects the failure under the key
        /// Name.
        /// </summary>
        [StringLengthValidator(1, 5)]
        public string Name
        {
            get { return this.name; }
            // The field is stored before the notification, so handlers that read Name see the new
            // value.
            set { this.name = value; this.OnPropertyChanged(nameof(this.Name)); }
        }

        public double Volume { get; set; }

        public List<string> Tags { get; private set; }

        public int[] Wells { get; set; }

        public Dictionary<string, string> Labels { get; private set; }

        /// <summary>
        /// Unlike the other dictionaries, Counts has a public setter and is typed as the interface,
        /// so a test can replace it or set it to null.
        /// </summary>
        public IDictionary<string, int> Counts { get; set; }

        public Dictionary<string, Sample> Parts { get; private set; }

        public Sample Child
        {
            get { return this.child; }
            set { this.child = value; this.OnPropertyChanged(nameof(this.Child)); }
        }

        public ObservableCollection<Sample> Items { get; private set; }

        [PersistenceSpecific]
        public int Revision { get; set; }

        public bool ComplexRuleBroken { get; set; }

        /// <summary>
        /// Defaults to true; IsValidationActive returns it, and ValidationTests shows that false
        /// makes Validate return null and IsValid true even with a too-long Name.
        /// </summary>
        public bool ValidationActive { get; set; } = true;

        /// <summary>
        /// Casts the base Clone result back to Sample; the cast throws InvalidCastException if the
        /// base returns another type.
        /// </summary>
        public Sample Copy()
        {
            return (Sample)this.Clone();
        }

        public Sample CopyWithoutPersistenceInformation()
        {
            return (Sample)this.CloneWithoutPersistenceInformation();
        }

        public void DropPropertyChangedSubscribers()
        {
            this.RemovePropertyChangedSubscription();
        }

        public bool HasProperty(string propertyName)
        {
            return this.IsDefinedPropertyName(propertyName);
        }

        protected override bool IsValidationActive()
        {
            return this.ValidationActive;
        }

        /// <summary>
        /// Adds one result only when ComplexRuleBroken is set, with this object as target and keyed
        /// Volume. Together with the Name rule, this gives the two results ValidationTests expects,
        /// Name first and Volume second.
        /// </summary>
        protected override void ComplexValidation(ValidationResults results)
        {
            if (this.ComplexRuleBroken)
            {
                results.AddResult(new ValidationResult(new RalsatraMessage(LogMessages.MessageKeys.Session_InformationString, "complex", 1), this, "Volume", null));
            }
        }
    }

    [Serializable]
    public class WithStack : ObjectModelBase
    {
        public Stack Pending { get; set; } = new Stack();

        public object Copy()
        {
            // Returns object, so a caller casts the copy itself; WithQueue and WithInterface do
            // the same.
            return this.CloneWithoutPersistenceInformation();
        }
    }

    [Serializable]
    public class WithQueue : ObjectModelBase
    {
        public Queue Pending { get; set; } = new Queue();

        public object Copy()
        {
            return this.CloneWithoutPersistenceInformation();
        }
    }

    [Serializable]
    public class WithInterface : ObjectModelBase
    {
        /// <summary>
        /// The interface-typed property holds a boxed int 1 until it is set.
        /// </summary>
        public IComparable Key { get; set; } = 1;

        public object Copy()
        {
            return this.CloneWithoutPersistenceInformation();
        }
    }

    [Serializable]
    public class WithGenericStackAndQueue : ObjectModelBase
    {
        public Stack<int> Pending { get; set; } = new Stack<int>();

        public Queue<int> Waiting { get; set; } = new Queue<int>();
    }

    /// <summary>
    /// A collection with observable properties of its own, one named as the start of the other.
    /// </summary>
    public class Tray : ObservableCollection<Sample>
    {
        public Sample Label { get; set; } = new Sample();

        public Sample LabelCopy { get; set; } = new Sample();

        /// <summary>
        /// A PropertyChangedEventArgs with a null name is the standard signal that all properties
        /// of the object changed.
        /// </summary>
        public void RaiseAllPropertiesChanged()
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(null));
        }
    }

    [Serializable]
    public class WithBitArray : ObjectModelBase
    {
        /// <summary>
        /// Four bits, all false, as the BitArray(int) constructor creates them.
        /// </summary>
        public BitArray Flags { get; set; } = new BitArray(4);
    }

    /// <summary>
    /// Exposes the protected list string helpers.
    /// </summary>
    [Serializable]
    public class ListCodec : ObjectModelBase
    {
        /// <summary>
        /// The builders are static, so these wrappers need no instance; the parsers below are
        /// instance methods that fill a list passed to them.
        /// </summary>
        public static string Ints(List<int> list) => BuildStringFromIntList(list);

        public static string Longs(List<long> list) => BuildStringFromLongList(list);

        public static string CsvInts(List<int> list) => BuildCsvStringFromIntList(list);

        public static string Bools(List<bool> list) => BuildStringFromBoolList(list);

        public List<int> ParseInts(string text) => this.Parse<int>(text, this.ParseStringToIntList);

        public List<long> ParseLongs(string text) => this.Parse<long>(text, this.ParseStringToLongList);

        public List<int> ParseCsvInts(string text) => this.Parse<int>(text, this.ParseCsvStringToIntList);

        public List<bool> ParseBools(string text) => this.Parse<bool>(text, this.ParseStringToBoolList);

        /// <summary>
        /// Creates an empty list, lets the base parser fill it in place and returns it, so each
        /// call starts from an empty list.
        /// </summary>
        private List<T> Parse<T>(string text, Action<List<T>, string> parse)
        {
            var list = new List<T>();
            parse(list, text);
            return list;
        }
    }

    [Serializable]
    public class SampleTransfer : TransferObjectBase
    {
        /// <summary>
        /// Title borrows the rules of Sample.Name, so a Title of 1 to 5 characters passes.
        /// </summary>
        [ValidationReference(typeof(Sample), "Name")]
        public string Title { get; set; }
    }

    [Serializable]
    public class BrokenTransfer : TransferObjectBase
    {
        /// <summary>
        /// Names a property Sample does not define; validating this type throws
        /// InvalidOperationException, as AReferenceToAMissingPropertyIsRefused checks.
        /// </summary>
        [ValidationReference(typeof(Sample), "Missing")]
        public string Title { get; set; }
    }
}
