using System;
using System.Data.Common;
using System.Runtime.CompilerServices;
using CommonUtil;
using NoahDataObjects;

namespace CoreUtil
{
    /// <summary>
    /// Converts raw database values to .NET types, falling back to defaults instead of throwing. In
    /// the other direction it turns .NET values into parameters, using DBNull for null, empty or
    /// minimum values.
    /// </summary>
    public class SQLUtilityCE
    {
        #region DB data conversion

        /// <summary>
        /// GetDataAsDateTime rejects values outside MinSqlDate..MaxSqlDate, apart from
        /// Rescale.MinDateTime.
        /// </summary>
        public static readonly DateTime MinSqlDate = new DateTime(1753, 1, 1);

        public static readonly DateTime MaxSqlDate = new DateTime(9999, 12, 31).AddMilliseconds(-1);

        /// <summary>
        /// SQLite does not have Guid data types, so convert to binary [16] for SQLite.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Guid GetDataAsGuid(object o)
        {
            // Tries a stored Guid first, then a byte array as SQLite stores it. Null, a non-array,
            // or an array that is not 16 bytes gives Guid.Empty.
            try { return (Guid)o; }
            catch (Exception)
            {
                try
                {
                    byte[] data = (byte[])o;

                    if (data == null)
                        return new Guid(); // Default empty

                    return new Guid(data);
                }
                catch (Exception)
                {
                    return new Guid(); // Default empty
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] GetDataAsByteArray(object o)
        {
            // Null casts to null and is returned as null. Only a value of another type gives an
            // empty array.
            try { return (byte[])o; }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AppType GetAppDataType(object o)
        {
            // Any value not boxed as AppType, null included, gives default(AppType).
            try { return (AppType)o; }
            catch (Exception) { return default(AppType); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDataAsString(object o)
        {
            // Null gives "", and DBNull.Value also gives "" through its ToString.
            return (o == null) ? "" : o.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Guid GetDataAsGUID(object o)
        {
            // Parses a string form first, then accepts a stored Guid. Anything else gives
            // Guid.Empty.
            try { return new Guid((string)o); }
            catch (Exception) { try { return (Guid)o; } catch (Exception) { return Guid.Empty; } }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Guid? GetDataAsNullableGUID(object o)
        {
            // Only null gives null. DBNull or an unreadable value gives Guid.Empty, not null.
            if (o == null)
                return null;

            try { return new Guid((string)o); }
            catch (Exception) { try { return (Guid)o; } catch (Exception) { return Guid.Empty; } }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDataAsString(object o, string df)
        {
            return (o == null) ? df : o.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetDataAsInt(object o, int defaultValue)
        {
            try
            {
                // Unboxing needs exactly a boxed int. A long, short or DBNull falls back to
                // defaultValue.
                return (int)o;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetDataAsInt(object o)
        {
            return GetDataAsInt(o, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static short GetDataAsShort(object o, short defaultValue)
        {
            try
            {
                return (short)o;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static short GetDataAsShort(object o)
        {
            return GetDataAsShort(o, 0);
        }

        /// <summary>
        /// Accepts a DateTime, a string of ticks, or a UInt64 or decimal tick count. Anything else
        /// gives defaultValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetDataAsDateTime(object o, DateTime defaultValue)
        {
            DateTime dt;

            try
            {
                dt = (DateTime)o;
            }
            catch (Exception)
            {
                try
                {
                    dt = new DateTime(long.Parse((string)o));
                }
                catch (Exception)
                {
                    if ((o is UInt64) || (o is System.Decimal))
                    {
                        // A count that is negative or past DateTime's tick range gives defaultValue.
                        try { dt = new DateTime(Convert.ToInt64(o)); }
                        catch (Exception) { return defaultValue; }
                    }
                    else
                    {
                        return defaultValue;
                    }
                }
            }

            // Out-of-range values give defaultValue, except Rescale.MinDateTime, which passes
            // through.
            if (dt < MinSqlDate || dt > MaxSqlDate)
            {
                if (dt != Rescale.MinDateTime) // Could toss when SQLite is history
                    return defaultValue;
            }

            // ToUniversalTime treats an Unspecified kind as local time, so such values are shifted
            // by the local offset.
            return dt.ToUniversalTime();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime GetDataAsDateTime(object o)
        {
            return GetDataAsDateTime(o, Rescale.MinDateTime);
        }

        /// <summary>
        /// Microsoft SQL data type 'bit' is known to have reserved bits 
        /// set by the Android application uploads, so custom conversion
        /// is required. Flags are chosen to be LSB only: False >= zero.
        /// </summary>
        /// <param name="o">Input value from DB to convert.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetDataAsBoolean(object o)
        {
            // Only the lowest bit counts: a byte or decimal of 3 gives true and 2 gives false. A
            // negative decimal, an int, null or any other type gives false.
            try
            {
                if (o is bool) return (bool)o;

                if (o is System.Decimal) return ((((System.Decimal)o) % 2) == 1);

                return (((byte)o) % 2) == 1;
            }
            catch (Exception) { }

            return (false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetSQLData(byte[] bs)
        {
            byte[] bs2;

            // Null and empty both become DBNull. Otherwise a copy is returned, so later changes to
            // bs do not reach the parameter.
            if (bs == null || bs.Length == 0)
                return System.DBNull.Value;

            bs2 = new byte[bs.Length];

            Buffer.BlockCopy(bs, 0, bs2, 0, bs.Length);

            return bs2;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetSQLData(string s)
        {
            // "" is stored as NULL, and GetDataAsString reads NULL back as "".
            return (s == null || s == "") ? System.DBNull.Value : (object)s;
        }

        /// <summary>
        /// Store datetimes as GMT in DB for Android sqlite compatibility.
        /// This is a risky operation because the function does not know if the
        /// database is Android, so we must enforce that GetSQLData(DateTime)
        /// not be relied upom for any other database.
        /// </summary>
        /// <param name="dt">Please set Kind to Utc if known.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetSQLData(DateTime dt)
        {
            // Only an exact DateTime.MinValue means no value; the check runs before any UTC
            // conversion.
            if (dt == DateTime.MinValue)
                return System.DBNull.Value;

            if (dt.Kind != DateTimeKind.Utc)
                dt = dt.ToUniversalTime(); // Android API is scaled in GMT, not UTC. We call it GMT, too.

            return dt;
        }

        /// <summary>
        /// Store datetimes as GMT in DB for Android sqlite compatibility.
        /// This is a risky operation because the function does not know if the
        /// database is Android, so we must enforce that GetSQLData(DateTime)
        /// not be relied upom for any other database.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetSQLDataNotNull(DateTime dt)
        {
            // Unlike GetSQLData(DateTime), MinValue is converted and kept rather than becoming
            // DBNull.
            if (dt.Kind != DateTimeKind.Utc)
                dt = dt.ToUniversalTime();

            return dt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetSQLData(int? i)
        {
            return (i == null) ? DBNull.Value : (object)i;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object GetSQLData(Guid? guid)
        {
            // Guid.Empty is stored as NULL, the same as a null Guid.
            return (guid == null) ? DBNull.Value : (guid == Guid.Empty) ? DBNull.Value : (object)guid;
        }

        #endregion
    }
}
