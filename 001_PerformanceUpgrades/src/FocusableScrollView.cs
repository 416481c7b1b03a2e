using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A special implementation of a scroll view that will cooperate with the FocusManager.
/// 
/// This class enforces the following requirements:
/// 
/// (1) The scroll view must be a UIScrollView that is laid out with a child UIGrid that has its children centered on a child UICenterOnChild component.
/// (2) Every child of UICenterOnChild must implement ControllerInputHandler and must be a UIButton that is properly registered with the FocusManager. In particular, it must be focusable and have a scripted onClick+UIButtonCallback.onActivate.
/// (3) Note that this class finds the child UIGrid by simply looking at immediate children of the UICenterOnChild + UIScrollView.
/// 
/// You can see an example of how this is used in the UI hierarchy in either the Genies Shuffle or in Find & Spell scene.
/// This class taks responsibility for passing the SetFocus message correctly, but the onActivate behavior is still controlled by FocusManager.
/// This class also handles routing controller input correctly to behave like a scroll view despite it being "locked" to the center.
/// </summary>
public class FocusableScrollView : MonoBehaviour, ControllerInputHandler
{
	private UICenterOnChild centerOnChild;
	private UIScrollView scrollView;
	private UIGrid grid;
	private bool isEnabled = true;
	private List<GameObject> gridChildren;
	
	/// <summary>
	/// Resolves the ControllerInputHandler interface by type so any component implementing it is
	/// found.
	/// </summary>
	private ControllerInputHandler GetInputHandler(GameObject go)
	{
		return go.GetComponent(typeof(ControllerInputHandler)) as ControllerInputHandler;
	}

	public void SetFocus(bool isFocused)
	{
		// Components and the grid child list are looked up once, on the first focus call, so every
		// child the grid holds must exist before that.
		if (centerOnChild == null)
		{
			centerOnChild = EB.Util.FindComponent<UICenterOnChild>(gameObject);
			scrollView = EB.Util.FindComponent<UIScrollView>(gameObject);
			grid = EB.Util.FindComponent<UIGrid>(gameObject);
			gridChildren = new List<GameObject>();
			
			
			foreach (Transform child in grid.transform)
			{
				gridChildren.Add(child.gameObject);
			}
		}

		// Nothing is centred until the centring component has run, so recentring picks one before
		// focus is passed on.
		if (centerOnChild.centeredObject == null)
		{
			centerOnChild.Recenter();
		}

		GetInputHandler(centerOnChild.centeredObject).SetFocus(isFocused);
	}
	
	public bool HandleInput(FocusManager.UIInput input)
	{
		if (!isEnabled)
			return false;

		bool didHandle = false;
		
		if (scrollView != null)
		{
			// Left and right only move focus in a horizontal view, up and down only in a vertical
			// one. All other input goes to the centred item.
			if (scrollView.movement == UIScrollView.Movement.Horizontal)
			{
				if (input == FocusManager.UIInput.PreviousItem) // Left
				{
					// The neighbour is the child one cell width away. With cellWidth 200 and the
					// centred item at x = 400, the target is x = 200, within 0.5 units.
					float targetPos = centerOnChild.centeredObject.transform.localPosition.x - grid.cellWidth;
					GameObject targetObject = gridChildren.Find(delegate(GameObject item)
					{
						return FloatEquals(item.transform.localPosition.x, targetPos, 0.5f);
					});

					didHandle = TrySetFocus(targetObject);
				}
				else if (input == FocusManager.UIInput.NextItem) // Right
				{
					float targetPos = centerOnChild.centeredObject.transform.localPosition.x + grid.cellWidth;
					GameObject targetObject = gridChildren.Find(delegate(GameObject item)
					{
						return FloatEquals(item.transform.localPosition.x, targetPos, 0.5f);
					});
					
					didHandle = TrySetFocus(targetObject);
				}
				else
				{
					didHandle = GetInputHandler(centerOnChild.centeredObject).HandleInput(input);
				}
			}
			else if (scrollView.movement == UIScrollView.Movement.Vertical)
			{
				if (input == FocusManager.UIInput.Up) // Up
				{
					// Grid rows go down the negative y axis, so Up adds cellHeight and Down
					// subtracts it.
					float targetPos = centerOnChild.centeredObject.transform.localPosition.y + grid.cellHeight;
					GameObject targetObject = gridChildren.Find(delegate(GameObject item)
					{
						return FloatEquals(item.transform.localPosition.y, targetPos, 0.5f);
					});
					
					didHandle = TrySetFocus(targetObject);
				}
				else if (input == FocusManager.UIInput.Down) // Down
				{
					float targetPos = centerOnChild.centeredObject.transform.localPosition.y - grid.cellHeight;
					GameObject targetObject = gridChildren.Find(delegate(GameObject item)
					{
						return FloatEquals(item.transform.localPosition.y, targetPos, 0.5f);
					});
					
					didHandle = TrySetFocus(targetObject);
				}
				else
				{
					didHandle = GetInputHandler(centerOnChild.centeredObject).HandleInput(input);
				}
			}
			else
			{
				EB.Debug.Log("FocusableScrollView > Missing implementation for movement type: " + scrollView.movement);
			}
		}
		
		// False when the scroll view was never found, when there is no neighbour in that
		// direction, or when the centred item declines the input.
		return didHandle;
	}

	public bool IsEnabled()
	{
		return isEnabled;
	}

	public void SetEnabled(bool isEnabled)
	{
		this.isEnabled = isEnabled;
	}

	private bool FloatEquals(float a, float b, float epsilon)
	{
		return Mathf.Abs(a - b) <= epsilon;
	}
	
	/// <summary>
	/// Focus is removed before centring and set after, because CenterOn changes centeredObject.
	/// Returns false at the first or last item, so the input can pass on.
	/// </summary>
	private bool TrySetFocus(GameObject item)
	{
		if (item != null)
		{
			GetInputHandler(centerOnChild.centeredObject).SetFocus(false);
			centerOnChild.CenterOn(item.transform);
			GetInputHandler(centerOnChild.centeredObject).SetFocus(true);
			return true;
		}
		
		return false;
	}
	
	GameObject ControllerInputHandler.gameObject
	{
		get
		{
			return base.gameObject;
		}
	}
}
