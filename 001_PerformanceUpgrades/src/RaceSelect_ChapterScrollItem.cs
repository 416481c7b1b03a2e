/*
 * One segment of a chapter scroll bar. Init sizes its background to the given width, colours it by
 * state, and wires its collider so a click reports the segment's index to the owner's callback.
 * The optional left and right caps share the segment's colour and are hidden until ShowCap turns
 * them on.
 */
using System;
using UnityEngine;

public class RaceSelect_ChapterScrollItem : MonoBehaviour
{
	public Color _baseColor;
	public Color _selectedColor;
	public Color _completedColor;
	
	private UIWidget _widget;
	private UIWidget _leftWidget;
	private UIWidget _rightWidget;
	private bool _isCompleted;
	private int _index;
	private EB.Action<int> _selectCb;
	private GameObject _leftCap;
	private GameObject _rightCap;
	
	public void Init(int index, float size, bool isCompleted, EB.Action<int> selectCb)
	{
		_index = index;
		_isCompleted = isCompleted;
		_selectCb = selectCb;
		this.name = "ChapterScrollItem" + index;
		
		GameObject bg = EB.Util.GetObjectExactMatch(this.gameObject, "background");
		_widget = EB.Util.FindComponent<UIWidget>(bg);
		// The width is truncated to an int (120.7 becomes 120) and the authored height is kept.
		_widget.SetDimensions((int)size, (int)_widget.height);
		
		// This runs before the cap widgets are found, so in Init only the background is coloured;
		// the caps are coloured by later UpdateColor calls.
		UpdateColor(false);
		
		GameObject box = EB.Util.FindComponent<BoxCollider>(this.gameObject).gameObject;
		UIEventListener.Get(box).onClick += OnClick;
		
		_leftCap = EB.Util.GetObjectExactMatch(this.gameObject, "LeftCap");
		_rightCap = EB.Util.GetObjectExactMatch(this.gameObject, "RightCap");
		_leftWidget = EB.Util.FindComponent<UIWidget>(_leftCap);
		_rightWidget = EB.Util.FindComponent<UIWidget>(_rightCap);
		ShowCap(false, false);
	}
	
	public void ShowCap(bool left, bool right)
	{
		if (_leftCap != null)
		{
			NGUITools.SetActive(_leftCap, left);
		}
		
		if (_rightCap != null)
		{
			NGUITools.SetActive(_rightCap, right);
		}
	}
	
	public void UpdateColor(bool isSelected)
	{
		UpdateWidgetColor(isSelected, _widget);
		UpdateWidgetColor(isSelected, _leftWidget);
		UpdateWidgetColor(isSelected, _rightWidget);
	}
	
	private void UpdateWidgetColor(bool isSelected, UIWidget widget)
	{
		if (widget != null)
		{
			// Colour precedence: selected over completed over base, so a completed chapter shows
			// the selected colour while it is selected.
			if (isSelected)
			{
				widget.color = _selectedColor;
			}
			else if (_isCompleted)
			{
				widget.color = _completedColor;
			}
			else
			{
				widget.color = _baseColor;
			}
		}
	}
	
	public void OnClick(GameObject obj)
	{
		if (_selectCb != null)
		{
			_selectCb(_index);
		}
	}
}
