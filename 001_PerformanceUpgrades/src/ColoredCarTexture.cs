/*
 * A CarTexture with an added tint colour, which defaults to white.
 */
using UnityEngine;
using EB;

public class ColoredCarTexture : CarTexture
{
	public Color _color = Color.white;
}
