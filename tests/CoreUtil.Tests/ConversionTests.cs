/*
 * Checks ResourceUtility's key lookup, the SQLUtilityCE readers that turn stored values into
 * Guids, numbers, strings, dates, booleans and app types, and the writers that turn values back
 * into SQL parameters. Each reader gets its expected storage form and some wrong types, and a
 * wrong type is expected to give the default rather than throw. The date expectations are built
 * with ToUniversalTime, so they hold in any time zone.
 */
using System;
using System.Runtime.CompilerServices;

using CommonUtil;
using CoreUtil;
using NoahDataObjects;
using Xunit;

namespace CoreUtil.Tests
{
    /// <summary>
    /// ResourceUtility and the SQLUtilityCE conversions in both directions.
    /// </summary>
    public class ConversionTests
    {
        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetFromResources_FindsKeyElseGivesNameBack()
        {
            // Needs a resource named Greeting with this text in the test assembly; with a null
            // assembly the key itself comes back.
            Assert.Equal("Hello from the tests", ResourceUtility.GetFromResources("Greeting", typeof(ConversionTests).Assembly));
            Assert.Equal("NoSuchKey", ResourceUtility.GetFromResources("NoSuchKey", typeof(ConversionTests).Assembly));
            Assert.Equal("Greeting", ResourceUtility.GetFromResources("Greeting", null));
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDataAs_ReadsStoredFormsElseDefaults()
        {
            Guid g = Guid.NewGuid();

            Assert.Equal(g, SQLUtilityCE.GetDataAsGuid(g));
            Assert.Equal(g, SQLUtilityCE.GetDataAsGuid(g.ToByteArray()));
            // An array that is not 16 bytes long, like a null, gives Guid.Empty.
            Assert.Equal(Guid.Empty, SQLUtilityCE.GetDataAsGuid(new byte[3]));
            Assert.Equal(Guid.Empty, SQLUtilityCE.GetDataAsGuid(null));
            Assert.Equal(g, SQLUtilityCE.GetDataAsGUID(g.ToString()));
            Assert.Equal(g, SQLUtilityCE.GetDataAsGUID(g));
            Assert.Equal(Guid.Empty, SQLUtilityCE.GetDataAsGUID(5));
            // The nullable reader tells null, which stays null, from DBNull, which gives
            // Guid.Empty.
            Assert.Null(SQLUtilityCE.GetDataAsNullableGUID(null));
            Assert.Equal(Guid.Empty, SQLUtilityCE.GetDataAsNullableGUID(DBNull.Value));

            Assert.Equal(5, SQLUtilityCE.GetDataAsInt(5));
            // A long is not narrowed to int, and an int is not read as a short; both give the
            // default.
            Assert.Equal(7, SQLUtilityCE.GetDataAsInt(5L, 7));
            Assert.Equal((short)4, SQLUtilityCE.GetDataAsShort((short)4));
            Assert.Equal((short)3, SQLUtilityCE.GetDataAsShort(4, 3));

            Assert.Equal("", SQLUtilityCE.GetDataAsString(null));
            Assert.Equal("df", SQLUtilityCE.GetDataAsString(null, "df"));
            Assert.Null(SQLUtilityCE.GetDataAsByteArray(null));
            // A wrong type gives an empty array, whereas null gives null.
            Assert.Empty(SQLUtilityCE.GetDataAsByteArray("x"));
            Assert.Equal(AppType.iOS, SQLUtilityCE.GetAppDataType(AppType.iOS));
            Assert.Equal(AppType.None, SQLUtilityCE.GetAppDataType("iOS"));
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDataAsDateTime_ReadsTicksAndKeepsSqlRange()
        {
            DateTime utc = new DateTime(2026, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            // This DateTime has unspecified kind, which ToUniversalTime treats as local, so reads
            // of the raw ticks shift by the machine's offset: at UTC+2 the ticks of 07:08:09 read
            // back as 05:08:09 UTC.
            DateTime ticks = new DateTime(utc.Ticks);
            DateTime df = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            Assert.Equal(utc, SQLUtilityCE.GetDataAsDateTime(utc));
            Assert.Equal(ticks.ToUniversalTime(), SQLUtilityCE.GetDataAsDateTime(utc.Ticks.ToString()));
            Assert.Equal(ticks.ToUniversalTime(), SQLUtilityCE.GetDataAsDateTime((ulong)utc.Ticks));
            Assert.Equal(ticks.ToUniversalTime(), SQLUtilityCE.GetDataAsDateTime((decimal)utc.Ticks));
            // A date far before the SQL range and a plain int both fall back to the default.
            Assert.Equal(df, SQLUtilityCE.GetDataAsDateTime(new DateTime(1700, 1, 1), df));
            Assert.Equal(df, SQLUtilityCE.GetDataAsDateTime(5, df));
            // MinDateTime is kept, converted, instead of being replaced by the default.
            Assert.Equal(Rescale.MinDateTime.ToUniversalTime(), SQLUtilityCE.GetDataAsDateTime(Rescale.MinDateTime, df));
            Assert.Equal(Rescale.MinDateTime, SQLUtilityCE.GetDataAsDateTime(null));
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDataAsBoolean_ReadsLowestBit()
        {
            Assert.True(SQLUtilityCE.GetDataAsBoolean(true));
            // Only the lowest bit of a byte or decimal counts: 3 is true, 2 false; a negative
            // decimal and an int are expected as false.
            Assert.True(SQLUtilityCE.GetDataAsBoolean((byte)3));
            Assert.False(SQLUtilityCE.GetDataAsBoolean((byte)2));
            Assert.True(SQLUtilityCE.GetDataAsBoolean(3m));
            Assert.False(SQLUtilityCE.GetDataAsBoolean(-1m));
            Assert.False(SQLUtilityCE.GetDataAsBoolean(1));
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetSQLData_WritesEmptyValuesAsNull()
        {
            // Null and empty strings, empty arrays, MinValue, Guid.Empty and a null nullable all
            // become DBNull.
            Assert.Equal(DBNull.Value, SQLUtilityCE.GetSQLData((string)null));
            Assert.Equal(DBNull.Value, SQLUtilityCE.GetSQLData(""));
            Assert.Equal("a", SQLUtilityCE.GetSQLData("a"));
            Assert.Equal(DBNull.Value, SQLUtilityCE.GetSQLData(new byte[0]));
            Assert.Equal(DBNull.Value, SQLUtilityCE.GetSQLData(DateTime.MinValue));
            Assert.Equal(DBNull.Value, SQLUtilityCE.GetSQLData((Guid?)Guid.Empty));
            Assert.Equal(DBNull.Value, SQLUtilityCE.GetSQLData((int?)null));
            Assert.Equal(3, SQLUtilityCE.GetSQLData((int?)3));

            byte[] bs = { 1, 2 };
            byte[] copy = (byte[])SQLUtilityCE.GetSQLData(bs);
            // Changing the source after the call leaves the result alone, so GetSQLData returns
            // its own array.
            bs[0] = 9;
            Assert.Equal(new byte[] { 1, 2 }, copy);

            DateTime local = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Local);
            // A local time is written converted to UTC and with Kind Utc.
            DateTime written = (DateTime)SQLUtilityCE.GetSQLData(local);
            Assert.Equal(DateTimeKind.Utc, written.Kind);
            Assert.Equal(local.ToUniversalTime(), written);
            Assert.Equal(DateTime.MinValue.ToUniversalTime(), SQLUtilityCE.GetSQLDataNotNull(DateTime.MinValue));
        }
    }
}
