using System;
using System.Runtime.CompilerServices;

using CoreUtil;

namespace CommonUtil
{
    /// <summary>
    /// Date boundaries for SQL parameters and the byte order of stored journal blobs.
    /// </summary>
    public class Rescale
    {
        #region Dates

        /// <summary>
        /// The "no date" value: GetDataAsDateTime returns it by default and GetSQLData(DateTime)
        /// writes it as NULL.
        /// </summary>
        public static readonly DateTime MinDateTime = DateTime.MinValue;

        /// <summary>
        /// The earliest date that stored epoch timestamps hold.
        /// </summary>
        private static readonly DateTime MinEpochDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Fits both dates into the lower boundary (MinSqlDate, or MinEpochDate when fromEpoch is
        /// true) and the upper boundary MaxSqlDate. A null EndDateTime stays null; DBPrefix takes
        /// no part.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FitToSqlParameters(string DBPrefix, bool fromEpoch, ref DateTime StartDateTime, ref DateTime? EndDateTime)
        {
            DateTime lower = fromEpoch ? MinEpochDate : SQLUtilityCE.MinSqlDate;

            StartDateTime = Fit(StartDateTime, lower);

            if (EndDateTime != null)
                EndDateTime = Fit((DateTime)EndDateTime, lower);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DateTime Fit(DateTime dt, DateTime lower)
        {
            if (dt < lower)
                return lower;

            return (dt > SQLUtilityCE.MaxSqlDate) ? SQLUtilityCE.MaxSqlDate : dt;
        }

        #endregion

        #region Journal blobs

        /// <summary>
        /// A journal blob is stored as its text's UTF-16 bytes in reverse order; this fills dst,
        /// of src's length, with src's bytes reversed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DecryptReverse(byte[] src, byte[] dst)
        {
            for (int i = 0; i < src.Length; i++)
                dst[i] = src[src.Length - 1 - i];
        }

        #endregion
    }
}
