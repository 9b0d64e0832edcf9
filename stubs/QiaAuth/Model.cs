// Stand-in for the model of the sign-in product ("Ralsatra.QiaAuth.Model"), which is not part of
// this library and not served here: the result of a credentials check, with only the members the
// session controllers use.
namespace Ralsatra.QiaAuth.Model
{
    using System;

    /// <summary>
    /// The outcome of a credentials check.
    /// </summary>
    public enum AuthenticationStatus
    {
        Success,
        InvalidCredentials,
    }

    /// <summary>
    /// A signed-in user.
    /// </summary>
    public class UserInfo
    {
        public UserInfo(string userName, DateTime loginTime, bool isServiceUser)
        {
            this.UserName = userName;
            this.LoginTime = loginTime;
            this.IsServiceUser = isServiceUser;
        }

        public string UserName { get; private set; }

        public DateTime LoginTime { get; private set; }

        public bool IsServiceUser { get; private set; }
    }

    /// <summary>
    /// The result of a credentials check: the status and, on success, the user.
    /// </summary>
    public class AuthenticationResult
    {
        public AuthenticationResult(AuthenticationStatus status, UserInfo userInformation, string[] permissions)
        {
            this.Status = status;
            this.UserInformation = userInformation;
            this.Permissions = permissions;
        }

        public AuthenticationStatus Status { get; private set; }

        public UserInfo UserInformation { get; private set; }

        public string[] Permissions { get; private set; }
    }
}
