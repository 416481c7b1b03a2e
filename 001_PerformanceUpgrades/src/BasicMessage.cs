using System.Collections;

/// <summary>An inbox message shown by BasicMessagePopup (prefab "BasicMessage"): title, subject, body, image, call to action and gift.</summary>
public class BasicMessage : EB.Sparx.MessengerMessage
{
    public BasicMessage(Hashtable data) : base(data)
    {
    }
}
