using System.Collections.Generic;

/// <summary>
/// Turns one family of redeemer items (currency, inventory, cars) into what the reward screens
/// show, through the display mappings it hands out.
/// </summary>
public interface IRedeemerTranslator
{
    /// <summary>
    /// The mappings for the item types this translator handles.
    /// </summary>
    List<IRedeemerDisplayMapping> DisplayMappings { get; }
}
