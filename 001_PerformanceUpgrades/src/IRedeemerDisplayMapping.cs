/// <summary>
/// How one redeemer item type (and tag) is displayed: its texture, label and description.
/// </summary>
public interface IRedeemerDisplayMapping
{
}
