/*
 * Holds inspector-editable settings for a debug graph: value range, screen position, background
 * size, colours, label, visibility, width scale and the latest value.
 */
using UnityEngine;
public class DebugGraph : MonoBehaviour
{
    public int _min = 0;  // Minimum height
    public int _max = 5;  // Maximum height
    public Vector2 _location = new Vector2(0, 0);
    public Vector2 _bgSize = new Vector2(100, 100);
    public Color _graphColor = Color.red;
    public Color _bgColor = Color.white;
    public string _label = "Graph";
    public bool _visible = true; // Default show
    public int _widthScale = 1;

    public float _latestValue = 0;

    public void AddPoint(float newPoint)
    {
    }
}
