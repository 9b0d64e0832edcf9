// column-length: 120

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    /// <summary>
    /// Observes PropertyChanged events of an INotifyPropertyChanged implementing type.
    /// </summary>
    public class ChangeObserver
    {
        #region private fields

        private ObservedInstanceCollection _instancesToObserve;
        private string _pathToObserve;
        private bool _observeChildInstances;

        #endregion private fields

        #region events

        /// <summary>
        /// Gets raised if an ObservedInstance has changed (in the path observed).
        /// <para>
        /// Tracks whether the ObservedInstance itself or it's property has changed, depends on the way the ObservedInstance has been created.
        /// </para>
        /// <para>
        /// This event is raised when the property of the specified path changes or if an ObservedInstance gets changed in the specified path.
        /// </para>
        /// <para>
        /// If the path changes the watched objects the event is raised as well.
        /// </para>
        /// <para>
        /// When an element is added to an observed list that implements INotifyCollectionChanged the ObservedInstanceChanged is raised.
        /// </para>
        /// <para>
        /// ChangeObserver must be unsubsced by calling the <see cref="Unsubscribe()" /> method to avoid memory leaks.
        /// </para>
        /// </summary>
        public event EventHandler<ObservedInstanceChangedEventArgs> ObservedInstanceChanged;

        #endregion events

        #region constructor

        /// <summary>
        /// Creates a new ChangeObserver instance.
        /// </summary>
        /// <param name="rootObjectToObserve">INotifyPropertyChanged implementing instance as starting point.</param>
        public ChangeObserver(INotifyPropertyChanged rootObjectToObserve)
            : this(rootObjectToObserve, null, false)
        {
        }

        /// <summary>
        /// Creates a new ChangeObserver instance.
        /// </summary>
        /// <param name="rootObjectToObserve">INotifyPropertyChanged implementing instance as starting point.</param>
        /// <param name="pathToObserve">The path to observe with '|'.</param>
        public ChangeObserver(INotifyPropertyChanged rootObjectToObserve, string pathToObserve)
            : this(rootObjectToObserve, pathToObserve, false)
        {
        }

        /// <summary>
        /// Creates a new ChangeObserver instance.
        /// </summary>
        /// <param name="rootObjectToObserve">INotifyPropertyChanged implementing instance as starting point.</param>
        /// <param name="pathToObserve">The path to observe with '|'.</param>
        /// <param name="observeChildInstances">Specifies whether changes to child instance should be notified.</param>
        public ChangeObserver(INotifyPropertyChanged rootObjectToObserve, string pathToObserve, bool observeChildInstances)
        {
            _instancesToObserve = new ObservedInstanceCollection();
            _pathToObserve = pathToObserve;
            _observeChildInstances = observeChildInstances;
            // The root is stored under the empty path and name. Unsubscribe() tears everything
            // down from that same empty key, and top-level properties get paths without a leading
            // separator.
            Subscribe(rootObjectToObserve, string.Empty, string.Empty);
        }

        #endregion constructor

        #region public methods

        /// <summary>
        /// Unsubscribes the observer from all observed instances.
        /// </summary>
        public void Unsubscribe()
        {
            // Removes the root entry and, through ChildrenPaths, every object reached from it.
            // Without this call the observed objects keep this observer alive through their event
            // handlers.
            Unsubscribe(string.Empty);
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Subscribes itself on property chages of the given object.
        /// <para>
        /// Subscribes itself on an collection changes of the given object as well if the object implements the INotifyCollectionChanged interface.
        /// </para>
        /// </summary>
        /// <param name="instanceToObserve">INotifyPropertyChanged implementing instance to observe.</param>
        /// <param name="name">The name of the instance.</param>
        /// <param name="path">The path of the instance.</param>
        private void Subscribe(INotifyPropertyChanged instanceToObserve, string name, string path)
        {
            var observedInstance = new ObservedInstance();
            observedInstance.Instance = instanceToObserve;
            observedInstance.Name = name;
            observedInstance.Path = path;
            // The entry is stored even when the value is null, so a later PropertyChanged for this
            // path finds it and subscribes the new value. Adding a path that is already stored
            // throws, so a path has to be unsubscribed before it is subscribed again.
            _instancesToObserve.AddObservedInstance(path, observedInstance);

            if (instanceToObserve != null)
            {
                // An object observed under several paths is attached once: the handlers are
                // removed before they are added, and each call serves every path of the object.
                instanceToObserve.PropertyChanged -= new PropertyChangedEventHandler(Instance_PropertyChanged);
                instanceToObserve.PropertyChanged += new PropertyChangedEventHandler(Instance_PropertyChanged);

                if (instanceToObserve is INotifyCollectionChanged)
                {
                    ((INotifyCollectionChanged)instanceToObserve).CollectionChanged -= new NotifyCollectionChangedEventHandler(Instance_CollectionChanged);
                    ((INotifyCollectionChanged)instanceToObserve).CollectionChanged += new NotifyCollectionChangedEventHandler(Instance_CollectionChanged);
                    // Collection items are subscribed whatever the path filter says.
                    SubscribeCollection(observedInstance);
                }

                PropertyDescriptorCollection myPDCollection = TypeDescriptor.GetProperties(instanceToObserve);
                foreach (PropertyDescriptor pd in myPDCollection)
                {
                    // Only properties whose declared type implements an interface named
                    // INotifyPropertyChanged are followed. The lookup is by name, and properties
                    // of other types are never walked.
                    if (pd.PropertyType.GetInterface("INotifyPropertyChanged") != null)
                    {
                        string propertyName = pd.Name;
                        string newpath = BuildPath(path, propertyName);
                        // A property is followed only if it lies on the observed path or, with
                        // child observation on, below it. This is an ordinal prefix test on the
                        // joined path that ends at a separator or an item index: with
                        // pathToObserve "A|B" and observeChildInstances false, "A" and "A|B" pass
                        // and "A|B|C" and "A|BC" do not. A null pathToObserve follows everything,
                        // so the reachable graph must not loop back on itself or the recursion
                        // does not end.
                        if (this._pathToObserve == null || StartsWithPath(this._pathToObserve, newpath) || (StartsWithPath(newpath, this._pathToObserve) && this._observeChildInstances))
                        {
                            // The value is read by name through reflection. A null value, or one
                            // that does not implement INotifyPropertyChanged, is stored as a null
                            // placeholder.
                            INotifyPropertyChanged instance = instanceToObserve.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, instanceToObserve, null, CultureInfo.InvariantCulture) as INotifyPropertyChanged;
                            Subscribe(instance, propertyName, newpath);
                            // Recording the child path lets Unsubscribe remove the whole subtree
                            // starting here.
                            observedInstance.ChildrenPaths.Add(newpath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself from the observation..
        /// </summary>
        /// <param name="instanceToObservePath">Path of the ObservedInstance to unsubscribe.</param>
        private void Unsubscribe(string instanceToObservePath)
        {
            // Paths that are not stored are ignored, so removing an already removed subtree does
            // nothing.
            if (_instancesToObserve.ContainsKey(instanceToObservePath))
            {
                ObservedInstance observedInstance = _instancesToObserve.GetObservedInstanceByKey(instanceToObservePath);
                _instancesToObserve.RemoveObservedInstance(instanceToObservePath);

                if (observedInstance.Instance != null)
                {
                    // A new delegate for the same target and method compares equal, so this
                    // detaches the handler added in Subscribe. An object observed under several
                    // paths was attached once, and stays attached while another path holds it.
                    if (_instancesToObserve.GetObservedInstancesBySender(observedInstance.Instance).Count == 0)
                    {
                        observedInstance.Instance.PropertyChanged -= new PropertyChangedEventHandler(Instance_PropertyChanged);

                        if (observedInstance.Instance is INotifyCollectionChanged)
                        {
                            INotifyCollectionChanged instanceToObserve = (INotifyCollectionChanged)observedInstance.Instance;
                            instanceToObserve.CollectionChanged -= new NotifyCollectionChangedEventHandler(Instance_CollectionChanged);
                        }
                    }

                    foreach (string childPath in observedInstance.ChildrenPaths)
                    {
                        Unsubscribe(childPath);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes itself on an collection changes of the given object.
        /// </summary>
        /// <param name="instanceToObserve">The observed instance to subscribe for collection changes.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "Ralsatra.ApplicationFramework.Internationalization.StringFormatter.Format(System.String,System.Object[])", Justification = "OL: We create a technical string that is not part of globalization.")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Ralsatra.ApplicationFramework.Internationalization.StringFormatter.Format(System.String,System.Object[])", Justification = "OL: We create a technical string that is not part of globalization.")]
        private void SubscribeCollection(ObservedInstance instanceToObserve)
        {
            // The index counts only items that implement INotifyPropertyChanged, not list
            // positions. For items [x, A, y, B] with A and B observable, the paths are "Items[0]"
            // and "Items[1]".
            int i = 0;
            foreach (object instance in (System.Collections.IEnumerable)instanceToObserve.Instance)
            {
                if (instance is INotifyPropertyChanged)
                {
                    string newName = StringFormatter.Format("{0}[{1}]", instanceToObserve.Name, i);
                    string newPath = StringFormatter.Format("{0}[{1}]", instanceToObserve.Path, i);
                    this.Subscribe((INotifyPropertyChanged)instance, newName, newPath);
                    instanceToObserve.ChildrenPaths.Add(newPath);
                    i = i + 1;
                }
            }
        }

        /// <summary>
        /// Unsubscribes from a collection changes of the observed object.
        /// </summary>
        /// <param name="instance">The instance to unsubscribe.</param>
        private void UnSubscribeCollection(ObservedInstance instance)
        {
            // Only the item paths are dropped, so the paths of the collection's own properties
            // stay subscribed.
            foreach (string path in instance.ChildrenPaths.FindAll(childPath => childPath.StartsWith(instance.Path + "[", StringComparison.Ordinal)))
            {
                this.Unsubscribe(path);
                instance.ChildrenPaths.Remove(path);
            }
        }

        /// <summary>
        /// Gets raised when the CollectionChanged event is raised.
        /// </summary>
        /// <param name="sender">Object that raised the collection changed event.</param>
        /// <param name="e">The arguments.</param>
        private void Instance_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ObservedInstance observedInstance in _instancesToObserve.GetObservedInstancesBySender(sender))
            {
                // Any collection change rebuilds all item subscriptions, because an insert or
                // removal shifts the index-based paths of later items. The old paths go first,
                // since adding a stored path throws.
                UnSubscribeCollection(observedInstance);
                SubscribeCollection(observedInstance);
                OnObservedInstanceChanged(sender, observedInstance.Path);
            }
        }

        /// <summary>
        /// Gets raised when the PropertyChanged event is raised.
        /// </summary>
        /// <param name="sender">Object that raised the property changed event.</param>
        /// <param name="e">The arguments.</param>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is handled under each path it is stored at. A null name, like an empty
            // one, means that all properties changed.
            foreach (ObservedInstance observedInstance in _instancesToObserve.GetObservedInstancesBySender(sender))
            {
                string path = BuildPath(observedInstance.Path, e.PropertyName ?? string.Empty);

                // The changed property was itself subscribed, possibly as a null placeholder. Its
                // old subtree is dropped and the new value is subscribed at the same path.
                if (!string.IsNullOrEmpty(e.PropertyName) && _instancesToObserve.ContainsKey(path))
                {
                    INotifyPropertyChanged instance = observedInstance.Instance.GetType().InvokeMember(e.PropertyName, BindingFlags.GetProperty, null, observedInstance.Instance, null, CultureInfo.InvariantCulture) as INotifyPropertyChanged;
                    // This has to come before Subscribe because a path may be stored only once.
                    Unsubscribe(path);
                    Subscribe(instance, e.PropertyName, path);
                }

                // This is the same filter as in Subscribe, so only changes on the observed path,
                // or below it with child observation on, are reported.
                if (this._pathToObserve == null || StartsWithPath(this._pathToObserve, path) || (StartsWithPath(path, this._pathToObserve) && this._observeChildInstances))
                {
                    OnObservedInstanceChanged(sender, path);
                }
            }
        }

        /// <summary>
        /// Raises the changed event.
        /// </summary>
        /// <param name="observedInstance">The observed instance that raised the change.</param>
        /// <param name="changePath">The change path specifies the path which raised the change.</param>
        private void OnObservedInstanceChanged(object observedInstance, string changePath)
        {
            if (this.ObservedInstanceChanged != null)
            {
                // The observer is the event sender. The object that raised the change and its full
                // path travel in the arguments.
                this.ObservedInstanceChanged(this, new ObservedInstanceChangedEventArgs(observedInstance, changePath));
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Ralsatra.ApplicationFramework.Internationalization.StringFormatter.Format(System.String,System.Object[])", Justification = "OL: We create a technical string that is not part of globalization.")]
        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "Ralsatra.ApplicationFramework.Internationalization.StringFormatter.Format(System.String,System.Object[])", Justification = "OL: We create a technical string that is not part of globalization.")]
        private string BuildPath(string basePath, string extension)
        {
            // An empty base means the root. "" with "Customer" gives "Customer", and "Customer"
            // with "Address" gives "Customer|Address".
            if (string.IsNullOrEmpty(basePath))
            {
                return extension;
            }

            return StringFormatter.Format("{0}|{1}", basePath, extension);
        }

        /// <summary>
        /// Tells whether the path begins with the given start at a step boundary: "A|B" and "A[0]"
        /// begin with "A", "AB" does not. An empty start, or one ending in a separator, begins
        /// every path it is a prefix of.
        /// </summary>
        private static bool StartsWithPath(string path, string start)
        {
            return path.StartsWith(start, StringComparison.Ordinal) && (path.Length == start.Length || start.Length == 0 || start.EndsWith("|", StringComparison.Ordinal) || path[start.Length] == '|' || path[start.Length] == '[');
        }

        #region helpers

        /// <summary>
        /// Helper class to store the observed instance with it's name and path.
        /// <para>
        /// The name ist the name of the property that leads to this instance.
        /// </para>
        /// <para>
        /// The path is the complete name based on the root object.
        /// </para>
        /// <para>
        /// Example:
        /// </para>
        /// <para>
        /// name: MyObservableClass
        /// </para>
        /// <para>path: MyProperty|MyClass1|MyObservableClass.</para>
        /// </summary>
        private class ObservedInstance
        {
            public INotifyPropertyChanged Instance { get; set; }
            public string Name { get; set; }
            public string Path { get; set; }
            public List<string> ChildrenPaths { get; set; }

            public ObservedInstance()
            {
                ChildrenPaths = new List<string>();
            }
        }

        /// <summary>
        /// Helper class to store a collection of observed instances.
        /// </summary>
        private class ObservedInstanceCollection
        {
            #region private properties

            private Dictionary<string, ObservedInstance> _observedInstances;
            /// <summary>
            /// One object can be observed under several paths, so each object maps to a list of its
            /// paths.
            /// </summary>
            private Dictionary<Object, List<string>> _observedInstancesBySender;

            #endregion private properties

            #region public methods

            /// <summary>
            /// Gets the ObservedInstances by the sender.
            /// </summary>
            /// <param name="sender">The sender (ObservedInstance).</param>
            /// <returns>The observed instances, one for each path of the sender.</returns>
            public List<ObservedInstance> GetObservedInstancesBySender(object sender)
            {
                // Returns an empty list when the sender is not stored. When it is stored under
                // several paths, each listed path whose instance is this exact reference counts.
                List<ObservedInstance> observedInstances = new List<ObservedInstance>();

                if (this._observedInstancesBySender.ContainsKey(sender))
                {
                    List<string> instances = this._observedInstancesBySender[sender];
                    foreach (string path in instances)
                    {
                        // This is a reference comparison, while the key lookup above uses the
                        // object's Equals and GetHashCode.
                        if (this._observedInstances[path].Instance == sender)
                        {
                            observedInstances.Add(this._observedInstances[path]);
                        }
                    }
                }

                return observedInstances;
            }

            /// <summary>
            /// Gets the observed instance by the unique path.
            /// </summary>
            /// <param name="key">Unique path.</param>
            /// <returns>Returns the ObservedInstance with the given path.</returns>
            public ObservedInstance GetObservedInstanceByKey(string key)
            {
                if (this._observedInstances.ContainsKey(key))
                {
                    return this._observedInstances[key];
                }

                return null;
            }

            /// <summary>
            /// Checks whether a specific ObservedInstance is in the collection.
            /// </summary>
            /// <param name="key">Path of the ObservedInstance.</param>
            /// <returns>Returns true if the given path points to an ObservedInstance.</returns>
            public bool ContainsKey(string key)
            {
                return this._observedInstances.ContainsKey(key);
            }

            /// <summary>
            /// Adds an ObservedInstace to the collection.
            /// </summary>
            /// <param name="key">Unique path of the instance.</param>
            /// <param name="instance">The ObservedInstance to store.</param>
            public void AddObservedInstance(string key, ObservedInstance instance)
            {
                // Throws ArgumentException if the path is already stored; callers remove a path
                // before adding it again.
                this._observedInstances.Add(key, instance);

                // Null placeholders are kept only in the path index.
                if (instance.Instance != null)
                {
                    if (this._observedInstancesBySender.ContainsKey(instance.Instance))
                    {
                        bool add = false;
                        List<string> instances = this._observedInstancesBySender[instance.Instance];
                        foreach (string path in instances)
                        {
                            if (path == key)
                            {
                                add = true;
                                break;
                            }
                        }

                        // A path is listed at most once per object.
                        if (!add)
                        {
                            instances.Add(key);
                        }
                    }
                    else
                    {
                        List<string> observedInstance = new List<string>();
                        observedInstance.Add(key);
                        this._observedInstancesBySender.Add(instance.Instance, observedInstance);
                    }
                }
            }

            /// <summary>
            /// Removes the observed instance with the given path from the collection.
            /// </summary>
            /// <param name="key">The path of the ObservedInstance to remove.</param>
            public void RemoveObservedInstance(string key)
            {
                // Throws if the path is not stored; the only caller checks ContainsKey first.
                ObservedInstance instance = this._observedInstances[key];
                this._observedInstances.Remove(key);

                if (instance.Instance != null && this._observedInstancesBySender.ContainsKey(instance.Instance))
                {
                    List<string> instances = this._observedInstancesBySender[instance.Instance];

                    // we will remove the the item complete from our dictionary.
                    if (instances.Count == 1 && instances[0] == key)
                    {
                        // Dropping the object key once its last path is gone releases the
                        // reference to it.
                        this._observedInstancesBySender.Remove(instance.Instance);
                    }
                    else
                    {
                        if (instances.IndexOf(key) >= 0)
                        {
                            instances.Remove(key);
                        }
                    }
                }
            }

            #endregion public methods

            #region ctor

            /// <summary>
            /// Collection to store all observed instances.
            /// </summary>
            public ObservedInstanceCollection()
            {
                this._observedInstances = new Dictionary<string, ObservedInstance>();
                this._observedInstancesBySender = new Dictionary<Object, List<string>>();
            }

            #endregion ctor
        }

        #endregion helpers

        #endregion private methods
    }
}
