/*
 * Checks deep copying and deep comparison of the test model Sample. Copy keeps every value,
 * including Id and Revision. CopyWithoutPersistenceInformation resets Id and Revision throughout
 * the object graph and copies everything else. Properties of a type with no cloning rule are
 * refused with a formatted message, and DeepEquals compares properties, list items, dictionary
 * keys and nested objects. The last tests cover ListCodec's conversions between lists and strings
 * and the messages its parsers raise. Format fills each expected resource message using the
 * invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Model
{
    public class CloneBaseTests
    {
        private static Sample CreateSample()
        {
            // The graph holds scalars, an array, a list, two dictionaries of plain values, a
            // dictionary of model objects and a nested child, so every kind is covered by the
            // copy.
            var sample = new Sample { Id = 12, Name = "S1", Volume = 2.5, Wells = new[] { 1, 2, 3 }, Revision = 9 };
            sample.Tags.Add("frozen");
            sample.Labels["color"] = "red";
            sample.Counts["runs"] = 3;
            sample.Parts["lid"] = new Sample { Id = 14, Name = "L1" };
            sample.Child = new Sample { Id = 13, Name = "C1" };
            sample.Child.Tags.Add("child-tag");
            return sample;
        }

        [Fact]
        public void CloneGivesAnEqualDeepCopyWithEverything()
        {
            Sample sample = CreateSample();

            Sample copy = sample.Copy();

            // DeepEquals holds, while nested objects and dictionaries are new instances rather
            // than shared references.
            Assert.True(copy.DeepEquals(sample));
            Assert.Equal(12, copy.Id);
            Assert.Equal(9, copy.Revision);
            Assert.NotSame(sample.Child, copy.Child);
            Assert.Equal(13, copy.Child.Id);
            Assert.Equal(14, copy.Parts["lid"].Id);
            Assert.NotSame(sample.Labels, copy.Labels);
            Assert.Equal("red", copy.Labels["color"]);
        }

        [Fact]
        public void CloneWithoutPersistenceInformationCopiesDeeplyWithoutIdAndPersistenceSpecificValues()
        {
            Sample sample = CreateSample();

            Sample copy = sample.CopyWithoutPersistenceInformation();

            // Id becomes 0 and Revision becomes -1 at every level, including the child and the
            // dictionary values.
            Assert.Equal(0, copy.Id);
            Assert.Equal(0, copy.Child.Id);
            Assert.Equal(-1, copy.Revision);
            Assert.Equal("S1", copy.Name);
            Assert.Equal(2.5, copy.Volume);
            Assert.NotSame(sample.Tags, copy.Tags);
            Assert.Equal(sample.Tags, copy.Tags);
            Assert.NotSame(sample.Wells, copy.Wells);
            Assert.Equal(sample.Wells, copy.Wells);
            Assert.NotSame(sample.Child, copy.Child);
            Assert.Equal(new[] { "child-tag" }, copy.Child.Tags);
            Assert.NotSame(sample.Labels, copy.Labels);
            Assert.Equal("red", copy.Labels["color"]);
            Assert.Equal(3, copy.Counts["runs"]);
            Assert.NotSame(sample.Counts, copy.Counts);
            Assert.NotSame(sample.Parts["lid"], copy.Parts["lid"]);
            Assert.Equal("L1", copy.Parts["lid"].Name);
            Assert.Equal(0, copy.Parts["lid"].Id);
            // Restoring the two Ids is enough for DeepEquals to hold again, even though Revision
            // still differs (-1 against 9).
            copy.Id = sample.Id;
            copy.Child.Id = sample.Child.Id;
            Assert.True(copy.DeepEquals(sample));
        }

        [Fact]
        public void UnsupportedPropertyTypesAreRefused()
        {
            // The non-generic Stack, the non-generic Queue and an IComparable-typed property have
            // no cloning rule, so Copy throws with the type names in the message.
            var stack = Assert.Throws<InvalidOperationException>(() => new WithStack().Copy());
            Assert.Equal(Format(TechnicalMessages.CloneBase_CloneByReflection_StackCloneNotSupported_Exception, typeof(System.Collections.Stack).FullName), stack.Message);

            var queue = Assert.Throws<InvalidOperationException>(() => new WithQueue().Copy());
            Assert.Equal(Format(TechnicalMessages.CloneBase_CloneByReflection_CloningOfQueue_NotSupported_Exception, typeof(WithQueue).FullName, typeof(System.Collections.Queue).FullName), queue.Message);

            var unknown = Assert.Throws<InvalidOperationException>(() => new WithInterface().Copy());
            Assert.Equal(Format(TechnicalMessages.CloneBase_CloneByReflection_CloningPropertyType_UnknownInterface_NotSupported_Exception, typeof(WithInterface).FullName, typeof(IComparable).FullName), unknown.Message);
        }

        [Fact]
        public void DeepEqualsFailsWhenAComparedPropertyListItemOrDictionaryKeyDiffers()
        {
            Sample sample = CreateSample();
            // Each change alters exactly one thing on a fresh copy: a scalar, a list item or the
            // list length, an array item, a nested property, or a dictionary key while keeping its
            // value.
            var changes = new List<Action<Sample>>
            {
                copy => copy.Volume = 3,
                copy => copy.Name = "other",
                copy => copy.Tags[0] = "thawed",
                copy => copy.Tags.Add("extra"),
                copy => copy.Wells[1] = 7,
                copy => copy.Child.Name = "C2",
                copy => { copy.Labels.Remove("color"); copy.Labels["shape"] = "round"; },
                copy => { copy.Counts.Remove("runs"); copy.Counts["fails"] = 3; },
            };

            foreach (Action<Sample> change in changes)
            {
                Sample copy = sample.Copy();
                change(copy);
                Assert.False(sample.DeepEquals(copy));
            }

            // Revision is not compared, so changing it keeps the objects equal. Null and an object
            // of another type are never equal.
            Sample same = sample.Copy();
            same.Revision = 100;
            Assert.True(sample.DeepEquals(same));
            Assert.False(sample.DeepEquals(null));
            Assert.False(sample.DeepEquals(new WithStack()));
        }

        [Fact]
        public void DeepEqualsComparesGenericStacksAndQueuesItemByItem()
        {
            // Generic Stack and Queue properties are compared item by item instead of being
            // refused.
            var first = new WithGenericStackAndQueue();
            var second = new WithGenericStackAndQueue();
            first.Pending.Push(1);
            second.Pending.Push(1);

            Assert.True(first.DeepEquals(second));

            // The queues now hold 2 and 3, so their items differ.
            second.Waiting.Enqueue(2);
            first.Waiting.Enqueue(3);
            Assert.False(first.DeepEquals(second));
        }

        [Fact]
        public void DeepEqualsRefusesACollectionKindItCannotCompare()
        {
            // BitArray is a collection kind DeepEquals has no rule for, so the comparison throws
            // with a fixed message.
            var exception = Assert.Throws<InvalidOperationException>(() => new WithBitArray().DeepEquals(new WithBitArray()));

            Assert.Equal(TechnicalMessages.ObjectModelBase_ICollectionTypeNotComparedException, exception.Message);
        }

        [Fact]
        public void ListStringHelpersRoundTrip()
        {
            // The static methods turn lists into strings and the instance methods parse them back.
            // Parse errors name the ListCodec type, as the next test shows.
            var codec = new ListCodec();
            var ints = new List<int> { 1, -2, int.MaxValue };
            var longs = new List<long> { 5, -7, long.MinValue };
            var bools = new List<bool> { true, false, true };

            Assert.Equal(ints, codec.ParseInts(ListCodec.Ints(ints)));
            Assert.Equal(longs, codec.ParseLongs(ListCodec.Longs(longs)));
            // The CSV form joins numbers with ";". Parsing skips empty tokens, so "1;;2;" gives
            // [1, 2].
            Assert.Equal("1;-2;2147483647", ListCodec.CsvInts(ints));
            Assert.Equal(ints, codec.ParseCsvInts(ListCodec.CsvInts(ints)));
            Assert.Equal(new List<int> { 1, 2 }, codec.ParseCsvInts("1;;2;"));
            // Booleans are encoded one character each, "1" for true and "0" for false, with no
            // separator.
            Assert.Equal("101", ListCodec.Bools(bools));
            Assert.Equal(bools, codec.ParseBools("101"));
        }

        [Fact]
        public void ListStringParsersNameTheBadTokenAndTheType()
        {
            var codec = new ListCodec();

            // The bad token "x2" and the codec's full type name fill the message.
            var number = Assert.Throws<InvalidOperationException>(() => codec.ParseCsvInts("1;x2;3"));
            Assert.Equal(Format(TechnicalMessages.ObjectModelBase_NonNumericalTokenFoundException, "x2", typeof(ListCodec).FullName), number.Message);

            // In the boolean form every character is a token, so the space is reported as a char.
            var flag = Assert.Throws<InvalidOperationException>(() => codec.ParseBools("10 1"));
            Assert.Equal(Format(TechnicalMessages.ObjectModelBase_NonBooleanTokenFoundException, ' ', typeof(ListCodec).FullName), flag.Message);
        }

        private static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
