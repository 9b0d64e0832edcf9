namespace Ralsatra.ApplicationFramework.Foundation.AsyncServices
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Provides a unique identifier of a service
    /// </summary>
    public class ServiceHandle
    {
        #region fields

        /// <summary>
        /// Each instance gets a fresh Guid, so two handles are equal only when one was copied from
        /// the other, never by separate construction.
        /// </summary>
        private readonly Guid id = Guid.NewGuid();

        #endregion

        #region construction

        /// <summary>
        /// Constructor
        /// </summary>
        public ServiceHandle()
        {
        }

        #endregion

        /// <summary>
        /// Provides the id of the service, holding this handle
        /// </summary>
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Returns true if the otherObject is also a ServiceHandle and holds the same id
        /// </summary>
        /// <param name="otherObject">The other object, that should be compared with this</param>
        /// <returns>true, if otherObject contains the same id as this</returns>
        public override bool Equals(object otherObject)
        {
            if (otherObject == null)
            {
                return false;
            }

            ServiceHandle otherServiceHandle = otherObject as ServiceHandle;

            if (otherServiceHandle == null)
            {
                return false;
            }

            // Equality is by Id only, consistent with GetHashCode, so a handle works as a
            // dictionary key across copies of the reference.
            return Id == otherServiceHandle.Id;
        }

        /// <summary>
        /// Returns true if the otherServiceHandle is not a null object and holds the same id
        /// </summary>
        /// <param name="otherServiceHandle">The other object, that should be compared with this</param>
        /// <returns>true, if otherServiceHandle contains the same id as this</returns>
        public bool Equals(ServiceHandle otherServiceHandle)
        {
            if (otherServiceHandle == null)
            {
                return false;
            }

            return Id == otherServiceHandle.Id;
        }

        /// <summary>
        /// Returns true, if leftServiceHandle is identical to rightServiceHandle or has the same id
        /// </summary>
        /// <param name="leftServiceHandle">Left operand of ==</param>
        /// <param name="rightServiceHandle">Right operand of ==</param>
        /// <returns>true, if leftServiceHandle and rightServiceHandle contain the same if</returns>
        public static bool operator ==(ServiceHandle leftServiceHandle, ServiceHandle rightServiceHandle)
        {
            // The reference check covers both-null, which returns true; it must come before the
            // null check below.
            if (Object.ReferenceEquals(leftServiceHandle, rightServiceHandle))
            {
                return true;
            }

            // ReferenceEquals is used instead of == to avoid recursing into this operator.
            if (Object.ReferenceEquals(leftServiceHandle, null) || Object.ReferenceEquals(rightServiceHandle, null))
            {
                return false;
            }

            return leftServiceHandle.Id == rightServiceHandle.Id;
        }

        /// <summary>
        /// Returns true, if leftServiceHandle is not identical to rightServiceHandle or does not have the same id
        /// </summary>
        /// <param name="leftServiceHandle">Left operand of !=</param>
        /// <param name="rightServiceHandle">Right operand of !=</param>
        /// <returns>true, if leftServiceHandle and rightServiceHandle do not contain the same id</returns>
        public static bool operator !=(ServiceHandle leftServiceHandle, ServiceHandle rightServiceHandle)
        {
            return !(leftServiceHandle == rightServiceHandle);
        }

        /// <summary>
        /// Gets the hash code of the holded id
        /// </summary>
        /// <returns>The hash code of the holded id</returns>
        public override int GetHashCode()
        {
            // Must stay in step with Equals: both depend solely on Id.
            return Id.GetHashCode();
        }

        /// <summary>
        /// Returns a string presentation of the holded id
        /// </summary>
        /// <returns>The string representation of the holded id</returns>
        public override string ToString()
        {
            // Returns the Guid text, useful for logging a run without exposing the handle object.
            return Id.ToString();
        }
    }
}
