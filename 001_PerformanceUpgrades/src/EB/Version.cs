using System.Collections;
using UnityEngine;

namespace EB
{
    /// <summary>
    /// What this build and device are. The version is the game assembly's; its last part is taken
    /// as the change list.
    /// </summary>
    public static class Version
    {
        public static string GetVersion()
        {
            return typeof(Version).Assembly.GetName().Version.ToString();
        }

        public static int GetChangeList()
        {
            return typeof(Version).Assembly.GetName().Version.Revision;
        }

        /// <summary>
        /// "manufacturer": the first word of the device model, e.g. "samsung" for
        /// "samsung SM-G930F".
        /// </summary>
        public static Hashtable GetDeviceInfo()
        {
            string model = SystemInfo.deviceModel ?? string.Empty;
            int space = model.IndexOf(' ');
            Hashtable info = new Hashtable();
            info["manufacturer"] = space > 0 ? model.Substring(0, space) : model;
            return info;
        }
    }
}
