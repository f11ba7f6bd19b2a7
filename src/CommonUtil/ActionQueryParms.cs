using System;
using System.Runtime.CompilerServices;
using System.Text;

using CoreUtil;
using NoahDataObjects;

namespace CommonUtil
{
    /// <summary>
    /// Appends an ActionFilter's conditions to BuildActionQuery's WHERE clause.
    /// </summary>
    public class ActionQueryParms
    {
        /// <summary>
        /// StartDateTime and EndDateTime bound Actions.DateTime from below and above. A null filter
        /// appends nothing, and a bound at or below minDate (an unset one is DateTime.MinValue) is
        /// open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddActionQueryParms(StringBuilder sb, ActionFilter filter, DateTime minDate)
        {
            if (filter == null)
                return;

            NVPairList wd = new NVPairList();
            if (filter.StartDateTime > minDate)
                wd.AddNV("Actions.DateTime", 3, SQLUtilityCE.GetSQLData(filter.StartDateTime));
            if (filter.EndDateTime > minDate)
                wd.AddNV("Actions.DateTime", 4, SQLUtilityCE.GetSQLData(filter.EndDateTime));

            sb.Append(wd.GetWhereStr(true));
        }
    }
}
