/*
 * Assigning Event stores it and at once rewrites the TitleLabel and DescriptionLabel labels under
 * this object from the event's description.
 */
using EB.Sparx;
using UnityEngine;

/// <summary>
/// A tag multiplier event's name and short description.
/// </summary>
public class TagMultiplierWidget : MonoBehaviour
{
    private TagMultiplierEvent _event;

    public TagMultiplierEvent Event
    {
        get { return _event; }
        set
        {
            _event = value;
            // A null event blanks both labels instead of throwing.
            EB.UIUtils.SetLabelContents(gameObject, "TitleLabel", value != null ? value.Description.Name : string.Empty, true);
            EB.UIUtils.SetLabelContents(gameObject, "DescriptionLabel", value != null ? value.Description.ShortDescription : string.Empty, true);
        }
    }
}
