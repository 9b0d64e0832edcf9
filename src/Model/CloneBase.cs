namespace Ralsatra.ApplicationFramework.Foundation.Model
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Text;

    using Ralsatra.ApplicationFramework.Internationalization;

    #endregion Using Directives

    /// <summary>
    /// Holds and implements base functionality for objects that can be cloned.
    /// </summary>
    [Serializable]
    public abstract class CloneBase : ValidationBase
    {
        #region Public Constants
        /// <summary>
        /// Separator used between the items of a serialized list.
        /// </summary>
        public const char XmlSeparator = ';';
        #endregion Public Constants

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CloneBase"/> class.
        /// </summary>
        protected CloneBase()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Clone method for objects.
        /// Returns a deep copy of the object, as far as the property values allow.
        /// </summary>
        /// <returns>Deep copy of the class instance.</returns>
        protected object Clone()
        {
            return CloneByBinarySerialization();
        }

        /// <summary>
        /// Clone method for objects.
        /// Returns a deep copy of the object, as far as the property values allow, but doesn't copy properties that hold persistence information.
        /// </summary>
        /// <returns>Deep copy of the class instance.</returns>
        protected object CloneWithoutPersistenceInformation()
        {
            return CloneByReflection();
        }

        /// <summary>
        /// Creates a deep copy of the instance by serializing and deserializing it.
        /// Ids such as primary keys and IsDeleted prop will be copied as well.
        /// </summary>
        /// <returns>A cloned instance of the instance this method is called on.</returns>
        private object CloneByBinarySerialization()
        {
            return CloneByBinarySerialization(this);
        }

        /// <summary>
        /// Creates a deep copy of the instance by serializing and deserializing it.
        /// Ids such as primary keys and IsDeleted prop will be copied as well.
        /// </summary>
        /// <returns>A cloned instance of the given object.</returns>
        private static object CloneByBinarySerialization(object objectToClone)
        {
            // Binary serialization copies the whole object graph, private fields included, so
            // stored ids and deletion flags come along. Every object reachable from the instance
            // must be serializable, or Serialize throws SerializationException.
            IFormatter serializer = new BinaryFormatter();

            using (MemoryStream memoryStream = new MemoryStream())
            {
                serializer.Serialize(memoryStream, objectToClone);

                // Reset the stream pointer to the beginning.
                memoryStream.Seek(0L, SeekOrigin.Begin);

                object newInstance = serializer.Deserialize(memoryStream);

                return newInstance;
            }
        }

        /// <summary>
        /// Automatic cloner, which gets all properties that use a setter and a getter and then puts
        /// the current state in the property of the same name on a newly created instance of this object.
        /// It will go down by the hierarchy (IList, IDictionary, explicit CloneBase types) and deep copy
        /// all lists and all instances to new ones and put them also into the newly created object instance.
        /// 
        /// Properties that hold persistence information (i.e. primary keys, IsDeleted) will be ignored.
        /// </summary>
        /// <returns>A new instance with all the properties copied.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1800", Justification="OL: The newinstance variable is created as an object and type-checked multiple times on purpose.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification="OL: This method makes heavy use of reflection and is therefore complex by its nature.")]
        private object CloneByReflection()
        {
            object newInstance = null;

            Type instanceType = GetType();

            // A runtime type whose name ends in "Proxy" is replaced by its base type, so the copy
            // is an instance of the plain class. This check goes only one level up and only by
            // name.
            if (instanceType.Name.EndsWith("Proxy", StringComparison.Ordinal))
            {
                instanceType = instanceType.BaseType;
            }

            // Activator.CreateInstance needs a public parameterless constructor on the type and
            // throws if there is none. Anything that constructor sets up stays on the copy unless
            // a property below overwrites it.
            newInstance = Activator.CreateInstance(instanceType);

            // We read only public instance properties.
            PropertyInfo[] properties = instanceType.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // Loop over all properties required.
            foreach (PropertyInfo property in properties)
            {
                // We ignore all properties that contain persistence-specific information.

                bool hasPersistenceSpecificAttribute = true;
                foreach (Attribute attribute in property.GetCustomAttributes(true))
                {
                    if (attribute.GetType() == typeof(PersistenceSpecificAttribute))
                    {
                        hasPersistenceSpecificAttribute = false;
                    }
                }

                // After this line the flag means "copy this property". It is false when the
                // property carries PersistenceSpecificAttribute or has no getter, so such
                // properties keep whatever the constructor gave them.
                hasPersistenceSpecificAttribute = hasPersistenceSpecificAttribute && property.CanRead;
                if (hasPersistenceSpecificAttribute == false)
                {
                    continue;
                }

                // The order of these checks matters. A nested CloneBase is recognised before the
                // generic value, string and collection checks and is copied recursively without
                // its persistence information. A null value leaves the copy's constructor default
                // in place.
                if (property.PropertyType.IsSubclassOf(typeof(CloneBase)) && property.CanWrite)
                {
                    object value = property.GetValue(this, null);

                    if (value == null)
                    {
                        continue;
                    }

                    CloneBase clone = value as CloneBase;
                    property.SetValue(newInstance, clone.CloneByReflection(), null);
                    continue;
                }

                // A Nullable property holding no value comes back from GetValue as null and is
                // skipped, so the copy keeps its constructor default.
                if (property.PropertyType.IsValueType && property.CanWrite)
                {
                    object value = property.GetValue(this, null);

                    if (value == null)
                    {
                        continue;
                    }

                    // Value types are simply copied by assignment.
                    property.SetValue(newInstance, value, null);
                    continue;
                }

                if (property.PropertyType.Equals(typeof(string)) &&
                    property.CanWrite)
                {
                    string value = property.GetValue(this, null) as string;

                    if (value == null)
                    {
                        continue;
                    }

                    if (value is string)
                    {
                        // string.Copy gives the copy its own string instance instead of sharing
                        // the reference.
                        string clone = string.Copy((string)value);
                        property.SetValue(newInstance, clone, null);
                        continue;
                    }

                    throw new InvalidOperationException(
                        StringFormatter.Format(
                            CultureInfo.InvariantCulture,
                            Resources.TechnicalMessages.CloneBase_CloneByReflection_NoString_Exception,
                            property.PropertyType.FullName));
                }

                // Any ICollection property is handled here whether or not it has a setter. A type
                // that is both IList and IDictionary takes the list path because IList is checked
                // first. Collection types that are neither always throw.
                if (property.PropertyType.GetInterface("ICollection", true) != null)
                {
                    Type iListType = property.PropertyType.GetInterface("IList", true);
                    Type iDictionaryType = property.PropertyType.GetInterface("IDictionary", true);

                    if (iListType != null)
                    {
                        // For non-array lists CloneList fills the list that the new instance's
                        // getter returns. The constructor must therefore have created that list;
                        // the setter is not used.
                        CloneList(this, newInstance, property);
                        continue;
                    }

                    if (iDictionaryType != null)
                    {
                        CloneDictionary(this, newInstance, property);
                        continue;
                    }

                    if (property.PropertyType.Equals(typeof(Stack)) ||
                        property.PropertyType.Equals(typeof(Stack<>)))
                    {
                        throw new InvalidOperationException(
                            StringFormatter.Format(
                                CultureInfo.InvariantCulture,
                                Resources.TechnicalMessages.CloneBase_CloneByReflection_StackCloneNotSupported_Exception,
                                property.PropertyType.FullName));
                    }

                    if (property.PropertyType.Equals(typeof(Queue)) ||
                        property.PropertyType.Equals(typeof(Queue<>)))
                    {
                        throw new InvalidOperationException(
                            StringFormatter.Format(
                                CultureInfo.InvariantCulture,
                                Resources.TechnicalMessages.CloneBase_CloneByReflection_CloningOfQueue_NotSupported_Exception,
                                property.DeclaringType.FullName,
                                property.PropertyType.FullName));
                    }

                    throw new InvalidOperationException(
                        StringFormatter.Format(
                            CultureInfo.InvariantCulture,
                            Resources.TechnicalMessages.CloneBase_CloneByReflection_CloningPropertyType_NotSupported_Exception,
                            property.DeclaringType.FullName, 
                            property.PropertyType.FullName));
                }

                // Properties declared as interface types do not match the ICollection check above,
                // because GetInterface does not report the interface type itself, so they are
                // matched here by name.
                if (property.PropertyType.IsInterface)
                {
                    if (property.PropertyType.Name == "IList")
                    {
                        CloneList(this, newInstance, property);
                        continue;
                    }

                    if (property.PropertyType.Name == "IDictionary`2")
                    {
                        CloneDictionary(this, newInstance, property);
                        continue;
                    }

                    // We encountered an unknown interface.
                    throw new InvalidOperationException(
                        StringFormatter.Format(
                            CultureInfo.InvariantCulture,
                            Resources.TechnicalMessages.CloneBase_CloneByReflection_CloningPropertyType_UnknownInterface_NotSupported_Exception,
                            property.DeclaringType.FullName,
                            property.PropertyType.FullName));
                }

                // A writable ICloneable property of any other type is rejected rather than cloned
                // through ICloneable.
                if (property.PropertyType.GetInterface("ICloneable", true) != null && property.CanWrite)
                {
                    throw new InvalidOperationException(
                        StringFormatter.Format(
                            CultureInfo.InvariantCulture,
                            Resources.TechnicalMessages.CloneBase_CloneByReflection_CloningViaICloneable_NotSupported_Exception,
                            property.DeclaringType.FullName, 
                            property.PropertyType.FullName));
                }

                // Read-only properties of a type not handled above are skipped without error.
                // Writable ones stop the whole clone.
                if (property.CanWrite)
                {
                    // We encountered an unknown property type.
                    throw new InvalidOperationException(
                        StringFormatter.Format(
                            CultureInfo.InvariantCulture,
                            Resources.TechnicalMessages.CloneBase_CloneByReflection_CloningProperty_IsNotSupported_Exception,
                            property.DeclaringType.FullName,
                            property.PropertyType.FullName));
                }
            } // Loop over all properties.

            // Only ObjectModelBase instances get their Id set to 0 here, so the copy does not
            // carry the stored identifier of the source.
            if (newInstance is ObjectModelBase)
            {
                ObjectModelBase omb = (ObjectModelBase)newInstance;
                omb.Id = 0;
            }

            return newInstance;
        }

        /// <summary>
        /// This method will create a deep copy of the instanceToClone's property that matches the propertyInfo. This required
        /// item must be an IList instance for it to be useful. It will then be cloned, depending on its contents.
        /// If the items are <seealso cref="CloneBase"/> instances, a deep copy is performed.
        /// If they are value types or strings, they are copied by assignment.</summary>
        /// <param name="instanceToClone">The instance whose list contents will be cloned.</param>
        /// <param name="newInstance">The instance whose property matching <paramref name="propertyInfo"/> is gonna be populated
        /// with the cloned items. This is the new instance.</param>
        /// <param name="propertyInfo">The property that holds the list in <paramref name="instanceToClone"/> and
        /// <paramref name="newInstance"/>.</param>
        [SuppressMessage("Microsoft.Performance", "CA1800", Justification="OL: The obj variable is created as an object and type-checked multiple times on purpose.")]
        private static void CloneList(
            CloneBase instanceToClone,
            object newInstance,
            PropertyInfo propertyInfo)
        {
            // A null list in the source counts as "not enumerable" and throws. A null list
            // property cannot be cloned this way.
            if (!(propertyInfo.GetValue(instanceToClone, null) is IEnumerable tempEnumCollectionToClone))
            {
                throw new InvalidOperationException(
                    StringFormatter.Format(
                        CultureInfo.InvariantCulture,
                        Resources.TechnicalMessages.CloneBase_CloneList_ExpectedEnumerable_Exception,
                        propertyInfo.DeclaringType.FullName));
            }

            // Arrays cannot be cleared and refilled in place, so a new array is built and assigned
            // through the setter instead.
            if (propertyInfo.PropertyType.IsArray)
            {
                CloneArray(propertyInfo, instanceToClone, tempEnumCollectionToClone, newInstance);
                return;
            }

            if (!(propertyInfo.GetValue(newInstance, null) is IList tempIListOfTargetObject))
            {
                throw new InvalidOperationException(
                    StringFormatter.Format(
                        CultureInfo.InvariantCulture,
                        Resources.TechnicalMessages.CloneBase_CloneList_ExpectedIList_Exception,
                        propertyInfo.DeclaringType.FullName));
            }

            // The target list is cleared before filling, so items added by the constructor do not
            // remain.
            tempIListOfTargetObject.Clear();
            foreach (object obj in tempEnumCollectionToClone)
            {
                // Items are handled in a fixed order: null, CloneBase (deep, no persistence info),
                // string, value type, non-generic collections through ICloneable, then binary
                // serialization as a fallback. The first matching rule wins.
                if (obj == null)
                {
                    tempIListOfTargetObject.Add(obj);
                    continue;
                }

                if (obj is CloneBase)
                {
                    tempIListOfTargetObject.Add(((CloneBase)obj).CloneByReflection());
                    continue;
                }

                if (obj.GetType().Equals(typeof(string)))
                {
                    tempIListOfTargetObject.Add(string.Copy((string) obj));
                    continue;
                }

                // If it is a valuetype we simply copy by assignment. Could be enums, bools etc. 
                if (obj.GetType().IsValueType)
                {
                    tempIListOfTargetObject.Add(obj);
                    continue;
                }

                if (obj is IList || obj is IDictionary || obj is Stack || obj is Queue)
                {
                    // How deep this copy goes depends entirely on the item's own ICloneable
                    // implementation.
                    ICloneable objAsICloneable = obj as ICloneable;
                    if (objAsICloneable == null)
                    {
                        throw new InvalidOperationException(
                            StringFormatter.Format(
                                CultureInfo.InvariantCulture,
                                Resources.TechnicalMessages.CloneBase_CloneList_CloningGenericCollection_NotSupported_Exception,
                                obj.GetType().FullName));
                    }

                    tempIListOfTargetObject.Add(objAsICloneable.Clone());
                    continue;
                }

                if (obj.GetType().Equals(typeof(Stack<>)) ||
                    obj.GetType().Equals(typeof(Queue<>)) ||
                    obj.GetType().Equals(typeof(HashSet<>)))
                {
                    throw new InvalidOperationException(
                        StringFormatter.Format(
                            CultureInfo.InvariantCulture,
                            Resources.TechnicalMessages.CloneBase_CloneList_CloningOfVariousGenericCollectionTypes_NotSupported_Exception,
                            obj.GetType().FullName));
                }

                // As a last resort, if the object has attributes such as [Serializable] we clone it by deserializing a new instance from a buffer.
                if (obj.GetType().IsSerializable)
                {
                    // The serialization fallback copies private state and ids of the item, unlike
                    // the CloneBase branch above.
                    tempIListOfTargetObject.Add(CloneByBinarySerialization(obj));
                    continue;
                }

                // No supported way is left to clone this item.
                throw new InvalidOperationException(
                    StringFormatter.Format(
                        CultureInfo.InvariantCulture,
                        Resources.TechnicalMessages.CloneBase_CloneList_UnkownType_ShouldNeverHappen_Exception,
                        obj.GetType().FullName));
            }
        }

        /// <summary>
        /// This method will create a deep copy of the instanceToClone's property that matches the propertyInfo. This required
        /// item has to be a .NET array instance for it to be useful. Non-value-typed arrays will be deep copied, if they contain
        /// value types, it is only a shallow copy. It will then be cloned, depending on its contents.
        /// </summary>
        /// <param name="propertyInfo">Additional information on the property that will hold the result.</param>
        /// <param name="instanceToClone">The instance whos array contents will be cloned.</param>
        /// <param name="enumCollectionToClone">This enumerable represents the array in the instance to be cloned.</param>
        /// <param name="newInstance">The new instance that will hold the newly created cloned array.</param>
        private static void CloneArray(
            PropertyInfo propertyInfo,
            CloneBase instanceToClone,
            IEnumerable enumCollectionToClone,
            object newInstance)
        {
            // The following variables will be used to determine the number of elements in the 
            // array, the type of the elements and the element from the other instance, respectively.
            Type elementType = propertyInfo.PropertyType.GetElementType();

            if (!(propertyInfo.GetValue(instanceToClone, null) is Array arrayToClone))
            {
                throw new InvalidOperationException(
                    StringFormatter.Format(
                          CultureInfo.InvariantCulture,
                          Resources.TechnicalMessages.CloneBase_CloneList_ObjectNotAnArray,
                          propertyInfo.Name,
                          propertyInfo.DeclaringType.FullName));
            }

            // The new array has the same length and element type as the declared property, so
            // every source slot has a matching target index.
            Array array = Array.CreateInstance(elementType, arrayToClone.Length);

            int arrayIndex = 0;
            foreach (object obj in enumCollectionToClone)
            {
                // The source item is written first and replaced by its copy below when one is
                // made. For null and value-type items it is the final value.
                array.SetValue(obj, arrayIndex);
                if (obj == null)
                {
                    array.SetValue(obj, arrayIndex);
                    arrayIndex++;
                    continue;
                }

                if (obj is CloneBase cloneBaseInstance)
                {
                    array.SetValue(cloneBaseInstance.CloneByReflection(), arrayIndex);
                    arrayIndex++;
                    continue;
                }

                if (obj.GetType().Equals(typeof(string)))
                {
                    array.SetValue(string.Copy((string)obj), arrayIndex);
                    arrayIndex++;
                    continue;
                }

                if (obj.GetType().IsValueType)
                {
                    array.SetValue(obj, arrayIndex);
                    arrayIndex++;
                    continue;
                }

                if (obj is IList || obj is IDictionary || obj is Stack || obj is Queue)
                {
                    ICloneable objAsICloneable = obj as ICloneable;
                    if (objAsICloneable == null)
                    {
                        throw new InvalidOperationException(
                            StringFormatter.Format(
                                CultureInfo.InvariantCulture,
                                Resources.TechnicalMessages.CloneBase_CloneList_CloningGenericCollection_NotSupported_Exception,
                                obj.GetType().FullName));
                    }

                    array.SetValue(objAsICloneable.Clone(), arrayIndex);
                    arrayIndex++;
                    continue;
                }

                if (obj.GetType().Equals(typeof(Stack<>)) ||
                    obj.GetType().Equals(typeof(Queue<>)) ||
                    obj.GetType().Equals(typeof(HashSet<>)))
                {
                    throw new InvalidOperationException(
                        StringFormatter.Format(
                            CultureInfo.InvariantCulture,
                            Resources.TechnicalMessages.CloneBase_CloneList_CloningOfVariousGenericCollectionTypes_NotSupported_Exception,
                              obj.GetType().FullName));
                }

                if (obj.GetType().IsSerializable)
                {
                    array.SetValue(CloneByBinarySerialization(obj), arrayIndex);
                    arrayIndex++;
                    continue;
                }

                // No supported way is left to clone this item.
                throw new InvalidOperationException(
                    StringFormatter.Format(
                        CultureInfo.InvariantCulture,
                        Resources.TechnicalMessages.CloneBase_CloneList_UnkownType_ShouldNeverHappen_Exception,
                        obj.GetType().FullName));
            }

            // Finally set the property's value to the new array.
            propertyInfo.SetValue(newInstance, array, null);
        }

        /// <summary>
        /// This method will create a deep copy of the instanceToClone's property that matches the propertyInfo. This required
        /// item must be an IDictionary instance for it to be useful. It will then be cloned, depending on its contents.
        /// If the values are <seealso cref="CloneBase"/> instances, a deep copy is performed.
        /// 
        /// Implementation: We know that a dictionary is an IEnumerable, so we use that method to iterate the items, and both the
        /// values and the keys can still be accessed.
        /// Exceptions are thrown if we encounter anything questionable or otherwise unsupported.
        /// </summary>
        /// <param name="instanceToClone">The instance whose dictionary contents will be cloned.</param>
        /// <param name="newInstance">The instance whose property matching <paramref name="propertyInfo"/> is gonna be populated
        /// with the cloned items. This is the new instance.</param>
        /// <param name="propertyInfo">The property that holds the dictionary in <paramref name="instanceToClone"/> and
        /// <paramref name="newInstance"/>.</param>
        private static void CloneDictionary(
            CloneBase instanceToClone,
            object newInstance,
            PropertyInfo propertyInfo)
        {
            // A null source dictionary is reported the same way as a null list and throws. It is
            // enumerated as IDictionary, whose entries are DictionaryEntry for generic
            // dictionaries too.
            if (!(propertyInfo.GetValue(instanceToClone, null) is IDictionary tempEnumCollectionToClone))
            {
                throw new InvalidOperationException(
                    StringFormatter.Format(
                        CultureInfo.InvariantCulture,
                        Resources.TechnicalMessages.CloneBase_CloneList_ExpectedEnumerable_Exception,
                        propertyInfo.DeclaringType.FullName));
            }

            // As with lists, the dictionary is taken from the new instance's getter, so the
            // constructor must create it.
            if (!(propertyInfo.GetValue(newInstance, null) is IDictionary tempIListOfTargetObject))
            {
                throw new InvalidOperationException(
                    StringFormatter.Format(
                        CultureInfo.InvariantCulture,
                        Resources.TechnicalMessages.CloneBase_CloneDictionary_ExpectedImplementationOfIDictionary_Exception,
                        propertyInfo.DeclaringType.FullName));
            }

            // Cleared first so only the source's entries end up in the target.
            tempIListOfTargetObject.Clear();

            foreach (DictionaryEntry entry in tempEnumCollectionToClone)
            {
                // A null value is kept as it is, as for null list items.
                if (entry.Value == null)
                {
                    tempIListOfTargetObject[entry.Key] = null;
                    continue;
                }

                if (entry.Value is CloneBase value)
                {
                    // Dictionary values that are CloneBase are copied recursively without their
                    // persistence information, like CloneBase items in lists.
                    tempIListOfTargetObject[entry.Key] = value.CloneByReflection();
                    continue;
                }

                // Value-type entries are copies already and go into the copy's own dictionary.
                if (entry.Value.GetType().IsValueType)
                {
                    tempIListOfTargetObject[entry.Key] = entry.Value;
                    continue;
                }

                if (entry.Value.GetType().Equals(typeof(string)))
                {
                    if (entry.Value != null)
                    {
                        if (entry.Value is string)
                        {
                            string clone = string.Copy((string)entry.Value);
                            tempIListOfTargetObject[entry.Key] = clone;

                            continue;
                        }

                        throw new InvalidOperationException(
                            StringFormatter.Format(
                                CultureInfo.InvariantCulture,
                                Resources.TechnicalMessages.CloneBase_CloneByReflection_NoString_Exception,
                                propertyInfo.DeclaringType.FullName));
                    }

                    continue;
                }

                // Non-generic collection values are copied through their ICloneable
                // implementation, so depth depends on that type.
                if (entry.Value is IList || entry.Value is IDictionary || entry.Value is Stack || entry.Value is Queue)
                {
                    if (entry.Value != null)
                    {
                        ICloneable entryAsICloneable = entry.Value as ICloneable;
                        if (entryAsICloneable == null)
                        {
                            throw new InvalidOperationException(
                                StringFormatter.Format(
                                    CultureInfo.InvariantCulture,
                                    Resources.TechnicalMessages.CloneBase_CloneList_CloningGenericCollection_NotSupported_Exception,
                                    entry.Value.GetType().Name));
                        }

                        tempIListOfTargetObject[entry.Key] = entryAsICloneable.Clone();
                    }

                    continue;
                }

                if (entry.Value.GetType().Equals(typeof(Stack<>)) ||
                    entry.Value.GetType().Equals(typeof(Queue<>)) ||
                    entry.Value.GetType().Equals(typeof(HashSet<>)))
                {
                    throw new InvalidOperationException(
                        StringFormatter.Format(
                            CultureInfo.InvariantCulture,
                            Resources.TechnicalMessages.CloneBase_CloneList_CloningOfVariousGenericCollectionTypes_NotSupported_Exception,
                            entry.Value.GetType().Name));
                }
                    
                // Value types other than the ones handled above, and reference types not handled
                // above, end here and stop the clone.
                throw new InvalidOperationException(
                    StringFormatter.Format(
                        CultureInfo.InvariantCulture,
                        Resources.TechnicalMessages.CloneBase_CloneList_UnkownType_ShouldNeverHappen_Exception,
                        entry.Value.GetType().Name));
            }
        }
        #endregion Methods

        #region Topics

        #region Copying and comparing

        #region Equality
        /// <summary>
        /// This method will compare two objects for equality by comparing all properties for equality.
        /// All properties (including enumerables) without a setter or a getter will be ignored.
        /// All properties (including enumerables) with the attribute <see cref="PersistenceSpecificAttribute"/> will be ignored.
        /// All other CloneBase-derived-instances and enumerables will be recursively compared.
        /// System.DateTime structs are value types and will thus be compared with the default .NET behavior.
        /// Please notice if you derive from a property, that this may not be detected.
        /// </summary>
        /// <param name="instance">The object to compare deep equality with this instance.</param>
        /// <returns>True if all properties match the other instance property value.</returns>
        public bool DeepEquals(Object instance)
        {
            // A null argument is never deep-equal.
            if (instance == null)
            {
                return false;
            }

            Type type1 = GetType();
            Type type2 = instance.GetType();

            // Types have to be equal.
            if (type1 != type2)
            {
                return false;
            }

            PropertyInfo[] object2Properties = type1.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            PropertyInfo[] object1Properties = type2.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // Store them in a useful collection for easier use:
            Dictionary<string, PropertyInfo> object2PropertyCollection = new Dictionary<string, PropertyInfo>();
            // Properties are indexed by name so each property of this instance can be matched with
            // the same-named one of the other instance.
            foreach (PropertyInfo object2Property in object1Properties)
            {
                object2PropertyCollection.Add(object2Property.Name, object2Property);
            }

            // Loop over all properties required.
            foreach (PropertyInfo object1Property in object2Properties)
            {
                // Get the object2Property from object2's collection to the object1Property:
                object2PropertyCollection.TryGetValue(object1Property.Name, out PropertyInfo object2Property);

                bool hasPersistenceSpecificAttribute = true;
                Object[] attributes = object1Property.GetCustomAttributes(true);

                for (int i = 0; i < attributes.Length; i++)
                {
                    Attribute attribute = (Attribute)attributes[i];
                    if (attribute.GetType() == typeof(PersistenceSpecificAttribute))
                    {
                        hasPersistenceSpecificAttribute = false;
                    }
                }

                // Properties marked PersistenceSpecificAttribute, or without a getter, are left
                // out of the comparison.
                hasPersistenceSpecificAttribute = hasPersistenceSpecificAttribute && object1Property.CanRead;
                if (hasPersistenceSpecificAttribute == false)
                {
                    continue;
                }

                // Check to see if collection implementing supported collection types:
                if (hasPersistenceSpecificAttribute && object1Property.CanRead && IsSupportedCollectionType(object1Property.PropertyType))
                {
                    // The cast assumes the value is an ICollection. That holds for types found by
                    // IsSupportedCollectionType through the ICollection interface.
                    ICollection collection1 = (ICollection)object1Property.GetValue(this, BindingFlags.Public | BindingFlags.Instance, null, null, null);
                    ICollection collection2 = (ICollection)object2Property.GetValue(instance, BindingFlags.Public | BindingFlags.Instance, null, null, null);

                    if (CompareCollections(collection1, collection2) == false)
                    {
                        return false;
                    }
                }
                else if (hasPersistenceSpecificAttribute && object1Property.CanWrite && object1Property.CanRead)
                {
                    object value1 = object1Property.GetValue(this, BindingFlags.Public | BindingFlags.Instance, null, null, null);
                    object value2 = object2Property.GetValue(instance, BindingFlags.Public | BindingFlags.Instance, null, null, null);

                    if (CompareValues(value1, value2) == false)
                    {
                        return false;
                    }
                }
            } // Loop over all properties.

            return true;
        }

        /// <summary>
        /// A type counts as a collection if it implements ICollection, or if it is itself the IList
        /// interface or a two-argument IDictionary interface, matched by name.
        /// </summary>
        private static bool IsSupportedCollectionType(Type propertyType)
        {
            if (propertyType.GetInterface("ICollection") != null)
            {
                return true;
            }

            if (propertyType.IsInterface)
            {
                if (propertyType.Name == "IList" ||
                    propertyType.Name == "IDictionary`2")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Two nulls are equal. Value types use Equals and CloneBase types use DeepEquals. Strings
        /// use ordinal Equals. Any other reference type compares as equal without being inspected.
        /// </summary>
        private static bool CompareValues(Object value1, Object value2)
        {
            if (value1 == null && value2 == null)
            {
                return true;
            }

            if (value1 == null && value2 != null)
            {
                return false;
            }

            // For a non-null value1 and a null value2, Equals and DeepEquals both return false, so
            // that mismatch is caught in these branches.
            if (value1.GetType().IsValueType)
            {
                if (value1.Equals(value2) == false)
                {
                    return false;
                }
            }
            else if (value1.GetType().IsSubclassOf(typeof(CloneBase)))
            {
                CloneBase Cloneable1 = value1 as CloneBase;
                CloneBase Cloneable2 = value2 as CloneBase;

                if (Cloneable1.DeepEquals(Cloneable2) == false)
                {
                    return false;
                }
            }
            else if (value1 is string && !value1.Equals(value2))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Items must have exactly the same runtime type. Nested ICollection items are compared
        /// recursively and everything else goes to CompareValues.
        /// </summary>
        private static bool CompareCollectionItems(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null)
            {
                return true;
            }

            if (obj1 == null && obj2 != null)
            {
                return false;
            }

            if (obj1.GetType() != obj2.GetType())
            {
                return false;
            }

            if (obj1.GetType().GetInterface("ICollection") != null)
            {
                if (CompareCollections((ICollection)obj1, (ICollection)obj2) == false)
                {
                    return false;
                }
            }
            else
            {
                if (CompareValues(obj1, obj2) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Items are paired by enumeration position, so order matters. Example: [1, 2] and [2, 1]
        /// differ. Equal counts are checked first, so both enumerators yield the same number of
        /// items.
        /// </summary>
        private static bool CompareSequencedCollections(ICollection collection1, ICollection collection2)
        {
            if (collection1.Count != collection2.Count)
            {
                return false;
            }

            IEnumerator enumerator1 = collection1.GetEnumerator();
            IEnumerator enumerator2 = collection2.GetEnumerator();

            for (int index = 0; index < collection1.Count; index++)
            {
                enumerator1.MoveNext();
                enumerator2.MoveNext();

                object obj1 = enumerator1.Current;
                object obj2 = enumerator2.Current;

                if (obj1 == null || obj2 != null)
                {
                    if (CompareCollectionItems(obj1, obj2) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    if (obj1 == null && obj2 != null)
                    {
                        return false;
                    }

                    if (obj1 != null && obj2 == null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        [SuppressMessage("Microsoft.Performance", "CA1800", Justification="OL: Casting twice is ok here.")]
        private static bool CompareCollections(ICollection collection1, ICollection collection2)
        {
            // Different counts end the comparison before any item is looked at.
            if (collection1.Count != collection2.Count)
            {
                return false;
            }

            // Generic collections are recognised by their generic type definition, since the
            // runtime type is always a closed one such as Stack<int>.
            Type genericType = collection1.GetType().IsGenericType ? collection1.GetType().GetGenericTypeDefinition() : null;

            // Lists, stacks and queues are compared item by item in order.
            if (collection1 is IList || collection1 is Stack || collection1 is Queue ||
                genericType == typeof(Stack<>) || genericType == typeof(Queue<>))
            {
                if (CompareSequencedCollections(collection1, collection2) == false)
                {
                    return false;
                }
            }
            else if (collection1 is IDictionary)
            {
                IDictionary idictionary1 = (IDictionary)collection1;
                IDictionary idictionary2 = (IDictionary)collection2;

                // For dictionaries only the presence of each key of the first dictionary in the
                // second is checked here. Together with the equal count, this means the key sets
                // match; values are not compared.
                foreach (Object key1 in idictionary1.Keys)
                {
                    if (!idictionary2.Contains(key1))
                    {
                        return false;
                    }
                }
            }
            else if (genericType == typeof(HashSet<>))
            {
                // Each item has to find an equal item in the other set, in both directions.
                foreach (Object item1 in collection1)
                {
                    bool found = false;

                    foreach (Object item2 in collection2)
                    {
                        if (CompareCollectionItems(item1, item2))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found == false)
                    {
                        return false;
                    }
                }

                foreach (Object item2 in collection2)
                {
                    bool found = false;

                    foreach (Object item1 in collection1)
                    {
                        if (CompareCollectionItems(item1, item2))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found == false)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Collection kinds not listed above cannot be compared and throw instead of
                // returning a result.
                throw new InvalidOperationException(
                    Resources.TechnicalMessages.ObjectModelBase_ICollectionTypeNotComparedException);
            }

            return true;
        }
        #endregion Equality
 
        #region Buildup and parsing for Base64
        /// <summary>
        /// <para>This method will build a string out of the integer items,
        /// that is supplied on the public interface and meant to be used by subclasses.</para>
        /// 
        /// <para>It is how the interface for Base64-encoded strings works. It calls the specific Base64-implementation
        /// in this base class - we can rewrite this to be something else (like Binary encoding or something fast)
        /// and the inheritors don't have to change.</para>
        /// </summary>
        /// <param name="intList">The List&amp;htm&amp;; of integer values that are supposed to be serialized
        /// into a string.</param>
        /// <returns>A Base64 encoded string, containing the value of the <paramref name="intList"/> items.</returns>
        protected static string BuildStringFromIntList(List<int> intList)
        {
            // Subclasses call this wrapper so the encoding can change in one place. Strings
            // written with it must be read back with ParseStringToIntList.
            return BuildBase64StringFromIntList(intList);
        }

        /// <summary>
        /// <para>This method will build a List&amp;htm&amp;; out of a string that was built using <see cref="BuildStringFromIntList"/>.
        /// It calls the specific Base64-implementation in this base class - we can rewrite this to be something
        /// else (like Binary encoding or something fast) and the inheritors don't have to change.</para>
        /// </summary>
        /// <param name="intList">An instance (allocated) of a List&amp;htm&amp;; of integer values that will
        /// be populated from the string.</param>
        /// <param name="toParse">A Base64 encoded string, containing the value of the <paramref name="intList"/> items.</param>
        protected void ParseStringToIntList(List<int> intList, string toParse)
        {
            ParseBase64StringToIntList(intList, toParse);
        }

        /// <summary>
        /// <para>This method will build up a string of BINARY (not decimal) values of the items.
        /// The bytes are then encoded in the Base64 format.
        /// The more memory-efficient representation makes having a straightforward CSV string table unnecessary. In comparison
        /// to building a CSV-Int32-String, which requires considerable resources because of all the overhead in building
        /// the additional strings, number conversions and string concatenation, this method is rather faster as long as the values
        /// are of type int and lie within the int32-range!</para>
        /// 
        /// <para>As it is an int, we will assume that we need to allocate 4 bytes per entry in the <paramref name="intList"/>.</para>
        /// </summary>
        /// <param name="intList">A System.Collections.Generic.List&amp;htm&amp;; of int32 integers that will
        /// be serialized into a string. The values need to be within the Int32 range!</param>
        /// <returns>A Base64 encoded string of the contents of the <paramref name="intList"/>.</returns>
        private static string BuildBase64StringFromIntList(List<int> intList)
        {
            // Each Int32 takes exactly 4 bytes in the machine's byte order, as BitConverter writes
            // it. Example on a little-endian machine: [1] gives bytes 01 00 00 00 and the string
            // "AQAAAA==". An empty list gives an empty string.
            const int intLength = 4;

            // The stream is pre-sized to the exact output length, Count times 4 bytes.
            using (MemoryStream result = new MemoryStream(intList.Count * intLength))
            {
                foreach (int entry in intList)
                {
                    byte[] temp = BitConverter.GetBytes(entry);
                    result.Write(temp, 0, temp.Length);
                }

                return Convert.ToBase64String(result.ToArray());
            }
        }

        /// <summary>
        /// Builds a CSV-assembled string of the entries that are stored in <paramref name="intList"/>.
        /// The value is stored as decimal-ASCII-values. This is a memory-consuming operation.
        /// </summary>
        /// <param name="intList">List of integer values that should be serialized into a comma-separated values
        /// string.</param>
        /// <returns>A comma-separated value int32-decimal-ascii-string representation of the integers.</returns>
        protected static string BuildCsvStringFromIntList(List<int> intList)
        {
            StringBuilder result = new StringBuilder();

            // The separator is written after every entry except the last, so there is no trailing
            // separator. Example: [1, -2, 30] gives "1;-2;30". An empty list gives "".
            int entryCount = 0;
            foreach (int entry in intList)
            {
                entryCount++;
                if (entryCount == intList.Count)
                {
                    // Invariant culture keeps the minus sign and digits the same on every machine,
                    // so the parser below can read the text back.
                    result.Append(entry.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    result.Append(entry.ToString(CultureInfo.InvariantCulture) + XmlSeparator);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// This method will parse a string that was build by <see cref="BuildBase64StringFromIntList"/> in this
        /// very base class and fill a Generic Collections List&amp;htm&amp;; of integers with int32-numbers.
        /// </summary>
        /// <param name="intList">The list that will be populated.</param>
        /// <param name="toParse">A Base64 encoded string of the of the Int32-values that need to be build into a list.</param>
        private void ParseBase64StringToIntList(List<int> intList, string toParse)
        {
            const int numEntries = 4;

            // Throws FormatException for text that is not valid Base64 and ArgumentNullException
            // for null. In either case the list is not touched, because clearing happens later.
            byte[] byteArray = Convert.FromBase64String(toParse);

            // Each entry takes 4 bytes. Example: 8 bytes give 2 entries, so the capacity is set to
            // the exact result size.
            int itemLengthCount = byteArray.Length / numEntries;

            intList.Clear();
            intList.Capacity = itemLengthCount;

            int startIndex = 0;
            // The byte count is expected to be a multiple of 4. With a shorter tail, ToInt32
            // throws on the last read and the list keeps the entries read so far.
            while (startIndex < byteArray.Length)
            {
                // Reads in the machine's byte order, so the string must come from a machine with
                // the same order.
                intList.Add(BitConverter.ToInt32(byteArray, startIndex));
                startIndex += numEntries;
            }
        }

        /// <summary>
        ///  This method will parse a string that was build by <see cref="BuildCsvStringFromIntList"/> in this
        /// very base class and build a Generic Collections List&amp;htm&amp;; of integers from int32-numbers. The string needs to be build in the decimal
        /// format and not in hexadecimal.
        /// </summary>
        /// <param name="intList">The list that will be populated.</param>
        /// <param name="toParse">The comma-separated string containing int32 integer numbers in the decimal format.</param>
        protected void ParseCsvStringToIntList(List<int> intList, string toParse)
        {
            // The list is cleared first. On a parse error it holds only the entries read before
            // the bad token.
            intList.Clear();

            // Splits on ';', the same separator BuildCsvStringFromIntList writes.
            string[] entries = toParse.Split(XmlSeparator);

            foreach (string item in entries)
            {
                // Empty tokens are skipped. Example: "1;;2;" gives [1, 2], and "" gives an empty
                // list.
                if (item.Length > 0)
                {
                    try
                    {
                        // Non-numeric tokens and values outside the Int32 range both end up in the
                        // catch below and are reported as InvalidOperationException naming the
                        // token and the type.
                        intList.Add(int.Parse(item, CultureInfo.InvariantCulture));
                    }
                    catch (Exception)
                    {
                        string message = StringFormatter.Format(
                            CultureInfo.InvariantCulture,
                            Resources.TechnicalMessages.ObjectModelBase_NonNumericalTokenFoundException,
                            item,
                            GetType().FullName);

                        throw new InvalidOperationException(message);
                    }
                }
            }
        }

        /// <summary>
        /// <para>This method will build a string out of the long items,
        /// that is supplied on the public interface and meant to be used by subclasses. It is how the interface for
        /// Base64-encoded strings works. It calls the specific Base64-implementation
        /// in this base class - we can rewrite this to be something else (like Binary encoding or something fast)
        /// and the inheritors don't have to change.</para>
        /// </summary>
        /// <param name="longList">The List&amp;htm&amp;; of long values that are supposed to be serialized
        /// into a string.</param>
        /// <returns>A Base64 encoded string, containing the value of the <paramref name="longList"/> items.</returns>
        protected static string BuildStringFromLongList(List<long> longList)
        {
            return BuildBase64StringFromLongList(longList);
        }

        /// <summary>
        /// This method will build a List&amp;htm&amp;; out of a string that was built using <see cref="BuildStringFromLongList"/>.
        /// It calls the specific Base64-implementation in this base class - we can rewrite this to be something
        /// else (like Binary encoding or something fast) and the inheritors don't have to change.
        /// </summary>
        /// <param name="longList">An instance (allocated) of a List&amp;htm&amp;; of long values that will be populated from the string.</param>
        /// <param name="toParse">A Base64 encoded string, containing the value of the <paramref name="longList"/> items.</param>
        protected void ParseStringToLongList(List<long> longList, string toParse)
        {
            ParseBase64StringToLongList(longList, toParse);
        }

        /// <summary>
        /// <para>This method will build up a string of BINARY (not decimal) values of the items.
        /// The bytes are then encoded in the Base64 format.
        /// The more memory-efficient representation makes having a straightforward CSV string table unnecessary. In comparison
        /// to building a CSV-Int64-String, which requires considerable resources because of all the overhead in building
        /// the additional strings, number conversions and string concatenation, this method is rather faster.</para>
        /// 
        /// <para>As it is an Int64, we will assume that we need to allocate 8 bytes per entry in the <paramref name="longList"/>.</para>
        /// </summary>
        /// <param name="longList">A System.Collections.Generic.List&amp;htm&amp;; of Int64 that will be serialized
        /// into a string.</param>
        /// <returns>A Base64 encoded string of the contents of the <paramref name="longList"/>.</returns>
        private static string BuildBase64StringFromLongList(List<long> longList)
        {
            // Each Int64 takes exactly 8 bytes in the machine's byte order. Example on a
            // little-endian machine: [1] gives bytes 01 followed by seven 00 and the string
            // "AQAAAAAAAAA=".
            const int longLength = 8;

            using (MemoryStream result = new MemoryStream(longList.Count * longLength))
            {
                foreach (long entry in longList)
                {
                    byte[] temp = BitConverter.GetBytes(entry);
                    result.Write(temp, 0, temp.Length);
                }

                return Convert.ToBase64String(result.ToArray());
            }
        }

        /// <summary>
        /// Builds a CSV-assembled string of the entries that are stored in <paramref name="longList"/>.
        /// The value is stored as decimal-ASCII-values. This is a memory-consuming operation and should not be used for large strings
        /// where lots of memory is already occupied, in comparison to <see cref="BuildBase64StringFromLongList"/>.
        /// </summary>
        /// <param name="longList">List of long values that should be serialized into a separated values string.</param>
        /// <returns>A separated value int64-decimal-ascii-string representation of the values.</returns>
        private static string BuildCsvStringFromLongList(List<long> longList)
        {
            StringBuilder result = new StringBuilder();

            // Same layout as the Int32 version. Example: [5, -7] gives "5;-7". An empty list gives
            // "".
            int entryCount = 0;
            foreach (long entry in longList)
            {
                entryCount++;
                if (entryCount == longList.Count)
                {
                    result.Append(entry.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    result.Append(entry.ToString(CultureInfo.InvariantCulture) + XmlSeparator);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// This method will parse a string that was build by <see cref="BuildBase64StringFromLongList"/> in this
        /// very base class and fill a Generic Collections List&amp;htm&amp;; of Int64s out of it.
        /// </summary>
        /// <param name="longList">The list that will be populated.</param>
        /// <param name="toParse">The Base64 encoded string containing int64 integer numbers that are to parsed.</param>
        private void ParseBase64StringToLongList(List<long> longList, string toParse)
        {
            const int numEntries = 8;

            // Invalid Base64 throws FormatException before the list is cleared.
            byte[] byteArray = Convert.FromBase64String(toParse);

            // Eight bytes per entry. Example: 16 bytes give 2 entries.
            int itemLengthCount = byteArray.Length / numEntries;

            longList.Clear();
            longList.Capacity = itemLengthCount;

            int startIndex = 0;
            // A byte count that is not a multiple of 8 makes ToInt64 throw on the tail, leaving
            // the entries read so far in the list.
            while (startIndex < byteArray.Length)
            {
                longList.Add(BitConverter.ToInt64(byteArray, startIndex));
                startIndex += numEntries;
            }
        }

        /// <summary>
        ///  This method will parse a string that was build by <see cref="BuildCsvStringFromLongList"/> in this
        /// very base class and build a Generic Collections List&amp;htm&amp;; of Int64s. The string needs to be
        /// build in the decimal format and not in hexadecimal.
        /// </summary>
        /// <param name="longList">The list that will be populated.</param>
        /// <param name="toParse">The comma-separated string containing Int64 numbers to parse.</param>
        private void ParseCsvStringToLongList(List<long> longList, string toParse)
        {
            longList.Clear();

            string[] entries = toParse.Split(XmlSeparator);

            foreach (string item in entries)
            {
                // Empty tokens, including one after a trailing separator, are skipped.
                if (item.Length > 0)
                {
                    try
                    {
                        // Non-numeric tokens and overflow beyond the Int64 range are turned into
                        // InvalidOperationException by the catch below.
                        longList.Add(long.Parse(item, CultureInfo.InvariantCulture));
                    }
                    catch (Exception)
                    {
                        string message = StringFormatter.Format(
                            CultureInfo.InvariantCulture,
                            Resources.TechnicalMessages.ObjectModelBase_NonNumericalTokenFoundException,
                            item,
                            GetType().FullName);

                        throw new InvalidOperationException(message);
                    }
                }
            }
        }

        /// <summary>
        /// <para>This method will build a string of a generic boolean collection into a compact string.
        /// It is not done in an efficient manner since booleans are rather special encoded (minimum of one byte
        /// per boolean is used).</para>
        /// </summary>
        /// <param name="boolList">A boolean generic collections list of booleans that are to be transformed to
        /// a string that can later be read back!</param>
        /// <returns>A ones and zeros-string representing the list of booleans supplied by <paramref name="boolList"/>!</returns>
        protected static string BuildStringFromBoolList(List<bool> boolList)
        {
            // One character per flag, so the string length equals the list count. Example: [true,
            // false, true] gives "101". An empty list gives "".
            StringBuilder boolBuilder = new StringBuilder(boolList.Count);

            foreach (bool entry in boolList)
            {
                if (entry)
                {
                    boolBuilder.Append('1');
                }
                else
                {
                    boolBuilder.Append('0');
                }
            }

            return boolBuilder.ToString();
        }

        /// <summary>
        /// This method will parse a string that was build by <see cref="BuildStringFromBoolList"/> in this
        /// very base class and fill a Generic Collections List&amp;htm&amp;; of booleans.
        /// </summary>
        /// <param name="booleanList">Pass-by-reference instance with an allocated Generic Collections Boolean List
        /// that will be populated with <paramref name="toParse"/>'s boolean entries.</param>
        /// <param name="toParse">Assumes a string build up only of ones and zeros and converts it into a boolean list.</param>
        protected void ParseStringToBoolList(List<bool> booleanList, string toParse)
        {
            // The list is cleared first. An invalid character stops parsing and leaves only the
            // flags read before it.
            booleanList.Clear();
            booleanList.Capacity = toParse.Length;

            // Only '1' and '0' are accepted; any other character, including whitespace, throws.
            // Example: "10 1" fails at the space after adding true and false.
            foreach (char item in toParse)
            {
                if (item == '1')
                {
                    booleanList.Add(true);
                }
                else if (item == '0')
                {
                    booleanList.Add(false);
                }
                else
                {
                    string message = StringFormatter.Format(
                        CultureInfo.InvariantCulture,
                        Resources.TechnicalMessages.ObjectModelBase_NonBooleanTokenFoundException,
                        item,
                        GetType().FullName);

                    throw new InvalidOperationException(message);
                }
            }
        }
        #endregion Buildup and parsing for Base64
        #endregion

    #endregion Topics
    }
}
