/*
 * Runs the CoreUtil helpers one after another on fixed sample values and prints each result:
 * resources and login settings, conversions of database values, generated SQL text, permission and
 * mobile app text, and journal blobs. The sections share only the start date used by the queries
 * and the trace listener added before LogAppPermissions, which stays attached for the rest of the
 * run. Nothing is checked here; the results to expect are the ones the tests assert.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

using CommonUtil;
using CoreUtil;
using NoahDataObjects;

namespace CoreUtil.Example
{
    /// <summary>
    /// Calls each job of CoreUtil once on sample input and prints what comes back.
    /// </summary>
    public class Program
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Main()
        {
            #region Strings and settings

            // A key the assembly lacks comes back as the key itself, so the next line prints
            // "Missing" rather than failing.
            Console.WriteLine("Resource Welcome: " + ResourceUtility.GetFromResources("Welcome", typeof(Program).Assembly));
            Console.WriteLine("Resource Missing: " + ResourceUtility.GetFromResources("Missing", typeof(Program).Assembly));

            // Named arguments, as LoginSystemInf's constructor asks, so that no two fields swap.
            LoginSystemInf login = new LoginSystemInf(loginSystemEnabled: true, lockAccountAfterBadAtempts: 3, passwordNeverExpires: false,
                passwordExpiresAfter: 90, forcePasswordChange: false, passwordReminder: true, forceStrongPassword: true,
                useNoahLogin: true, useActiveDirectory: false, useOpenID: false, openIDClientId: null, openIDResource: null,
                openIDAuthority: null, openIDRedirectUrl: null, roleOrGroupAdministrator: "Admins", roleOrGroupLevel1User: "Staff",
                roleOrGroupLevel2User: "Guests", allowCreateUserAtLogon: false, requireExportPassword: true, requireExportNote: false);
            Console.WriteLine("LoginSystemInf: enabled " + login.LoginSystemEnabled + ", lock after " + login.LockAccountAfterBadAtempts
                + ", expires after " + login.PasswordExpiresAfter + " days, administrators " + login.RoleOrGroupAdministrator
                + ", export password " + login.RequireExportPassword);

            #endregion

            #region Database values

            // ToByteArray writes the first three groups little-endian; GetDataAsGuid is expected
            // to read 16 such bytes back into the same Guid, so the printed value matches the
            // parsed text.
            byte[] guidBytes = Guid.Parse("00112233-4455-6677-8899-aabbccddeeff").ToByteArray();
            Console.WriteLine("GetDataAsGuid(16 bytes): " + SQLUtilityCE.GetDataAsGuid(guidBytes));
            // As ConversionTests expects, the ticks become a DateTime of unspecified kind that
            // ToUniversalTime treats as local, so the printed time moves by the machine's UTC
            // offset: at UTC+1, 08:30 prints as 07:30.
            Console.WriteLine("GetDataAsDateTime(ticks): " + SQLUtilityCE.GetDataAsDateTime(new DateTime(2026, 12, 13, 8, 30, 0, DateTimeKind.Utc).Ticks.ToString()).ToString("o"));
            // Only the lowest bit counts, so byte 3 prints True where 2 would print False.
            Console.WriteLine("GetDataAsBoolean((byte)3): " + SQLUtilityCE.GetDataAsBoolean((byte)3));
            Console.WriteLine("GetAppDataType(\"x\"): " + SQLUtilityCE.GetAppDataType("x"));
            Console.WriteLine("GetSQLData(\"\") is DBNull: " + (SQLUtilityCE.GetSQLData("") == DBNull.Value));
            // Unlike GetSQLData, which turns DateTime.MinValue into DBNull, the not-null variant
            // returns the date itself.
            Console.WriteLine("GetSQLDataNotNull(DateTime.MinValue): " + SQLUtilityCE.GetSQLDataNotNull(DateTime.MinValue));

            #endregion

            #region Queries

            DateTime start = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);
            ActionFilter filter = new ActionFilter();
            filter.StartDateTime = start;
            // Both bounds are set, so AddActionQueryParms adds a >= and a <= condition on
            // Actions.DateTime for this seven-day window.
            filter.EndDateTime = start.AddDays(7);
            // The last argument picks the SQLite text; false gives the SQL Server form, which
            // reads Comments through convert(varbinary(max), ...).
            Console.WriteLine("BuildActionQuery (SQLite):\n" + DBUtils.BuildActionQuery("Journal", 42, filter, true));
            Console.WriteLine("BuildActionQuery (SQL Server):\n" + DBUtils.BuildActionQuery(null, 42, filter, false));
            Console.WriteLine("BuildUpdatedPatientsQuery:\n" + DBUtils.BuildUpdatedPatientsQuery("Journal", start, null));
            // The array limits the actions to these data type IDs.
            Console.WriteLine("BuildUpdatedActionQuery:\n" + DBUtils.BuildUpdatedActionQuery("Journal", start, start.AddDays(7), new[] { 3, 7 }));
            Console.WriteLine("BuildActionReferencedByQuery:\n" + DBUtils.BuildActionReferencedByQuery("Journal"));
            Console.WriteLine("BuildPatientsFromSessionsQuery:\n" + DBUtils.BuildPatientsFromSessionsQuery("Journal", new[] { 5, 9 }));

            #endregion

            #region Permissions and apps

            AppPermission[] aps = DBUtils.GetDefaultAppPermissions();
            Array.Sort(aps, DBUtils.CmpPermissionID);
            Console.Write("FormatAppPermissions:\n" + DBUtils.FormatAppPermissions(aps));
            // LogAppPermissions writes through Trace, so this listener must be added before that
            // call for its output to reach the console.
            Trace.Listeners.Add(new ConsoleTraceListener());
            Console.WriteLine("MakeAppPermission, written by LogAppPermissions to Trace:");
            DBUtils.LogAppPermissions(new[] { DBUtils.MakeAppPermission(10, "Sample", DataType.Boolean, false, true, true, 0, 0) });
            Console.WriteLine("FormatPermissionIDs: " + DBUtils.FormatPermissionIDs(new[] { 2, 5 }));
            // The tests expect module 0 to pass and -1 to fail, so these lines print True and then
            // False.
            Console.WriteLine("CheckAppPermissionsArgs(module 1): " + DBUtils.CheckAppPermissionsArgs("Example", 1, new[] { 2, 5 }));
            Console.WriteLine("CheckAppPermissionsArgs(module -1): " + DBUtils.CheckAppPermissionsArgs("Example", -1, new[] { 2, 5 }));

            MobileApp android = new MobileApp();
            android.AppType = AppType.Android;
            android.Data = "com.example.records";
            MobileApp ios = new MobileApp();
            ios.AppType = AppType.iOS;
            ios.Data = "id123456";
            Console.Write("FormatMobileApps:\n" + DBUtils.FormatMobileApps(new[] { android, ios }));

            #endregion

            #region Actions and journal blobs

            // The patient gets only the given ID and the section is empty; the action passed in is
            // kept as it is.
            ActionEx ae = DBUtils.ActionToActionEx(42, new NoahDataObjects.Action());
            Console.WriteLine("ActionToActionEx: patient " + ae.patient.PatientID + ", section \"" + ae.section + "\"");

            // A journal blob holds its text's UTF-16 bytes in reverse order.
            byte[] text = Encoding.Unicode.GetBytes("Audiogram taken");
            byte[] blob = (byte[])text.Clone();
            Array.Reverse(blob);
            Console.WriteLine("GetStringFromJournalBlob(matching MD5): " + DBUtils.GetStringFromJournalBlob(blob, Convert.ToHexString(MD5.HashData(text))));
            // This hashes the stored, reversed bytes rather than the text, so neither the MD5 nor
            // the SHA-256 of the text matches and False is expected.
            Console.WriteLine("GetStringFromJournalBlob(other hash): " + DBUtils.GetStringFromJournalBlob(blob, Convert.ToHexString(SHA256.HashData(blob))));

            #endregion
        }
    }
}
