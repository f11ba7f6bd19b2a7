/*
 * Builds SQL text for patient and action queries, turns app-permission and mobile-app arrays into
 * JSON-like text for display and tracing, and runs a hash check on a journal blob on a background
 * worker thread. The query builders put their inputs straight into the SQL string with
 * StringBuilder or string concatenation. Date fitting, WHERE fragments and filter clauses come
 * from Rescale, NVPairList, ActionQueryParms and SQLUtilityCE. MakeAppPermission fills
 * GetDefaultAppPermissions, and that array can go to FormatAppPermissions or LogAppPermissions,
 * which format each element with FormatAppPermission. The journal blob check passes its input and
 * result through static fields and two AutoResetEvents between GetStringFromJournalBlob and its
 * worker thread, with a lock that lets only one caller run at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

using CommonUtil;
using NoahDataObjects;

namespace CoreUtil
{
    public class DBUtils
    {
        #region SQL

        /// <summary>
        /// Column list to search patientsquery result.
        /// </summary>
        public static readonly string[] SQLSearchColumns = {
              "PatientID"
            , "LastName"
            , "FirstName"
            , "MiddleInit"
            , "Title"
            , "PostName"
            , "Birthdate"
            , "YearOfBirth"
            , "Gender"
            , "Addr1"
            , "Addr2"
            , "Addr3"
            , "City"
            , "State"
            , "ZipCode"
            , "Phone"
            , "Flags"
            , "MRN"
            , "SecurityLevel"
            , "SecurityData"
            , "MRNIssuer"
            , "PatientUID"
        };

        /// <summary>
        /// Holds the same 22 names as SQLSearchColumns, each prefixed with "Patients.". As a
        /// SortedDictionary, its keys enumerate in sorted order rather than in the SQLSearchColumns
        /// order.
        /// </summary>
        public static readonly SortedDictionary<string, string> SQLPatientsColumnsMap = // Mapping from table column name to Plain Old Table.Column
            new SortedDictionary<string, string>
            {
                { "PatientID",      "Patients.PatientID" },
                { "LastName",       "Patients.LastName" },
                { "FirstName",      "Patients.FirstName" },
                { "MiddleInit",     "Patients.MiddleInit" },
                { "Title",          "Patients.Title" },
                { "PostName",       "Patients.PostName" },
                { "Birthdate",      "Patients.Birthdate" },
                { "YearOfBirth",    "Patients.YearOfBirth" },
                { "Gender",         "Patients.Gender" },
                { "Addr1",          "Patients.Addr1" },
                { "Addr2",          "Patients.Addr2" },
                { "Addr3",          "Patients.Addr3" },
                { "City",           "Patients.City" },
                { "State",          "Patients.State" },
                { "ZipCode",        "Patients.ZipCode" },
                { "Phone",          "Patients.Phone" },
                { "Flags",          "Patients.Flags" },
                { "MRN",            "Patients.MRN" },
                { "SecurityLevel",  "Patients.SecurityLevel" },
                { "SecurityData",   "Patients.SecurityData" },
                { "MRNIssuer",      "Patients.MRNIssuer" },
                { "PatientUID",     "Patients.PatientUID" },
               };

        /// <summary>
        /// Comma-separated select list with no leading or trailing comma. Only ActionID, PatientID
        /// and SessionID carry the Actions. prefix, so the other names are resolved by column name
        /// alone in whatever tables the query joins.
        /// </summary>
        public static readonly string ActionSelectColumns =
              "Actions.ActionID"
            + ", Actions.PatientID"
            + ", GUID"
            + ", DateTime"
            + ", SectionID"
            + ", Actions.SessionID"
            + ", ItemID"
            + ", Comments"
            + ", Changeable"
            + ", Private"
            + ", Confidential"
            + ", DataTypeID"
            + ", DataBlobID"
            + ", EncryptionAlgorithmID"
            + ", HashAlgorithmID"
            + ", Hash"
            + ", Expired"
            + ", UpdateTimestamp"
            + ", UpdateGUID"
            ;

        #endregion

        #region App Permissions


        /// <summary>
        /// Form an AppPermission object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AppPermission MakeAppPermission(int permissionID, string name, DataType type, bool required, bool def, bool readOnly, int minLength, int maxLength)
        {
            // Copies each argument into the matching field and returns the new object. The last
            // argument is stored in Maxlength, spelled as the property is named.
            AppPermission ap = new AppPermission();

            ap.PermissionID = permissionID;
            ap.Name = name;
            ap.Type = type;
            ap.Required = required;
            ap.Default = def;
            ap.ReadOnly = readOnly;
            ap.MinLength = minLength;
            ap.Maxlength = maxLength;

            return ap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AppPermission[] GetDefaultAppPermissions()
        {
            // Returns nine permissions. Each one is Boolean, required, defaults to false, is not
            // read-only, and has zero minimum and maximum lengths. A new array is built on every
            // call, so callers may change it freely.
            AppPermission[] ap =
            {
				MakeAppPermission(AppPermissionNames.EnableExportModulePermID,      AppPermissionNames.EnableExportModulePerm,      DataType.Boolean,        true,  false, false, 0, 0),
				MakeAppPermission(AppPermissionNames.EnableImportModulePermID,      AppPermissionNames.EnableImportModulePerm,      DataType.Boolean,        true,  false, false, 0, 0),
				MakeAppPermission(AppPermissionNames.EnableListBoxPermID,           AppPermissionNames.EnableListBoxPerm,           DataType.Boolean,        true,  false, false, 0, 0),
				MakeAppPermission(AppPermissionNames.EnableAddEditModulePermID,     AppPermissionNames.EnableAddEditModulePerm,     DataType.Boolean,        true,  false, false, 0, 0),
				MakeAppPermission(AppPermissionNames.EnableFaxModulePermID,         AppPermissionNames.EnableFaxModulePerm,         DataType.Boolean,        true,  false, false, 0, 0),
				MakeAppPermission(AppPermissionNames.EnableEmailModulePermID,       AppPermissionNames.EnableEmailModulePerm,       DataType.Boolean,        true,  false, false, 0, 0),
				MakeAppPermission(AppPermissionNames.EnableEditAfterMarkPermID,     AppPermissionNames.EnableEditAfterMarkPerm,     DataType.Boolean,        true,  false, false, 0, 0),
                MakeAppPermission(AppPermissionNames.EnableMarkExportedPermID,      AppPermissionNames.EnableMarkExportedPerm,      DataType.Boolean,        true,  false, false, 0, 0),
                MakeAppPermission(AppPermissionNames.AutoLogoutAfterExportPermID,   AppPermissionNames.AutoLogoutAfterExportPerm,   DataType.Boolean,        true,  false, false, 0, 0)
            };

            return ap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogAppPermissions(AppPermission[] ap)
        {
            // Writes the JSON-like text from FormatAppPermissions to the trace listeners. For a
            // null or empty array this is an empty line.
            System.Diagnostics.Trace.WriteLine(FormatAppPermissions(ap));
        }

        #endregion

        #region Setting up queries

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String BuildActionQuery(string DBPrefix, int PatientID, ActionFilter ActionFilter, bool isSQLite)
        {
            StringBuilder sb = new StringBuilder();
            // DISTINCT drops duplicate rows that the optional join to the DBPrefix table can
            // produce when it matches one action more than once.
            sb.Append("SELECT DISTINCT ");
            sb.Append(
                  "Actions.ActionID"
                + ", Actions.PatientID"
                + ", GUID"
                + ", DateTime"
                + ", SectionID"
                + ", Actions.SessionID"
                + ", ItemID"
                + ", "
            );

            //Bug fixing for SQLite there, because columm 'Comments' requests more space than in SQL.
            //And also it is important to follow column names in table. Locations of columns are different for SQLite and SQL
            //Wrong behaviour was seen on Bug 4321 - 64-byte Lacerations in the Trauma exam add 64-bytes of garbage to the log
            if (isSQLite)
                sb.Append("lower(hex(cast(Comments as blob))) as Comments, ");
            else
                sb.Append("lower(convert(varchar(max),convert(varbinary(max), Comments),2)) as Comments, ");

            // The rest of the columns follow in the same order as in ActionSelectColumns, so this
            // query returns the same column names and order. The one difference is Comments, which
            // comes back as lowercase hex text; for example, the bytes 4A 0A read as "4a0a".
            sb.Append(
                  "Changeable"
                + ", Private"
                + ", Confidential"
                + ", DataTypeID"
                + ", DataBlobID"
                + ", EncryptionAlgorithmID"
                + ", HashAlgorithmID"
                + ", Hash"
                + ", Expired"
                + ", UpdateTimestamp"
                + ", UpdateGUID"
                + " FROM Actions"
            );

            // A null or empty DBPrefix means no join, so all of the patient's actions are
            // eligible. Otherwise only actions that have a row in the named table are kept.
            if (DBPrefix != null && !DBPrefix.Equals(""))
                sb.Append(" INNER JOIN " +  DBPrefix + " ON Actions.ActionID = "+ DBPrefix + ".ActionID");

            // PatientID is an int placed directly in the text. For example, 42 gives " WHERE
            // (Actions.PatientID=42)". Any filter conditions are appended after this clause.
            sb.Append(" WHERE (Actions.PatientID=" + PatientID + ")");

            // Appends the ActionFilter conditions to sb. SQLUtilityCE.MinSqlDate is passed as the
            // earliest date.
            ActionQueryParms.AddActionQueryParms(sb, ActionFilter, SQLUtilityCE.MinSqlDate);

            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String BuildUpdatedPatientsQuery(string DBPrefix, DateTime StartDateTime, DateTime? EndDateTime)
        {
            // Normalize the dates followed by upper and lower boundaries, sqlmin and sqlmax, and earliest observed epoch date
            CommonUtil.Rescale.FitToSqlParameters(DBPrefix, true, ref StartDateTime, ref EndDateTime);

            // Returns one row per patient whose actions in the DBPrefix table are current (not
            // replaced, not deleted) and have an update timestamp in the fitted range.
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT\n DISTINCT\n ");
            sb.AppendLine("Actions.PatientID");
            sb.AppendLine(",Patients.MRN");
            sb.AppendLine(",Patients.LastName");
            sb.AppendLine(",Patients.FirstName");
            sb.AppendLine(",Patients.Birthdate");
            sb.AppendLine(",Patients.PatientUID FROM Actions");
            sb.AppendLine(" INNER JOIN Patients ON Actions.PatientID=Patients.PatientID");
            // DBPrefix is not checked for null here, unlike BuildActionQuery, so callers must pass
            // a table name.
            sb.AppendLine(" INNER JOIN " + DBPrefix + " ON Actions.ActionID=" + DBPrefix + ".ActionID");

            // Only the Journal table also joins JournalBlob, so a journal row with no matching
            // blob is left out of the result.
            if (DBPrefix == "Journal")
                sb.AppendLine(" INNER JOIN JournalBlob ON Journal.JournalBlobID=JournalBlob.JournalBlobID");

            sb.Append(" WHERE Actions.ReplaceID IS NULL\n AND (Actions.Deleted IS NULL OR Actions.Deleted=0)");
            sb.AppendLine(" AND Actions.UpdateTimestamp IS NOT NULL");

            // The start bound is always added. The end bound is added only when EndDateTime has a
            // value, so a null end leaves the range open at the top. GetSQLData turns both dates
            // into UTC values.
            NVPairList wd = new NVPairList();
            wd.AddNV("Actions.UpdateTimestamp", 3, SQLUtilityCE.GetSQLData(StartDateTime));
            if (EndDateTime != null)
                wd.AddNV("Actions.UpdateTimestamp", 4, SQLUtilityCE.GetSQLData((DateTime)EndDateTime));

            // GetWhereStr(true) output is appended right after the fixed conditions. The fixed
            // WHERE clause already exists, so its text must join onto that clause.
            sb.AppendLine(wd.GetWhereStr(true));

            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildUpdatedActionQuery(string DBPrefix, DateTime StartDateTime, DateTime? EndDateTime, int[] DataTypes)
        {
            // Normalize the dates followed by upper and lower boundaries, sqlmin and sqlmax, and earliest observed epoch date
            CommonUtil.Rescale.FitToSqlParameters(DBPrefix, true, ref StartDateTime, ref EndDateTime);

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT DISTINCT ");
            // Uses the shared column list. Comments is selected as stored here, not hex-encoded as
            // in BuildActionQuery.
            sb.AppendLine(ActionSelectColumns);
            sb.Append(" FROM Actions");
            // Unlike BuildActionQuery, the join here is always made, so DBPrefix must name a
            // table.
            sb.Append(" INNER JOIN " + DBPrefix + " ON Actions.ActionID = " + DBPrefix + ".ActionID");
            sb.Append(" WHERE Actions.ReplaceID IS NULL");
            sb.AppendLine(" AND (Actions.Deleted IS NULL OR Actions.Deleted=0)");
            sb.AppendLine(" AND Actions.UpdateTimestamp IS NOT NULL");
            NVPairList wd = new NVPairList();
            wd.AddNV("Actions.UpdateTimestamp", 3, SQLUtilityCE.GetSQLData(StartDateTime));
            if (EndDateTime != null)
                wd.AddNV("Actions.UpdateTimestamp", 4, SQLUtilityCE.GetSQLData((DateTime)EndDateTime));

            // Filter by action type if needed
            if (DataTypes != null)
            {
                // A non-null DataTypes array needs at least one entry, because DataTypes[0] is
                // read before the loop. For example, {2, 5} builds "Actions.DataTypeID=2 OR
                // Actions.DataTypeID=5".
                string str = "Actions.DataTypeID=" + DataTypes[0];
                for (int i = 1; i < DataTypes.Length; i++)
                    str += " OR Actions.DataTypeID=" + DataTypes[i];

                // The parentheses keep the OR group as one condition when it is combined with the
                // timestamp bounds.
                wd.AddNV("(" + str + ")", 1);
            }

            sb.AppendLine(wd.GetWhereStr(true));
            // Rows come back from oldest to newest by action DateTime, not by UpdateTimestamp.
            sb.AppendLine("ORDER BY DateTime ASC");

            return sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildActionReferencedByQuery(string DBPrefix)
        {
            string s;
            s = "SELECT Actions.* FROM Actions ";
            // The join matches each Actions row to rows in the DBPrefix table whose ReplaceID
            // points at it. The result is the actions that those rows reference.
            s += "INNER JOIN " + DBPrefix + " ON " + DBPrefix + ".ReplaceID = Actions.ActionID ";
            // A row whose ReplaceID equals its own ActionID refers to itself, so it does not count
            // as replacing another action.
            s += "WHERE " + DBPrefix + ".ActionID <> " + DBPrefix + ".ReplaceID ";
            s += "AND Actions.Deleted=0 ";
            // Keeps only referenced actions that are current themselves: either never replaced, or
            // marked with their own ID.
            s += "AND (Actions.ReplaceID IS NULL OR (Actions.ReplaceID = Actions.ActionID)) ";
            s += "ORDER BY Actions.DateTime Desc";
            return s;
        }

        /// <summary>
        /// Build the SQL query to create a list of unique patients filtered by an
        /// array of sessions.
        /// </summary>
        /// <param name="DBPrefix">Prefix (e.g. Journal, RemoteSess) for table containing
        /// the sessions or null if the sessions are in the Actions table.</param>
        /// <param name="SessionIDs">Array of sessions.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildPatientsFromSessionsQuery(string DBPrefix, int[] SessionIDs)
        {
            // SessionIDs must hold at least one ID. Example with Journal and {5, 9}: WHERE
            // ((Journal.SessionID = 5) OR (Journal.SessionID = 9)).
            string s = "SELECT DISTINCT Patients.";

            // With no prefix, SessionID is left unqualified and resolves against the Actions and
            // Patients join.
            if (DBPrefix == null)
            {
                s += "PatientID, MRN, LastName, FirstName, Birthdate, PatientUID FROM Actions INNER JOIN Patients ON Actions.PatientID = Patients.PatientID WHERE ((SessionID = " + SessionIDs[0] + ")";
                for (int i = 1; i < SessionIDs.Length; i++)
                    s += " OR (SessionID = " + SessionIDs[i] + ")";
            }
            else
            {
                s += "PatientID, MRN, LastName, FirstName, Birthdate, PatientUID FROM " + DBPrefix;
                s += " INNER JOIN Patients ON " + DBPrefix + ".PatientID = Patients.PatientID WHERE ((";
                s += DBPrefix + ".SessionID = " + SessionIDs[0] + ")";
                for (int i = 1; i < SessionIDs.Length; i++)
                    s += " OR (" + DBPrefix + ".SessionID = " + SessionIDs[i] + ")";
            }

            // The closing parenthesis ends the outer group opened with "((".
            return s + ")";
        }

        #endregion

        #region Display Formatting - may get reused to move to .js

        /// <summary>
        /// Compare permissions IDs to use in a sort.
        /// </summary>
        /// <param name="ap1">App permission 1</param>
        /// <param name="ap2">App permission 2</param>
        /// <returns>Compare results of the IDs -1 ap1 < ap2, 0 ap1 == ap2, 1 ap1 > ap2 </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int CmpPermissionID(AppPermission ap1, AppPermission ap2)
        {
            // The sign of the difference gives the order. For example, IDs 3 and 7 return -4, so
            // ap1 sorts first. Comparison.Sort only needs the sign, not exactly -1 or 1.
            return ap1.PermissionID - ap2.PermissionID; // Safe since we do not use max or min integers
        }

        /// <summary>
        /// Format a single application permission.
        /// </summary>
        /// <param name="ap">Application permmission to be formatted.</param>
        /// <returns>Formatted string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatAppPermission(AppPermission ap)
        {
            // Produces one comma-separated record. For example, ID 5 named X, required, default
            // false, not read-only, with lengths 0 and 8, gives 5,"X",<type
            // number>,1,"False",0,0,8. Default is printed as the bool's text, while Required and
            // ReadOnly are printed as 1 or 0.
            string s = ap.PermissionID + ",\"" + ap.Name + "\"," + ((Int32)ap.Type) + "," +
                        (ap.Required ? 1 : 0) + ",\"" + ap.Default + "\"," + (ap.ReadOnly ? 1 : 0) + "," +
                        ap.MinLength + "," + ap.Maxlength;

            return s;
        }

        /// <summary>
        /// Format an application permissions array to a string of text.
        /// </summary>
        /// <param name="aps">Array of application permissions.</param>
        /// <returns>Formatted string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatAppPermissions(AppPermission[] aps)
        {
            if (aps == null || aps.Length == 0)
                return "";

            // Determine output length by taking a peek at the first permission.
            int estimate = aps.Length * FormatAppPermission(aps[0]).Length;

            // The estimate is only the starting capacity and grows as needed. It assumes the
            // records are about the length of the first one.
            StringBuilder sb = new StringBuilder(estimate);

            sb.AppendLine("{\"permissions\": [");

            // Writes ",\n" before every record except the first, so there is no trailing comma.
            // The last record is followed directly by "]}" and a newline.
            bool leading_comma = false;
            foreach (AppPermission ap in aps)
            {
                if (leading_comma)
                    sb.AppendLine(",");
                else
                    leading_comma = true;

                string s = FormatAppPermission(ap);
                sb.Append(s);
            }
            sb.AppendLine("]}");

            return sb.ToString();
        }

        /// <summary>
        /// Check whether there are duplicate application permissions in the array.
        /// </summary>
        /// <param name="Fct">The caller.</param>
        /// <param name="ModuleID">The module ID.</param>
        /// <param name="Permissions">Non-sorted array of permissions.</param>
        /// <returns>Success or failure.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckAppPermissionsArgs(string Fct, int ModuleID, int[] Permissions)
        {
            // Only ModuleID is checked. Zero passes, and the method returns false only for
            // negative values.
            if (ModuleID < 0)
            {
                // "options.ModuleID" must be non-negative!
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatPermissionIDs(int[] PermissionIDs)
        {
            if (PermissionIDs == null)
                return "";

            // For example, {3, 8} gives "[ 3 8  ]" and an empty array gives "[  ]", because each
            // ID is followed by a space before the closing " ]". Null gives "".
            string str = "[ ";

            for (int i = 0; i < PermissionIDs.Length; i++)
                str += PermissionIDs[i] + " ";

            str += " ]";

            return str;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FormatMobileApps(MobileApp[] apps)
        {
            if (apps == null || apps.Length == 0)
            {
                return "";
            }

            // Assumes about 25 characters per app as a starting capacity; the builder grows past
            // it if needed.
            int estimate = apps.Length * 25;

            StringBuilder sb = new StringBuilder(estimate);
            sb.AppendLine("{\"apps\":[");

            bool leading_comma = false;
            foreach (MobileApp app in apps)
            {
                if (leading_comma)
                    sb.AppendLine(",");
                else
                    leading_comma = true;

                // AppType and Data are inserted as text between quotes exactly as their ToString
                // output, with no escaping.
                string s = ("{\"AppType\":\"" + app.AppType + "\",\"Data\":\"" + app.Data + "\"}");
                sb.Append(s);
            }

            // The extra "\n" puts the closing "]}" on its own line after the last entry.
            sb.AppendLine("\n]}");

            return sb.ToString();
        }

        #endregion

        #region Misc

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ActionEx ActionToActionEx(int PatientID, NoahDataObjects.Action a)
        {
            // Wraps the action with an empty section and a new Patient that has only PatientID
            // set. Other patient fields keep their defaults.
            ActionEx ae = new ActionEx();

            ae.action = a;
            ae.section = "";
            ae.patient = new Patient();
            ae.patient.PatientID = PatientID;

            return ae;
        }

        /// <summary>
        /// Set by the first GetStringFromJournalBlob call after it starts the worker thread, so
        /// later calls reuse that same thread.
        /// </summary>
        private static bool GetStringFromJournalBlobThreadRunning;
        private static byte[] PublicJournalBlob;
        private static string JournalBlobFilter;
        private static bool JournalBlobResult;
        /// <summary>
        /// Held by GetStringFromJournalBlob for a whole request, so PublicJournalBlob,
        /// JournalBlobFilter and JournalBlobResult belong to one caller at a time.
        /// </summary>
        private static object JournalBlobLock = new object();
        /// <summary>
        /// Signalled by the caller to release the worker for one request. Being auto-reset, it lets
        /// exactly one WaitOne through per Set.
        /// </summary>
        private static AutoResetEvent JournalBlobThreadEvent = new AutoResetEvent(false);
        /// <summary>
        /// Signalled by the worker once JournalBlobResult is written. The caller waits on it before
        /// reading the result.
        /// </summary>
        private static AutoResetEvent JournalBlobFunctionEvent = new AutoResetEvent(false);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetStringFromJournalBlobThread()
        {
            // Loops forever, handling one request per signal. Because the thread is a background
            // thread, it does not keep the process alive.
            while (true)
            {
                // Wait for the enabling function
                JournalBlobThreadEvent.WaitOne(Timeout.Infinite, false);

                // Get a copy of blob nonblocking
                byte[] blob = new byte[PublicJournalBlob.Length];

                // The worker reads from its private copy from this point on, so the rest of the
                // work does not touch the caller's array.
                System.Buffer.BlockCopy(PublicJournalBlob, 0, blob, 0, PublicJournalBlob.Length);

                string filter = JournalBlobFilter;

                // Do the work
                bool result;

                // A null filter means no check is needed, so the result is true without decrypting
                // the blob.
                if (filter == null)
                {
                    result = true;
                }
                else
                {
                    result = false;

                    string data;

                    byte[] revblob = new byte[blob.Length];
                    // DecryptReverse fills revblob, a buffer the same length as blob. The output
                    // is then decoded as UTF-16 little-endian text.
                    Rescale.DecryptReverse(blob, revblob);
                    data = System.Text.Encoding.Unicode.GetString(revblob);

                    // The result is true if the text passes either the V1 or the V2 hash check
                    // against the filter.
                    if (ActionDataBlob.IsValidHashV1(data, filter) || ActionDataBlob.IsValidHashV2(data, filter))
                    {
                        result = true;
                    }
                }

                // Return the result; the caller holds JournalBlobLock until it is signalled
                JournalBlobResult = result;

                // Tell JournalBlob that the result is ready
                JournalBlobFunctionEvent.Set();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetStringFromJournalBlob(byte[] publicBlob, string filter)
        {
            if (!GetStringFromJournalBlobThreadRunning)
            {
                Thread th = new Thread(GetStringFromJournalBlobThread);

                // As a background thread, the worker does not block process exit while it waits on
                // JournalBlobThreadEvent.
                th.IsBackground = true;
                th.Start();
                GetStringFromJournalBlobThreadRunning = true;
            }

            // JournalBlob must remain untouched during this method call
            // It is unknown how we would lock JournalBlob so we will freeze the
            // system for a short while and make a copy of it
            lock (JournalBlobLock)
            {
                // These fields are read by the worker only after the Set below, so they must be
                // assigned first.
                PublicJournalBlob = publicBlob;
                JournalBlobFilter = filter;

                // The caller blocks with no timeout until the worker signals back. The return
                // therefore waits for the worker to finish this request.
                JournalBlobThreadEvent.Set();
                JournalBlobFunctionEvent.WaitOne(Timeout.Infinite, false);

                // JournalBlobResult is read while the lock is still held, so a later caller cannot
                // overwrite it before it is returned.
                return JournalBlobResult;
            }
        }

        #endregion
    }
}
