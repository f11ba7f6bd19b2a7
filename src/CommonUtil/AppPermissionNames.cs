/*
 * Pairs each default application permission's ID with its name: the constants in the two regions
 * match up in order, and the tests expect GetDefaultAppPermissions, sorted by ID, to list exactly
 * these nine pairs.
 */
namespace CommonUtil
{
    /// <summary>
    /// IDs and names of the default application permissions, in the order that
    /// DBUtils.GetDefaultAppPermissions lists them. Each name is its constant's name without Perm.
    /// </summary>
    public class AppPermissionNames
    {
        #region Permission IDs

        /// <summary>
        /// The IDs run from 1 to 9 without gaps, the order the formatted permission list follows.
        /// </summary>
        public const int EnableExportModulePermID = 1;
        public const int EnableImportModulePermID = 2;
        public const int EnableListBoxPermID = 3;
        public const int EnableAddEditModulePermID = 4;
        public const int EnableFaxModulePermID = 5;
        public const int EnableEmailModulePermID = 6;
        public const int EnableEditAfterMarkPermID = 7;
        public const int EnableMarkExportedPermID = 8;
        public const int AutoLogoutAfterExportPermID = 9;

        #endregion

        #region Permission names

        /// <summary>
        /// Each value appears quoted in its line of FormatAppPermissions' output, so renaming one
        /// changes that text.
        /// </summary>
        public const string EnableExportModulePerm = "EnableExportModule";
        public const string EnableImportModulePerm = "EnableImportModule";
        public const string EnableListBoxPerm = "EnableListBox";
        public const string EnableAddEditModulePerm = "EnableAddEditModule";
        public const string EnableFaxModulePerm = "EnableFaxModule";
        public const string EnableEmailModulePerm = "EnableEmailModule";
        public const string EnableEditAfterMarkPerm = "EnableEditAfterMark";
        public const string EnableMarkExportedPerm = "EnableMarkExported";
        public const string AutoLogoutAfterExportPerm = "AutoLogoutAfterExport";

        #endregion
    }
}
