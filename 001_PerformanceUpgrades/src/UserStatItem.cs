/*
 * Fills one stat row: SetData writes an ItemData's title and value into the row's StatTitle and
 * StatValue labels.
 */
using EB;
using UnityEngine;

public class UserStatItem : MonoBehaviour
{
    public void SetData(ItemData data)
    {
        EB.UIUtils.SetLabelContents(base.gameObject, "StatTitle", data.StatTitle, true);
        EB.UIUtils.SetLabelContents(base.gameObject, "StatValue", data.StatValue, true);
    }

    public class ItemData
    {
        public string StatTitle;
        public string StatValue;

        public ItemData()
        {
        }

        public ItemData(string title, string value)
        {
            this.StatTitle = title;
            this.StatValue = value;
        }
    }
}
