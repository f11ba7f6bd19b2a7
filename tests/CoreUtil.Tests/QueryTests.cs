/*
 * Builds a small in-memory SQLite database whose rows tell apart the cases each DBUtils query
 * builder handles, runs the builders' SQL text on it and compares the IDs that come back. Open
 * creates a fresh database for each test, AddAction and Exec insert rows through parameters, and
 * Column reads one column back as text. Where a builder leaves the row order open, the test
 * appends its own ORDER BY.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using CoreUtil;
using Microsoft.Data.Sqlite;
using NoahDataObjects;
using Xunit;

namespace CoreUtil.Tests
{
    /// <summary>
    /// Runs the SQL text of each DBUtils query builder on an in-memory SQLite database.
    /// </summary>
    public class QueryTests
    {
        #region Database

        /// <summary>
        /// Start and End bound the UpdateTimestamp window used by the updated-patient and
        /// updated-action queries.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2026, 3, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime End = new DateTime(2026, 3, 31, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Patients 1 to 3; actions 1 and 2 (patient 1) updated inside the window, 3 (patient 2)
        /// before it, 4 deleted and 5 replaced (patient 3), 6 (patient 2) after it, 8 (patient 1)
        /// with no Journal row. Journal rows 10 and 11 point through ReplaceID at actions 2 and 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static SqliteConnection Open()
        {
            // An in-memory database lives only as long as its connection, so each test's using
            // block starts with fresh data.
            SqliteConnection db = new SqliteConnection("Data Source=:memory:");
            db.Open();
            // Columns are left untyped, which SQLite allows; each value keeps the type it was
            // inserted with.
            Exec(db, "CREATE TABLE Patients (PatientID, MRN, LastName, FirstName, Birthdate, PatientUID)");
            // Taking the columns from ActionSelectColumns, minus the "Actions." prefix, gives the
            // table every column the action query selects.
            Exec(db, "CREATE TABLE Actions (" + DBUtils.ActionSelectColumns.Replace("Actions.", "") + ", ReplaceID, Deleted)");
            Exec(db, "CREATE TABLE Journal (ActionID, PatientID, SessionID, JournalBlobID, ReplaceID)");
            Exec(db, "CREATE TABLE JournalBlob (JournalBlobID)");
            Exec(db, "INSERT INTO JournalBlob VALUES (1)");
            for (int p = 1; p <= 3; p++)
                Exec(db, "INSERT INTO Patients VALUES ($p0, $p1, 'Last', 'First', NULL, NULL)", p, "M" + p);

            // Action 2 alone has data type 8, which lets the data type filter drop it.
            AddAction(db, 1, 1, 5, new DateTime(2026, 3, 1), Start.AddDays(1), 7, null, 0);
            AddAction(db, 2, 1, 5, new DateTime(2026, 2, 1), Start.AddHours(10), 8, null, 0);
            AddAction(db, 3, 2, 9, new DateTime(2026, 1, 1), Start.AddYears(-1), 7, null, 0);
            AddAction(db, 4, 3, 6, new DateTime(2026, 1, 2), Start.AddDays(2), 7, null, 1);
            AddAction(db, 5, 3, 6, new DateTime(2026, 1, 3), Start.AddDays(3), 7, 4, 0);
            AddAction(db, 6, 2, 6, new DateTime(2026, 4, 1), End.AddDays(30), 7, null, 0);
            // Action 8 has no dates and, unlike the rows AddAction writes, no Journal row, which
            // is how queries joined to Journal drop it.
            Exec(db, "INSERT INTO Actions (ActionID, PatientID, SessionID, Deleted) VALUES (8, 1, 5, 0)");
            Exec(db, "INSERT INTO Journal VALUES (10, 1, 0, 1, 2), (11, 1, 0, 1, 4)");
            return db;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddAction(SqliteConnection db, int id, int patient, int session, DateTime at, DateTime updated, int dataType, object replaceID, int deleted)
        {
            Exec(db, "INSERT INTO Actions (ActionID, PatientID, SessionID, DateTime, UpdateTimestamp, DataTypeID, ReplaceID, Deleted, Comments)"
                + " VALUES ($p0, $p1, $p2, $p3, $p4, $p5, $p6, $p7, 'ab')", id, patient, session, at, updated, dataType, replaceID, deleted);
            Exec(db, "INSERT INTO Journal VALUES ($p0, $p1, $p2, 1, NULL)", id, patient, session);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Exec(SqliteConnection db, string sql, params object[] values)
        {
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The first column of each row, with the named column's values when one is asked for.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<string> Column(SqliteConnection db, string sql, string name = null)
        {
            List<string> values = new List<string>();
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                using (SqliteDataReader r = cmd.ExecuteReader())
                    while (r.Read())
                        values.Add(Convert.ToString(name == null ? r.GetValue(0) : r[name]));
            }
            return values;
        }

        #endregion

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildActionQuery_ListsOnePatientsActions()
        {
            using (SqliteConnection db = Open())
            {
                ActionFilter filter = new ActionFilter();
                filter.StartDateTime = new DateTime(2026, 2, 15, 0, 0, 0, DateTimeKind.Utc);

                // Without a table name action 8 is listed too; with "Journal" it drops out, and a
                // new ActionFilter adds no date bound because both of its dates are MinValue.
                Assert.Equal(new[] { "1", "2", "8" }, Column(db, DBUtils.BuildActionQuery(null, 1, null, true) + " ORDER BY Actions.ActionID"));
                Assert.Equal(new[] { "1", "2" }, Column(db, DBUtils.BuildActionQuery("Journal", 1, new ActionFilter(), true) + " ORDER BY Actions.ActionID"));
                // The start bound lies between action 2's DateTime and action 1's, leaving action
                // 1, whose Comments 'ab' comes back as the hex "6162".
                Assert.Equal(new[] { "6162" }, Column(db, DBUtils.BuildActionQuery("Journal", 1, filter, true), "Comments"));

                filter.EndDateTime = new DateTime(2026, 2, 20, 0, 0, 0, DateTimeKind.Utc);
                // The end bound now falls before action 1, so no action is left.
                Assert.Empty(Column(db, DBUtils.BuildActionQuery("Journal", 1, filter, true)));
                Assert.Contains("convert(varbinary(max), Comments)", DBUtils.BuildActionQuery("Journal", 1, filter, false));
            }
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildUpdatedPatientsQuery_ListsPatientsOfLiveActionsInWindow()
        {
            using (SqliteConnection db = Open())
            {
                // Of the actions updated inside the window, 4 is deleted and 5 carries a
                // ReplaceID, so patient 3 is not expected and only patient 1 remains.
                Assert.Equal(new[] { "1" }, Column(db, DBUtils.BuildUpdatedPatientsQuery("Journal", Start, End)));
                // A MinValue start and a null end open the window, which adds patient 2 through
                // actions 3 and 6.
                Assert.Equal(new[] { "1", "2" }, Column(db, DBUtils.BuildUpdatedPatientsQuery("Journal", DateTime.MinValue, null) + " ORDER BY Actions.PatientID"));
            }
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildUpdatedActionQuery_ListsLiveActionsInWindowOldestFirst()
        {
            using (SqliteConnection db = Open())
            {
                // The builder orders by update time itself: action 2, updated ten hours after
                // Start, comes before action 1, updated a day after.
                Assert.Equal(new[] { "2", "1" }, Column(db, DBUtils.BuildUpdatedActionQuery("Journal", Start, End, null)));
                Assert.Equal(new[] { "2", "1", "6" }, Column(db, DBUtils.BuildUpdatedActionQuery("Journal", Start, null, null)));
                // With data types 7 and 9, action 2, of type 8, drops out.
                Assert.Equal(new[] { "1", "6" }, Column(db, DBUtils.BuildUpdatedActionQuery("Journal", Start, null, new[] { 7, 9 })));
            }
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildActionReferencedByQuery_ListsLiveActionsThatRowsReplace()
        {
            using (SqliteConnection db = Open())
            {
                // Journal rows 10 and 11 replace actions 2 and 4, and 4 is deleted, so only 2
                // remains.
                Assert.Equal(new[] { "2" }, Column(db, DBUtils.BuildActionReferencedByQuery("Journal")));
            }
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildPatientsFromSessionsQuery_ListsPatientsOfSessions()
        {
            using (SqliteConnection db = Open())
            {
                Assert.Equal(new[] { "1", "2" }, Column(db, DBUtils.BuildPatientsFromSessionsQuery(null, new[] { 5, 9 }) + " ORDER BY Patients.PatientID"));
                // Session 6 holds action 6 of patient 2 and actions 4 and 5 of patient 3, and
                // session 9 holds action 3 of patient 2; patient 2 comes back only once.
                Assert.Equal(new[] { "2", "3" }, Column(db, DBUtils.BuildPatientsFromSessionsQuery("Journal", new[] { 6, 9 }) + " ORDER BY Patients.PatientID"));
            }
        }
    }
}
