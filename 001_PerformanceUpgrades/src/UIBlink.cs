using UnityEngine;

/// <summary>
/// Marks a widget that blinks (the HUD's start-race label). Its callers only look it up.
/// </summary>
public class UIBlink : MonoBehaviour
{
}
