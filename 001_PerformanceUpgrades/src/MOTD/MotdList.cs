using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

namespace MOTD
{
    /// <summary>The main menu's list of messages of the day, as the MOTDManager last had them.</summary>
    public class MotdList : MonoBehaviour
    {
        List<Hashtable> _messages = new List<Hashtable>();

        public void RefreshData()
        {
            _messages = new List<Hashtable>(Hub.Instance.MOTDManager.Messages);
        }

        /// <summary>The first message that features a car, or null.</summary>
        public UI.MOTDFeaturedCarData GetFeaturedCar()
        {
            Hashtable message = _messages.Find(m => !string.IsNullOrEmpty(EB.Dot.String("car", m, null)));
            return message != null ? new UI.MOTDFeaturedCarData(message) : null;
        }
    }
}
