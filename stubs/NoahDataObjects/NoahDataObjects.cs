// Stand-in for the outside NoahDataObjects assembly, which no package registry serves. It holds
// only the types and public fields that CoreUtil uses; no behaviour of the real assembly is here.
using System;

namespace NoahDataObjects
{
    /// <summary>
    /// A patient's action; CoreUtil only hands it on.
    /// </summary>
    public class Action
    {
    }

    /// <summary>
    /// A patient, of which CoreUtil sets only the ID.
    /// </summary>
    public class Patient
    {
        public int PatientID;
    }

    /// <summary>
    /// Window on Actions.DateTime that BuildActionQuery applies.
    /// </summary>
    public class ActionFilter
    {
        public DateTime StartDateTime;
        public DateTime EndDateTime;
    }

    /// <summary>
    /// Type of an application permission's value.
    /// </summary>
    public enum DataType
    {
        Boolean
    }

    /// <summary>
    /// One application permission, as DBUtils.MakeAppPermission fills it.
    /// </summary>
    public class AppPermission
    {
        public int PermissionID;
        public string Name;
        public DataType Type;
        public bool Required;
        public bool Default;
        public bool ReadOnly;
        public int MinLength;
        public int Maxlength;
    }

    /// <summary>
    /// Platform of a mobile app; None is the default that GetAppDataType falls back to.
    /// </summary>
    public enum AppType
    {
        None,
        Android,
        iOS
    }

    /// <summary>
    /// A mobile app with its platform and data.
    /// </summary>
    public class MobileApp
    {
        public AppType AppType;
        public string Data;
    }
}
