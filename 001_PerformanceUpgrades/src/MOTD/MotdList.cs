using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

namespace MOTD
{
    /// <summary>
    /// The main menu's list of messages of the day, as the MOTDManager last had them: one item (the
    /// DynamicScrollView's template) a message, with its title and body.
    /// </summary>
    public class MotdList : MonoBehaviour
    {
        List<Hashtable> _messages = new List<Hashtable>();

        public void RefreshData()
        {
            _messages = new List<Hashtable>(Hub.Instance.MOTDManager.Messages);

            DynamicScrollView list = EB.Util.FindComponent<DynamicScrollView>(gameObject);
            list.itemData = _messages;
            list.assignItemData = ShowMessage;
            list.RecreateScrollView(false);
        }

        /// <summary>The first message that features a car, or null.</summary>
        public UI.MOTDFeaturedCarData GetFeaturedCar()
        {
            Hashtable message = _messages.Find(m => !string.IsNullOrEmpty(EB.Dot.String("car", m, null)));
            return message != null ? new UI.MOTDFeaturedCarData(message) : null;
        }

        void ShowMessage(GameObjectItemPool.Item item)
        {
            Hashtable message = (Hashtable)item.data;
            string title = EB.Dot.String("title", message, string.Empty);
            EB.Util.FindComponent<UILabel>(item.gameObject, "Label_Title").text = title;
            EB.Util.FindComponent<UILabel>(item.gameObject, "Label_Body").text = EB.Dot.String("body", message, string.Empty);
            EB.Debug.Log("MOTD: showing '" + title + "'");
        }
    }
}
