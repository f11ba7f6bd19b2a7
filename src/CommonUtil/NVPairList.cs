using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace CommonUtil
{
    /// <summary>
    /// Conditions for a WHERE clause, joined with AND. Values are written into the text, as the
    /// query builders return SQL text alone.
    /// </summary>
    public class NVPairList
    {
        public List<string> Conditions = new List<string>();

        /// <summary>
        /// Adds (name OP value): op 3 is ">=" (a start bound), op 4 is "&lt;=" (an end bound).
        /// The value comes from SQLUtilityCE.GetSQLData: a DateTime, or DBNull written as NULL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddNV(string name, int op, object value)
        {
            string text = (value == DBNull.Value) ? "NULL"
                : "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";

            Conditions.Add("(" + name + ((op == 3) ? " >= " : " <= ") + text + ")");
        }

        /// <summary>
        /// Adds condition as a whole; the callers pass op 1 for it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddNV(string condition, int op)
        {
            Conditions.Add(condition);
        }

        /// <summary>
        /// " AND c1 AND c2..." to extend a WHERE clause the caller has written, else
        /// " WHERE c1 AND c2..."; no conditions give "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetWhereStr(bool extend)
        {
            if (Conditions.Count == 0)
                return "";

            return (extend ? " AND " : " WHERE ") + string.Join(" AND ", Conditions);
        }
    }
}
