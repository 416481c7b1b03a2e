/*
 * Tracks a draggable widget against a list of target containers, each tested through a BoxCollider
 * found under its ControllerInputHandler. While dragging, every target's over flag is recomputed
 * from the widget's centre, and OverCallback fires only when a flag changes. On drag end, the
 * element plays its "RETURN" transition if no target holds the centre; otherwise DropCallback gets
 * the index of the first target flagged as over. Indices match the order of dragTargetContainers.
 */
namespace Gacha
{
	using System.Collections.Generic;
	using UnityEngine;

	public class DragSelection : MonoBehaviour
	{
		// -------------------------------------------------------------------
		// PUBLIC METHODS
		
		public EB.Action<int> DropCallback;
		public EB.Action<int, bool> OverCallback;
		
		public GameObject draggableElement;
		public List<GameObject> dragTargetContainers;
		public List<DragTargetData> dragTargetData = new List<DragTargetData>();
		public UITransition returnTransition;
		
		public void Start()
		{
			UIEventListener.Get(draggableElement).onDrag += EB.SafeAction.Wrap<GameObject, Vector2>(this, OnDraggable_Drag);
			UIEventListener.Get(draggableElement).onDragEnd += EB.SafeAction.Wrap<GameObject>(this, OnDraggable_DragEnd);
			
			// The target list is rebuilt from dragTargetContainers on every Start, so its entries
			// and their order always mirror that list.
			dragTargetData.Clear();
			
			foreach (GameObject item in dragTargetContainers) {
				ControllerInputHandler inputHandler = EB.Util.FindComponent(item, typeof(ControllerInputHandler)) as ControllerInputHandler;
				DragTargetData dragTarget = new DragTargetData();
				dragTarget.container = item;
				dragTarget.inputHandler = inputHandler;
				dragTarget.draggableElementOverTarget = false;
				// The collider is searched from the input handler's object, so every container
				// must have a ControllerInputHandler with a BoxCollider.
				dragTarget.collider = EB.Util.FindComponent<BoxCollider>(dragTarget.inputHandler.gameObject);
				dragTargetData.Add(dragTarget);
			}
		}
		
		// -------------------------------------------------------------------
		// PRIVATE METHODS
		
		private void OnDraggable_Drag(GameObject item, Vector2 pos)
		{
			CheckDragTargets();
		}

		private void OnDraggable_DragEnd(GameObject item) {
			
			if(!CheckDragTargets()) {
				returnTransition.PlayTransitionByName("RETURN", null);
				draggableElementPosition = Vector2.zero;
			} else if(DropCallback != null) {
				// When overlapping colliders both hold the centre, FindIndex returns the lowest
				// index, so that target receives the drop.
				int dropIndex = dragTargetData.FindIndex(data => data.draggableElementOverTarget == true);
				DropCallback(dropIndex);
			}
		}
		
		private bool CheckDragTargets()
		{
			UIWidget widget = EB.Util.FindComponent<UIWidget>(draggableElement);
			Vector3[] corners = widget.worldCorners;
			Vector3 pos = Vector3.zero;
			foreach (Vector3 v in corners) {
				pos += v;
			}
			// The centre is the mean of the widget's four world corners. For corners at x 0, 2, 2,
			// 0 it gives x 1.
			pos /= corners.Length;
			
			bool isInside = false;
			
			int index = 0;
			
			foreach (DragTargetData dt in dragTargetData) {
				
				// Overwrite the z with the collider center's z point.
				pos.z = dt.collider.bounds.center.z;
				
				// Because z was set to the collider's own centre depth, only x and y decide
				// containment.
				bool overTarget = dt.collider.bounds.Contains(pos);
				
				if (dt.draggableElementOverTarget != overTarget) {
					dt.draggableElementOverTarget = overTarget;
					if (OverCallback != null) {
						OverCallback(index, overTarget);
					}
				}
				
				if (overTarget == true) {
					isInside = true;
				}
				
				index++;
			}
			
			return isInside;
		}
		
		// -------------------------------------------------------------------
		// PRIVATE MEMBERS
		
		private Vector2 draggableElementPosition = Vector2.zero;
		
		public class DragTargetData
		{
			public GameObject container;
			public ControllerInputHandler inputHandler;
			public BoxCollider collider;
			public bool draggableElementOverTarget;
		}
		// -------------------------------------------------------------------
		
	}
}
