namespace Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers
{
    /// <summary>
    ///     Wrapper class, which is required for the password due to the save serialization of the SecureString.
    /// </summary>
    public class PasswordWrapper
    {
        /// <summary>
        ///     The actual password value.
        /// </summary>
        private string password;

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordWrapper"/> class.
        /// </summary>
        public PasswordWrapper()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordWrapper"/> class.
        /// </summary>
        /// <param name="password">The password.</param>
        public PasswordWrapper(string password)
        {
            this.Password = password;
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password
        {
            get
            {
                return this.password;
            }

            set
            {
                this.password = value;
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current instance.</param>
        /// <returns><c>true</c> if both are equal; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // No == operator is defined, so this compares references.
            if (this == obj)
            {
                return true;
            }

            var tmp = obj as PasswordWrapper;

            if (tmp == null)
            {
                return false;
            }

            // Ordinal string comparison; two wrappers with null passwords are equal.
            return this.Password == tmp.Password;
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Matches Equals: equal passwords give equal hash codes, and null maps to 0. Changing
            // Password while the instance is a dictionary key loses it.
            return this.Password == null ? 0 : this.Password.GetHashCode();
        }

        /// <summary>
        /// Performs the conversion <see cref="System.Object"/> to <see cref="System.String"/>.
        /// </summary>
        /// <returns>The converted value.</returns>
        public override string ToString()
        {
            // Only the type name is returned, so the password text never appears in string output,
            // such as logs.
            return this.GetType().ToString();
        }
    }
}
