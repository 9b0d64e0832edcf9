using Ralsatra.QiaAuth.Model;

namespace Ralsatra.ApplicationFramework.Foundation.Security
{
    /// <summary>
    /// The session of a signed-in user.
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Session"/> class.
        /// </summary>
        /// <param name="user">The signed-in user.</param>
        /// <param name="mode">The mode the application runs in for this session.</param>
        public Session(UserInfo user, ApplicationMode mode)
        {
            this.CurrentUser = user;
            this.Mode = mode;
        }

        /// <summary>
        /// Gets the signed-in user.
        /// </summary>
        public UserInfo CurrentUser { get; private set; }

        /// <summary>
        /// Gets the mode the application runs in for this session.
        /// </summary>
        public ApplicationMode Mode { get; private set; }

        /// <summary>
        /// Gets or sets the hashed PIN of a service user's session; null for other users.
        /// </summary>
        public string ServiceUserPin { get; set; }
    }
}
