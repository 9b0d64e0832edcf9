using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Ralsatra.ApplicationFramework.Internationalization;
using Ralsatra.ApplicationFramework.Foundation.Resources;

namespace Ralsatra.ApplicationFramework.Foundation.Model
{
	/// <summary>
	/// Defines a basic implementation of INotifyPropertyChanged that allows derived types to easily raise the event,
	/// also allows derived types to insert their own PropertyChanged subscriptions just before this class subscribes to itself, 
	/// so that derived types are being kept informed about property changes before this class or outside subscribers are.
	/// </summary>
	[Serializable]
	public abstract class PropertyChangedBase : INotifyPropertyChanged
        {
		/// <summary>
		/// Shared by all instances and derived types. Keys are the type's full name, a space and
		/// the property name, and only names that were found are stored.
		/// </summary>
		[NonSerialized]
		private static readonly HashSet<string> AlreadyCoveredProperties;

		/// <summary>
		/// Not serialized, so a deserialized instance starts with no subscribers.
		/// </summary>
		[NonSerialized]
		private PropertyChangedEventHandler _childObjectsPropertyChangedEventHandler;

		/// <summary>
		/// PropertyChanged event to fire every time a new property value is set.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged
			{
			// Builds a new combined delegate and retries until CompareExchange confirms no other
			// thread replaced the field between the read and the write.
			add
				{
				PropertyChangedEventHandler current = _childObjectsPropertyChangedEventHandler;
				PropertyChangedEventHandler previous;
				do
					{
					previous = current;
					PropertyChangedEventHandler combined = (PropertyChangedEventHandler) Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(ref _childObjectsPropertyChangedEventHandler, combined, previous);
					}
				while (current != previous);
				}
			// Mirrors add. Removing a handler that was never subscribed leaves the field
			// unchanged.
			remove
				{
				PropertyChangedEventHandler current = _childObjectsPropertyChangedEventHandler;
				PropertyChangedEventHandler previous;
				do
					{
					previous = current;
					PropertyChangedEventHandler reduced = (PropertyChangedEventHandler) Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(ref _childObjectsPropertyChangedEventHandler, reduced, previous);
					}
				while (current != previous);
				}
			}

		/// <summary>
		/// Raises a change notification indicating that the specified property has changed.
		/// </summary>
		/// <param name="propertyName"> Name of the property that has been changed. </param>
		protected void OnPropertyChanged( string propertyName )
			{
			// Copied to a local so that a concurrent unsubscribe clearing the field cannot cause a
			// NullReferenceException between the check and the call.
			PropertyChangedEventHandler p = _childObjectsPropertyChangedEventHandler;
			if (p != null)
				p( this, new PropertyChangedEventArgs( propertyName ) );
			}

		/// <summary>
		/// Propagates the PropertyChanged event.
		/// </summary>
		/// <param name="propertyName"> Name of the property that has been changed. </param>
		internal void InstigatePropertyChanged(string propertyName)
			{
			// OnPropertyChanged is protected, so this lets types in the same assembly raise the
			// event on another instance.
			OnPropertyChanged(propertyName);
			}

		/// <summary>
		/// Unregisters the children's subscription to our event.
		/// </summary>
		/// <remarks> This is being needed to resolve situations where a strong parent-child reference is being kept alive no matter what. </remarks>
		protected void RemovePropertyChangedSubscription()
			{
			// Drops every subscriber so that subscribing objects are no longer reachable through
			// this instance.
			if (_childObjectsPropertyChangedEventHandler != null)
				{
				PropertyChanged -= _childObjectsPropertyChangedEventHandler;
				_childObjectsPropertyChangedEventHandler = null;
				}
			}

		/// <summary>
		/// Calls to this method are removed from non-DEBUG builds, including evaluation of their
		/// arguments.
		/// </summary>
		[Conditional( "DEBUG" )]
		private void CheckPropertyName( string propertyName )
			{
			// Verify that the property name we're referring to is valid.  
            // Only do this in debug calls as it requires reflection, which is too slow for regular runtimes.
            if (!this.IsDefinedPropertyName(propertyName))
				throw new InvalidOperationException( StringFormatter.Format( System.Globalization.CultureInfo.InvariantCulture, TechnicalMessages.PropertyIsNotDefinedOnTypeException, propertyName ) );
			}

        /// <summary>
        /// Validates whether or not a certain class property is defined.
        /// </summary>
        /// <param name="propertyName">Property name of the property in question.</param>
        /// <returns>True if it exists, False if it doesn't.</returns>
		protected bool IsDefinedPropertyName(string propertyName)
			{
			Type t = this.GetType();
			// For example, a type "Ns.Sample" and the property "Weight" give the key "Ns.Sample
			// Weight", so the same name on different types is cached separately.
			string propertyKey = t.FullName + " " + propertyName;
			// The cache is shared by all instances, so it is only used under its lock.
			lock (AlreadyCoveredProperties)
				{
				if (AlreadyCoveredProperties.Contains(propertyKey))
					return true;
				}

			// TypeDescriptor also reports properties supplied by custom type descriptors. A name
			// that is not found is not cached and is looked up again on every call.
			PropertyDescriptorCollection propertyDescriptorCollection = TypeDescriptor.GetProperties(this);
			PropertyDescriptor propertyDescriptor = propertyDescriptorCollection[propertyName];
			if (propertyDescriptor != null)
				{
				lock (AlreadyCoveredProperties)
					AlreadyCoveredProperties.Add(propertyKey);
				return true;
				}
			return false;
			}

        static PropertyChangedBase()
            {
            AlreadyCoveredProperties = new HashSet<string>();
            }

        }
	}
