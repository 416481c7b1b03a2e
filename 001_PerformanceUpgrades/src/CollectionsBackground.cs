/*
 * A Window subclass that adds no behaviour beyond the base Window.
 */
using UnityEngine;

public class CollectionsBackground : Window
{
}
