using System;
using UnityEngine;

namespace EB.Sparx
{
    /// <summary>
    /// This device's id, made once and kept in the player prefs: the guest login is on it, so a
    /// new id means a new player.
    /// </summary>
    public static class Device
    {
        const string UniqueIdentifierKey = "sparx_device_id";

        public static string UniqueIdentifier
        {
            get
            {
                string id = PlayerPrefs.GetString(UniqueIdentifierKey, string.Empty);
                return string.IsNullOrEmpty(id) ? NewUniqueIdentifier() : id;
            }
        }

        public static string NewUniqueIdentifier()
        {
            string id = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString(UniqueIdentifierKey, id);
            return id;
        }
    }
}
