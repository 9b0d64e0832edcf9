/*
 * Checks property change notification on the test model Sample and on ChangeObserver, which
 * follows a property path through nested objects. Paths join property names with "|" and mark
 * collection items as "[i]". Record collects the ChangedPath of each ObservedInstanceChanged
 * event, in order. The tests cover removing subscribers, following a replaced child, reporting
 * changes below a path and in collection items, collection changes, one object reached under two
 * paths, and clearing external validation results.
 */
using System.Collections.Generic;
using Ralsatra.ApplicationFramework.Foundation.Utility;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Model
{
    public class ChangeNotificationTests
    {
        /// <summary>
        /// The returned list is live, so events raised after this call keep being appended to it.
        /// </summary>
        private static List<string> Record(ChangeObserver observer)
        {
            var paths = new List<string>();
            observer.ObservedInstanceChanged += (sender, e) => paths.Add(e.ChangedPath);
            return paths;
        }

        [Fact]
        public void SubscribersGetThePropertyNameUntilTheyAreRemoved()
        {
            var sample = new Sample();
            var names = new List<string>();
            sample.PropertyChanged += (sender, e) => names.Add(e.PropertyName);

            sample.Name = "a";
            // This removes every PropertyChanged handler, so the later change to "b" reaches no
            // one.
            sample.DropPropertyChangedSubscribers();
            sample.Name = "b";

            Assert.Equal(new[] { "Name" }, names.ToArray());
            // HasProperty answers by property name: Sample has Volume but has no Weight.
            Assert.True(sample.HasProperty("Volume"));
            Assert.False(sample.HasProperty("Weight"));
        }

        [Fact]
        public void TheObserverReportsChangesOnItsPathAndFollowsAReplacedChild()
        {
            var oldChild = new Sample();
            var root = new Sample { Child = oldChild };
            // The observer watches only Name on whatever object is currently root's Child.
            var observer = new ChangeObserver(root, "Child|Name");
            List<string> paths = Record(observer);

            oldChild.Name = "a";
            // Changes off the path, such as root.Name or the old child's Child, produce no event.
            root.Name = "elsewhere";
            oldChild.Child = new Sample();
            var newChild = new Sample();
            // Replacing Child reports "Child" and moves the observer to the new child. After that,
            // changes on the old child are ignored.
            root.Child = newChild;
            oldChild.Name = "b";
            newChild.Name = "c";
            // After Unsubscribe, no further events arrive.
            observer.Unsubscribe();
            newChild.Name = "d";

            Assert.Equal(new[] { "Child|Name", "Child", "Child|Name" }, paths.ToArray());
        }

        [Fact]
        public void ObservingChildInstancesReportsChangesBelowThePathAndInCollectionItems()
        {
            var root = new Sample { Child = new Sample { Child = new Sample() } };
            // The third argument also observes everything below the path, and events report the
            // full path down to the changed property.
            var observer = new ChangeObserver(root, "Child", true);
            List<string> paths = Record(observer);

            root.Child.Child.Name = "deep";

            Assert.Equal(new[] { "Child|Child|Name" }, paths.ToArray());

            var items = new ChangeObserver(root, "Items", true);
            List<string> itemPaths = Record(items);
            var item = new Sample();
            root.Items.Add(new Sample());
            root.Items.Add(item);
            // Adding the items also raised events, so the list is cleared and only the item change
            // is checked.
            itemPaths.Clear();

            item.Name = "second";

            // The item's index in the collection is part of the reported path.
            Assert.Equal(new[] { "Items[1]|Name" }, itemPaths.ToArray());
        }

        [Fact]
        public void CollectionChangesAreReportedAndKeepTheCollectionsOwnPropertiesAndTheirPathsApart()
        {
            var tray = new Tray();
            // Tray is a collection that also has its own Label and LabelCopy properties. Only
            // Label is observed here.
            var observer = new ChangeObserver(tray, "Label", true);
            List<string> paths = Record(observer);

            tray.Add(new Sample());
            tray.RemoveAt(0);
            tray.LabelCopy.Name = "copy";
            tray.Label.Name = "label";
            tray.RaiseAllPropertiesChanged();

            // Add, RemoveAt and RaiseAllPropertiesChanged each report an empty path. The LabelCopy
            // change is not reported, and the Label change gets its own path.
            Assert.Equal(new[] { string.Empty, string.Empty, "Label|Name", string.Empty }, paths.ToArray());
        }

        [Fact]
        public void AnObjectObservedUnderTwoPathsIsReportedAndFollowedUnderEach()
        {
            var shared = new Sample();
            var root = new Sample { Child = shared };
            root.Items.Add(shared);
            // The object is observed without a path. The shared object is both Child and Items[0],
            // so each change is reported once per path, and the new Child is followed under both.
            var observer = new ChangeObserver(root);
            List<string> paths = Record(observer);

            shared.Child = new Sample();
            shared.Child.Name = "n";

            Assert.Equal(new[] { "Child|Child", "Items[0]|Child", "Child|Child|Name", "Items[0]|Child|Name" }, paths.ToArray());
        }

        [Fact]
        public void ClearingExternalResultsOfAnObservedModelReportsAllPropertiesChanged()
        {
            var sample = new Sample();
            var observer = new ChangeObserver(sample);
            // This is set before Record starts, so only the clearing is recorded.
            sample.SetExternalValidationResult("grid", ValidationTests.External("Name", "taken"));
            List<string> paths = Record(observer);

            sample.SetExternalValidationResult("grid", null);

            // Clearing reports the affected property Name first, then an empty path that stands
            // for all properties.
            Assert.Equal(new[] { "Name", string.Empty }, paths.ToArray());
        }
    }
}
