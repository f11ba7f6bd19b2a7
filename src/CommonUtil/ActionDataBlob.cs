using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace CommonUtil
{
    /// <summary>
    /// Checks a journal blob's text against a hash filter given as hex.
    /// </summary>
    public class ActionDataBlob
    {
        #region Hash checks

        /// <summary>
        /// True when filter is the hex MD5 hash of data's UTF-16 bytes, in either case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValidHashV1(string data, string filter)
        {
            return IsHexOf(MD5.HashData(Encoding.Unicode.GetBytes(data)), filter);
        }

        /// <summary>
        /// True when filter is the hex SHA-256 hash of data's UTF-16 bytes, in either case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValidHashV2(string data, string filter)
        {
            return IsHexOf(SHA256.HashData(Encoding.Unicode.GetBytes(data)), filter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsHexOf(byte[] hash, string filter)
        {
            return string.Equals(Convert.ToHexString(hash), filter, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
