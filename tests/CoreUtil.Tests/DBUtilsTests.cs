/*
 * Checks the text DBUtils produces for app permissions, permission ID lists and mobile apps, along
 * with its module number check, ActionToActionEx and GetStringFromJournalBlob. The permission test
 * sorts, formats and logs the same array, so the logged text must equal the formatted text. The
 * journal blob test builds blobs the way they are stored, as reversed UTF-16 bytes, with hashes
 * over the forward bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

using CommonUtil;
using CoreUtil;
using NoahDataObjects;
using Xunit;

namespace CoreUtil.Tests
{
    /// <summary>
    /// DBUtils' permission and app text, ActionToActionEx and the journal blob filter check.
    /// </summary>
    public class DBUtilsTests
    {
        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AppPermissions_SortFormatAndLog()
        {
            AppPermission[] aps = DBUtils.GetDefaultAppPermissions();
            // Reversed first so that the sort has to put the IDs back in order from 1 to 9.
            Array.Reverse(aps);
            Array.Sort(aps, DBUtils.CmpPermissionID);

            string text = DBUtils.FormatAppPermissions(aps);
            // One line per permission, joined by a comma and a newline; the last line closes the
            // list with "]}" and a newline.
            Assert.Equal("{\"permissions\": [\n"
                + "1,\"EnableExportModule\",0,1,\"False\",0,0,0,\n"
                + "2,\"EnableImportModule\",0,1,\"False\",0,0,0,\n"
                + "3,\"EnableListBox\",0,1,\"False\",0,0,0,\n"
                + "4,\"EnableAddEditModule\",0,1,\"False\",0,0,0,\n"
                + "5,\"EnableFaxModule\",0,1,\"False\",0,0,0,\n"
                + "6,\"EnableEmailModule\",0,1,\"False\",0,0,0,\n"
                + "7,\"EnableEditAfterMark\",0,1,\"False\",0,0,0,\n"
                + "8,\"EnableMarkExported\",0,1,\"False\",0,0,0,\n"
                + "9,\"AutoLogoutAfterExport\",0,1,\"False\",0,0,0]}\n", text);
            // An empty array gives no text at all, not an empty list.
            Assert.Equal("", DBUtils.FormatAppPermissions(new AppPermission[0]));

            StringWriter log = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(log);
            // Trace listeners are shared by the whole process, so this one is removed right after
            // the call to keep other output out of the log.
            Trace.Listeners.Add(listener);
            DBUtils.LogAppPermissions(aps);
            Trace.Listeners.Remove(listener);
            // The log holds the formatted text followed by one line ending.
            Assert.Equal(text + Environment.NewLine, log.ToString());
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PermissionArgs_CheckModuleAndFormatIDs()
        {
            Assert.True(DBUtils.CheckAppPermissionsArgs("Test", 0, new[] { 1 }));
            Assert.False(DBUtils.CheckAppPermissionsArgs("Test", -1, new[] { 1 }));
            Assert.Equal("", DBUtils.FormatPermissionIDs(null));
            Assert.Equal("[  ]", DBUtils.FormatPermissionIDs(new int[0]));
            // Each ID is followed by a space and sits between "[ " and " ]": {2, 5} gives "[ " +
            // "2 " + "5 " + " ]".
            Assert.Equal("[ 2 5  ]", DBUtils.FormatPermissionIDs(new[] { 2, 5 }));
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FormatMobileApps_WritesEachApp()
        {
            MobileApp android = new MobileApp();
            android.AppType = AppType.Android;
            android.Data = "a1";
            MobileApp ios = new MobileApp();
            ios.AppType = AppType.iOS;
            ios.Data = "b2";

            Assert.Equal("{\"apps\":[\n{\"AppType\":\"Android\",\"Data\":\"a1\"},\n{\"AppType\":\"iOS\",\"Data\":\"b2\"}\n]}\n",
                DBUtils.FormatMobileApps(new[] { android, ios }));
            Assert.Equal("", DBUtils.FormatMobileApps(null));
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ActionToActionEx_WrapsActionWithPatient()
        {
            NoahDataObjects.Action a = new NoahDataObjects.Action();
            ActionEx ae = DBUtils.ActionToActionEx(7, a);

            // The action is the same instance, not a copy.
            Assert.Same(a, ae.action);
            Assert.Equal("", ae.section);
            Assert.Equal(7, ae.patient.PatientID);
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetStringFromJournalBlob_MatchesMd5OrSha256OfText()
        {
            byte[] first = Encoding.Unicode.GetBytes("first journal text");
            byte[] second = Encoding.Unicode.GetBytes("second");
            string firstMd5 = Convert.ToHexString(MD5.HashData(first));
            string secondSha = Convert.ToHexString(SHA256.HashData(second));
            byte[] firstBlob = (byte[])first.Clone();
            byte[] secondBlob = (byte[])second.Clone();
            Array.Reverse(firstBlob);
            Array.Reverse(secondBlob);

            // A null filter lets any blob pass.
            Assert.True(DBUtils.GetStringFromJournalBlob(firstBlob, null));
            Assert.True(DBUtils.GetStringFromJournalBlob(firstBlob, firstMd5));
            Assert.False(DBUtils.GetStringFromJournalBlob(secondBlob, firstMd5));
            // Hex case does not matter, and either the MD5 or the SHA-256 of the text's bytes is
            // accepted.
            Assert.True(DBUtils.GetStringFromJournalBlob(secondBlob, secondSha.ToLowerInvariant()));
            Assert.False(DBUtils.GetStringFromJournalBlob(firstBlob, secondSha));
            Assert.True(DBUtils.GetStringFromJournalBlob(firstBlob, firstMd5.ToLowerInvariant()));
            Assert.True(DBUtils.GetStringFromJournalBlob(secondBlob, secondSha));
        }
    }
}
