using NoahDataObjects;

namespace CommonUtil
{
    /// <summary>
    /// An action with its section and patient, as DBUtils.ActionToActionEx fills it.
    /// </summary>
    public class ActionEx
    {
        public NoahDataObjects.Action action;
        public string section;
        public Patient patient;
    }
}
