using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CoreUtil
{
    /// <summary>
    /// Resource utility for externalizing strings.
    /// </summary>
    public class ResourceUtility
    {
        /// <summary>
        ///  Get strings from .resources resource file.
        /// </summary>
        /// <param name="resourceName">Text identifier for string in file.</param>
        /// <param name="assem">Assembly containing the resource file.</param>
        /// <returns>String requested else resource name if not found.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String GetFromResources(String resourceName, Assembly assem)
        {
            // Looks up "<assembly name>.Resources" in assem for the current UI culture. A missing
            // entry or any failure, including a null assem, returns resourceName itself.
            try
            {
                System.Resources.ResourceManager resMan =
                    new System.Resources.ResourceManager(assem.GetName().Name + ".Resources", assem);

                return resMan.GetString(resourceName) ?? resourceName;
            }
            catch (Exception)
            { 
                return resourceName;
            }
        }
    }
}
