using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Ralsatra.ApplicationFramework.Foundation.Model
{
	/// <summary>
	/// Base class for all model classes. Defines an ID property that can be used to identify an instance of this model and to find
	/// one from another idmeans of indentification.
	/// </summary>
	[Serializable]
	public abstract class ObjectModelBase : CloneBase
		{
		/// <summary>
		/// Class constructor to provide a means of creating a new object without any subsequent object initializing required for this model.
		/// </summary>
		protected ObjectModelBase()
			{
			}

		#region Properties

        /// <summary>
		/// Unique identifier for the model.
		/// </summary>
		[XmlIgnore]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public virtual int Id
			{
			// Id is left out of XML serialization and hidden from designer serialization, so those
			// serializers do not carry it; an instance whose Id was never set reports 0.
			get => _id;
            set => _id = value;
            }

		#endregion

		#region Private Fields

		private int _id;

		#endregion Private Fields
		}
	}
