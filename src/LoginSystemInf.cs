using System.Runtime.CompilerServices;

using NoahDataObjects;

namespace CoreUtil
{
    /// <summary>
    /// Settings holder for login and export policy. The parameterless constructor leaves every
    /// field at its default: false, 0 or null.
    /// </summary>
    public class LoginSystemInf
    {
        #region login System parameters

        public bool LoginSystemEnabled;            // Is the new login system enabled?
        public int LockAccountAfterBadAtempts; // After how many bad attempts should the account be locked? (0 - will never lock)

        public bool PasswordNeverExpires;     // Does the password expire?
        public int PasswordExpiresAfter;       // After what time with no change should the password expire? (in days)

        public bool ForcePasswordChange; // Should the password be changed after each login?  


        public bool PasswordReminder; // Should there be a button for password reminder on the login page?

        public bool ForceStrongPassword;   // Should users be required to have a strong password?

        /// <summary>
        /// These three are independent flags; nothing here stops more than one from being set.
        /// </summary>
        public bool UseNoahLogin;          // Should user validation be done with NOAH (SQLite) DB?  
        public bool UseActiveDirectory;    // Should user validation be done with MS Active Directory  
        public bool UseOpenID;             // Should user validation be done with OpenID    

        // OpenID
        public string OpenIDClientId;
        public string OpenIDResource;
        public string OpenIDAuthority;
        public string OpenIDRedirectUrl;

        // Roles or Groups
        public string RoleOrGroupAdministrator; // Define Role or Group for a specific user level in your system.
        public string RoleOrGroupLevel1User; // Account under specified Role or Group will be assigned the appropriate user level during account creation.
        public string RoleOrGroupLevel2User;

        public bool AllowCreateUserAtLogon;				// account made at login
        #endregion


        /// <summary>
        /// The export settings sit outside the login region but are set by the same constructor.
        /// </summary>
        public bool RequireExportPassword;

        public bool RequireExportNote;



        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoginSystemInf()
        {

        }

        /// <summary>
        /// Assigns every field from its argument in declaration order. Many adjacent bools and
        /// strings share types, so swapping two compiles without error; named arguments at call
        /// sites avoid that.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoginSystemInf(bool loginSystemEnabled, int lockAccountAfterBadAtempts, bool passwordNeverExpires, int passwordExpiresAfter, bool forcePasswordChange, bool passwordReminder, bool forceStrongPassword, bool useNoahLogin, bool useActiveDirectory, bool useOpenID,    string openIDClientId,    string openIDResource,    string openIDAuthority,    string openIDRedirectUrl,    string roleOrGroupAdministrator,    string roleOrGroupLevel1User, string roleOrGroupLevel2User, bool allowCreateUserAtLogon, bool requireExportPassword, bool requireExportNote)
        {
            LoginSystemEnabled = loginSystemEnabled;
            LockAccountAfterBadAtempts = lockAccountAfterBadAtempts;
            PasswordNeverExpires = passwordNeverExpires;
            PasswordExpiresAfter = passwordExpiresAfter;
            ForcePasswordChange = forcePasswordChange;
            PasswordReminder = passwordReminder;
            ForceStrongPassword = forceStrongPassword;
            UseNoahLogin = useNoahLogin;
            UseActiveDirectory = useActiveDirectory;
            UseOpenID = useOpenID;
            OpenIDClientId = openIDClientId;
            OpenIDResource = openIDResource;
            OpenIDAuthority = openIDAuthority;
            OpenIDRedirectUrl = openIDRedirectUrl;
            RoleOrGroupAdministrator = roleOrGroupAdministrator;
            RoleOrGroupLevel1User = roleOrGroupLevel1User;
            RoleOrGroupLevel2User = roleOrGroupLevel2User;
            AllowCreateUserAtLogon = allowCreateUserAtLogon;
            RequireExportPassword = requireExportPassword;
            RequireExportNote = requireExportNote;
        }
    }
}
