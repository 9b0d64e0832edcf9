// Stand-in for the services of the user-management product ("Ralsatra.GalteLin.Services"), which
// is not part of this library and not served here, together with plain sign-in stand-ins for the
// example and the tests: a user table (user names, passwords and roles given to its constructor)
// and a service-user PIN check against a file holding the hashed PIN. They are not a real sign-in
// service: wrong credentials give InvalidCredentials, never success.
namespace Ralsatra.GalteLin.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Ralsatra.ApplicationFramework.Foundation.Security;
    using Ralsatra.ApplicationFramework.Foundation.Utility;
    using Ralsatra.QiaAuth.Model;

    /// <summary>
    /// Checks a user's credentials.
    /// </summary>
    public interface IAuthenticationService
    {
        AuthenticationResult CheckCredentials(string password, string userName);
    }

    /// <summary>
    /// Reads the users' roles.
    /// </summary>
    public interface IUserManagementService
    {
        IEnumerable<string> GetRoles(string userName);
    }

    /// <summary>
    /// One row of a <see cref="UserTable"/>.
    /// </summary>
    public class UserAccount
    {
        public UserAccount(string userName, string password, params string[] roles)
        {
            this.UserName = userName;
            this.Password = password;
            this.Roles = roles;
        }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        public string[] Roles { get; private set; }
    }

    /// <summary>
    /// Sign-in stand-in over a fixed table of users.
    /// </summary>
    public class UserTable : IAuthenticationService, IUserManagementService
    {
        private readonly List<UserAccount> accounts;

        public UserTable(params UserAccount[] accounts)
        {
            this.accounts = new List<UserAccount>(accounts);
        }

        public AuthenticationResult CheckCredentials(string password, string userName)
        {
            UserAccount account = this.accounts.FirstOrDefault(a => a.UserName == userName && a.Password == password);
            if (string.IsNullOrEmpty(userName) || account == null)
            {
                return new AuthenticationResult(AuthenticationStatus.InvalidCredentials, null, new string[0]);
            }

            return new AuthenticationResult(AuthenticationStatus.Success, new UserInfo(account.UserName, DateTime.Now, false), new string[0]);
        }

        public IEnumerable<string> GetRoles(string userName)
        {
            UserAccount account = this.accounts.FirstOrDefault(a => a.UserName == userName);
            return account == null ? new string[0] : account.Roles;
        }
    }

    /// <summary>
    /// Service-user sign-in stand-in: the PIN's hash must equal the hash stored in the given file
    /// (as <see cref="EncryptionHelper.GetHashedString"/> writes it).
    /// </summary>
    public class ServiceUserPinFile : IServiceUserAuthenticationService
    {
        public const string ServiceUserName = "service";

        public AuthenticationResult CheckCredentials(string pin, string fileName)
        {
            return this.Check(this.GetHashedPin(pin) == File.ReadAllText(fileName).Trim());
        }

        public AuthenticationResult UnlockServiceUserSession(string unlockPin, string sessionPin)
        {
            return this.Check(this.GetHashedPin(unlockPin) == sessionPin);
        }

        public string GetHashedPin(string pin)
        {
            return EncryptionHelper.GetHashedString(pin);
        }

        private AuthenticationResult Check(bool pinMatches)
        {
            if (!pinMatches)
            {
                return new AuthenticationResult(AuthenticationStatus.InvalidCredentials, null, new string[0]);
            }

            return new AuthenticationResult(AuthenticationStatus.Success, new UserInfo(ServiceUserName, DateTime.Now, true), new string[0]);
        }
    }
}
