/*
 * Links spline nodes to an AiSpline: AiSplineHelper passes a node array to the AiSpline on its own
 * object, adding one if missing, while each AiSplineNode forwards requests to its parent's
 * AiSpline.
 */
using UnityEngine;

public class AiSplineHelper : MonoBehaviour {
	public GameObject[] Nodes;

	public void ReplaceWaypoints(GameObject[] selectedObjects) {
		Nodes = selectedObjects;
		AiSpline aiSpline = gameObject.GetComponent<AiSpline>();
		if (aiSpline == null) {
			aiSpline = gameObject.AddComponent<AiSpline>();
		}
		aiSpline.ReplaceNodes(Nodes);
	}
}

public class AiSplineNode : MonoBehaviour {
	public int index;
	public PropSet _propSet;
	public bool _populateProps;
	private AiSpline _aiSpline;

	void Awake() {
		Initialize();
	}

	private void Initialize() {
		// Requires a parent transform; a root node makes this throw.
		_aiSpline = gameObject.transform.parent.GetComponent<AiSpline>();
	}

	public void AddNode() {
		// Resolves lazily in case Awake has not run yet.
		if (_aiSpline == null) {
			Initialize();
		}
		_aiSpline.AddNode(index);
	}

	public void FixAllNodes() {
		if (_aiSpline == null) {
			Initialize();
		}
		_aiSpline.FixAllNodes();
	}
}
