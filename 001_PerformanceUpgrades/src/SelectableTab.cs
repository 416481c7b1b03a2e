using UnityEngine;

/// <summary>
/// A tab button: children "Selected" and "Unselected" hold the look of each state.
/// </summary>
public class SelectableTab : BasicInputHandler
{
    public void SetSelected(bool isSelected)
    {
        SetChildActive("Selected", isSelected);
        SetChildActive("Unselected", !isSelected);
    }

    void SetChildActive(string childName, bool active)
    {
        Transform child = transform.Find(childName);
        if (child != null)
        {
            child.gameObject.SetActive(active);
        }
    }
}
