/*
 * Component for one road node: it holds the cross-section settings and two tangent handles, and it
 * fills the node's stretch of road with buildings and props along the leftPoints and rightPoints
 * polylines. PopulateBuildings and PopulateProps measure positions along those polylines with
 * leftLength and rightLength, so those must be filled before either runs. While enabled, Update
 * watches the node's local position and rotation and asks the root RoadBuilder to mark the node
 * dirty and rebuild meshes. It also pins each custom prop to the midline between the two edges. In
 * play mode Awake hides the node and disables the component, which stops Update.
 * UpdateBuildingPrefabs and UpdatePropPrefabs swap the generated objects for fresh prefab
 * instances, matching them by name.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RoadNode : MonoBehaviour
{
	/// <summary>
	/// Owning RoadBuilder. Update fills it from transform.root when it is null; the populate and
	/// update-prefab methods dereference it without a check, so it must be set first.
	/// </summary>
	[HideInInspector] public RoadBuilder _rb;
	public int id;
	public int pos;
	public bool isSelected;
	public bool isVisible;
	public float segmentLength;
	public float leftLength;
	public float rightLength;
	/// <summary>
	/// Backing field for IsDirty; a new node starts dirty.
	/// </summary>
	private bool isDirty = true;

	[HideInInspector ]
	public float MaximumBuildingWidth = 100f;
	
	/// <summary>
	/// Edge polylines of this segment in world space; instances are placed by assigning
	/// transform.position directly from points interpolated along them.
	/// </summary>
	[HideInInspector ]public List<Vector3> leftPoints;
	[HideInInspector ]public List<Vector3> rightPoints;
	
	/// <summary>
	/// UpdateTangents places TangentPointTwo this far ahead of the node along its forward axis.
	/// </summary>
	[HideInInspector ]
	[SerializeField ]
	public float FrontTangentLength = 50f;
	/// <summary>
	/// UpdateTangents places TangentPointOne this far behind the node, on the negative forward
	/// axis.
	/// </summary>
	[HideInInspector ]
	[SerializeField ]
	public float BackTangentLength = 50f;
	[HideInInspector ]
	public GameObject TangentPointOne;//front tangent
	[HideInInspector ]
	public GameObject TangentPointTwo;//back
	/// <summary>
	/// Mesh object for this segment; OnDestroy unhides and destroys it.
	/// </summary>
	[HideInInspector ]
	public GameObject SegmentObject;

	[HideInInspector ]
	[SerializeField]
	public float RoadWidth = 20f;

	/// <summary>
	/// The median, sidewalk and terrain settings below are serialized per node; no method in this
	/// class reads them.
	/// </summary>
	[HideInInspector ]
	[SerializeField]
	public float MedianHeight;
	[HideInInspector ]
	[SerializeField]
	public float MedianWidth = 10f;

	[HideInInspector ]
	[SerializeField]
	public float SidewalkHeightLeft;
	[HideInInspector ]
	[SerializeField]
	public float SidewalkAngleLeft;
	[HideInInspector ]
	[SerializeField]
	public float SidewalkWidthLeft = 10f;

	[HideInInspector ]
	[SerializeField]
	public float SidewalkHeightRight;
	[HideInInspector ]
	[SerializeField]
	public float SidewalkAngleRight;
	[HideInInspector ]
	[SerializeField]
	public float SidewalkWidthRight = 10f;

	[HideInInspector ]
	[SerializeField]
	public float TerrainHeightLeft;
	[HideInInspector ]
	[SerializeField]
	public float TerrainAngleLeft;
	[HideInInspector ]
	[SerializeField]
	public float TerrainWidthLeft = 10f;

	[HideInInspector ]
	[SerializeField]
	public float TerrainHeightRight;
	[HideInInspector ]
	[SerializeField]
	public float TerrainAngleRight;
	[HideInInspector ]
	[SerializeField]
	public float TerrainWidthRight = 10f;
	
	/// <summary>
	/// Wraps isDirty with no extra logic.
	/// </summary>
	public bool IsDirty
	{
		get
		{
			return isDirty;
		}
		set
		{
			isDirty = value;
		}
	}
	
	[HideInInspector ]
	public bool DrawSegment = true;
	
	/// <summary>
	/// Parent of the generated buildings. PopulateBuildings and UpdateBuildingPrefabs replace it
	/// and destroy the old one.
	/// </summary>
	[HideInInspector ]
	public GameObject Buildings;
	[HideInInspector ]
	public GameObject Props;
	/// <summary>
	/// When true, a random building wider than MaximumBuildingWidth is drawn again instead of
	/// placed.
	/// </summary>
	public bool UseMaximumBuildingWidth = false;

	[HideInInspector ]
	public BuildingSet buildingSet;
	
	[HideInInspector ]
	public PropSet propSet;
	
	/// <summary>
	/// Custom props: PopulateProps instantiates them, and Update pins them to the midline at the
	/// fraction stored in distanceToNode.
	/// </summary>
	[HideInInspector ]
	public List<RoadNodeCustomProp> customPropList = new List<RoadNodeCustomProp>();
	
	[HideInInspector ]
	public CustomPiece customPiece;
	
	/// <summary>
	/// Trimmed from both edge lengths before props are spaced. Fixed props start at
	/// startPropOffset, but random props count from zero.
	/// </summary>
	[HideInInspector ]
	public float startPropOffset;
	[HideInInspector ]
	public float endPropOffset;
	
	/// <summary>
	/// Last seen local pose; Update compares against it. It starts at zero, so the first Update
	/// rebuilds unless the node sits at local origin with no rotation.
	/// </summary>
	private Vector3 lastPosition;
	private Vector3 lastEulerAngles;
	
	/// <summary>
	/// Unity calls this when any camera starts seeing one of this object's renderers.
	/// </summary>
	void OnBecameVisible() {
		isVisible = true;
	}
	
	void OnBecameInvisible() {
		isVisible = false;
	}
	
	/// <summary>
	/// Shows the tangent handles only while selected, by toggling their renderers; the handle
	/// objects stay active.
	/// </summary>
	public void Select(bool selected)
	{
		if(gameObject != null) {
			
			if(selected)
			{
				TangentPointOne.GetComponent<Renderer>().enabled = true;
				TangentPointTwo.GetComponent<Renderer>().enabled = true;
			}
			else
			{
				TangentPointOne.GetComponent<Renderer>().enabled = false;
				TangentPointTwo.GetComponent<Renderer>().enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Example: node at the origin facing +z with both lengths 50 puts TangentPointOne at (0,0,-50)
	/// and TangentPointTwo at (0,0,50). The this != null test uses Unity's equality, which is false
	/// for a destroyed component.
	/// </summary>
	public void UpdateTangents()
	{
		if(this != null) {
			TangentPointOne.transform.position = transform.position + transform.forward.normalized*-BackTangentLength;
			TangentPointTwo.transform.position = transform.position + transform.forward.normalized*FrontTangentLength;
		}
	}
	
	/// <summary>
	/// Runs only in play mode. It needs a Collider and both tangent objects, since these are used
	/// without null checks. Disabling the component stops Update, and it also makes OnDestroy
	/// return early.
	/// </summary>
	void Awake()
	{
		if(Application.isPlaying)
		{
			if(GetComponent<Renderer>() != null)
			{
				GetComponent<Renderer>().enabled = false;
			}
			GetComponent<Collider>().enabled = false;
			
			UpdateTangents();
			
			TangentPointOne.transform.localScale = new Vector3(0.5f,0.5f,0.5f);
			TangentPointTwo.transform.localScale = new Vector3(0.5f,0.5f,0.5f);
			
			TangentPointOne.SetActive(false);
			TangentPointTwo.SetActive(false);
			
			enabled = false;
		}
	}
	
	void Update()
	{
		// Only local values are compared, so moving a parent object does not trigger a rebuild.
		if(transform.localPosition != lastPosition ||
		   transform.localEulerAngles != lastEulerAngles)
		{
			if(_rb == null) {
				_rb = transform.root.GetComponent<RoadBuilder>();
			}
			
			if(_rb != null) {
				// The node is flagged dirty before CreateMeshes is asked to rebuild.
				_rb.SetNodeDirty(this);
				_rb.CreateMeshes();
			}
		}
		
		// Stored after the rebuild call so that one pose change triggers one rebuild and not one
		// each frame.
		lastPosition = transform.localPosition;
		lastEulerAngles = transform.localEulerAngles;

		// distanceToNode is a fraction of each edge. Example: 0.5 with leftLength 200 and
		// rightLength 180 gives points 100 and 90 along the edges, and the prop sits halfway
		// between them.
		for(int i = 0; i < customPropList.Count; i++) {
			RoadNodeCustomProp prop = customPropList[i];

			if(prop != null && prop.prop != null)
			{
				Vector3 pos1 = prop.prop.transform.position;
				Vector3 pos2 = PositionAlongMidSpline(prop.distanceToNode);

				// When the prop has moved away from its midline spot, a drift gate start on it has
				// SetTime called before the prop is snapped back.
				if (pos1 != pos2) {
					AiDriftGateStart gateStart = prop.prop.GetComponent<AiDriftGateStart>();
					if (gateStart != null) {
						gateStart.SetTime();
					}
				}

				prop.prop.transform.position = PositionAlongMidSpline(prop.distanceToNode);
				prop.prop.transform.forward = RotationAlongMidSpline(prop.distanceToNode);
			}
		}
	}
	
	/// <summary>
	/// Fills each side by drawing random buildings while they fit, topping up with
	/// FindPieceThatFits, and spreading the leftover length as equal gaps. Example: left length
	/// 100, draws of 30 and 40, then a 50 that does not fit; with set widths [50,40,20] the fill
	/// adds 20, so 90 is used. The gap is 10/4 = 2.5, and the centres fall at 17.5, 55 and 87.5.
	/// </summary>
	public void PopulateBuildings()
	{
		RoadNode node = this;
		
		if(node.segmentLength==0f)
		{
			EB.Debug.LogWarning("Cannot populate buildings on road segment of length 0.0f");
			return;
		}
		
		if(node.buildingSet.buildings.Length == 0)
		{
			EB.Debug.LogWarning("Building set does not contain any buildings.");
			return;
		}
		
		
		/***
		 * Left buildings
		 */
		float segmentLengthWithoutOffsets = node.leftLength;
		float currentUsedLength = 0;
		List<Building> buildings = new List<Building>();
		
		bool foundSmallerThanMax = false;
		
		// Without any building narrower than the limit, the draw loop below would reroll forever,
		// so the method stops here. FindPieceThatFits does not apply this limit.
		if(UseMaximumBuildingWidth)
		{
			foreach(Building building in node.buildingSet.buildings)
			{
				if(building.width < MaximumBuildingWidth) foundSmallerThanMax = true;
			}
			
			if(foundSmallerThanMax == false)
			{
				Debug.LogError("CANNOT FIND BUILDING SMALLER THAN MAXIMUM WIDTH: "+MaximumBuildingWidth);
				return;
			}
		}
		
		// Each accepted draw raises currentUsedLength. The first draw that would reach the edge
		// length hands over to FindPieceThatFits and ends the loop.
		while(currentUsedLength <= segmentLengthWithoutOffsets)
		{
			int rando = UnityEngine.Random.Range(0,node.buildingSet.buildings.Length);
			
			
			if(UseMaximumBuildingWidth)
			{
				if(node.buildingSet.buildings[rando].width > MaximumBuildingWidth) continue;
			}
			
			if(node.buildingSet.buildings[rando].width + currentUsedLength < segmentLengthWithoutOffsets)
			{
				buildings.Add(node.buildingSet.buildings[rando]);
				currentUsedLength += node.buildingSet.buildings[rando].width;
			}
			else
			{
				FindPieceThatFits(ref buildings, node.buildingSet.buildings, segmentLengthWithoutOffsets, ref currentUsedLength);
				break;
			}
		}
		
		// Dividing by count + 1 gives equal gaps before the first building, between buildings and
		// after the last one.
		float gapSize = (segmentLengthWithoutOffsets - currentUsedLength)/(buildings.Count + 1);
		Debug.Log("Gap between left buildings: "+gapSize);
		// The previous buildings are destroyed only here, after the left selection succeeds. An
		// early return in the right-side check leaves the new left buildings in place.
		if(node.Buildings != null)
		{
			GameObject.DestroyImmediate(node.Buildings);
			Debug.Log("Destroying existing buildings parent object for node: "+node.name);
		}
		
		// Shared parent for all nodes' buildings on the RoadBuilder, created once on first use.
		if(node._rb._buildingParentObject == null) {
			node._rb._buildingParentObject = new GameObject("Buildings");
			node._rb._buildingParentObject.transform.parent = node._rb.gameObject.transform;
			node._rb._buildingParentObject.transform.localEulerAngles = Vector3.zero;
			node._rb._buildingParentObject.transform.localPosition = Vector3.zero;
		}

		Debug.Log ("Creating new object 'Buildings_"+node.name+"'");
		GameObject prop = new GameObject("Buildings_"+node.name);
		prop.transform.parent = node._rb._buildingParentObject.transform;
		prop.transform.localEulerAngles = Vector3.zero;
		prop.transform.localPosition = Vector3.zero;
		node.Buildings = prop;
		
		float distanceSoFar = 0f;
		foreach(Building building in buildings)
		{
			// The walk advances by a gap and half a width to reach the building's centre, then by
			// the other half width after placing it.
			distanceSoFar += gapSize;
			distanceSoFar += building.width*.5f;
			GameObject prefab = (GameObject)GameObject.Instantiate(building.gameObject);
			prefab.transform.parent = node.Buildings.transform;
			prefab.transform.position = PositionAlongSpline(node.leftPoints, distanceSoFar, node.leftLength);
			prefab.transform.forward = RotationAlongSpline(node.leftPoints, distanceSoFar, node.leftLength);            
			// Yaw is turned a quarter turn from the edge direction, then pitch and roll are
			// cleared so the building stands upright. The right side turns the other way.
			prefab.transform.eulerAngles = prefab.transform.eulerAngles + new Vector3(0, 90f, 0);
			prefab.transform.eulerAngles = new Vector3(0f,prefab.transform.eulerAngles.y,0f);
			prefab.GetComponent<Building>().PopulateSigns();
			distanceSoFar += building.width*.5f;
		}
		
		/***
		 * Right buildings
		 */
		float segmentLengthWithoutOffsetsRight = node.rightLength;
		// The right side repeats the left-side procedure with its own random draws. Its buildings
		// go under the same Buildings parent created above.
		currentUsedLength = 0;
		List<Building> buildingsRight = new List<Building>();
		
		foundSmallerThanMax = false;
		
		if(UseMaximumBuildingWidth)
		{
			foreach(Building building in node.buildingSet.buildings)
			{
				if(building.width < MaximumBuildingWidth) foundSmallerThanMax = true;
			}
			
			if(foundSmallerThanMax == false)
			{
				Debug.LogError("CANNOT FIND BUILDING SMALLER THAN MAXIMUM WIDTH: "+MaximumBuildingWidth);
				return;
			}
		}
		
		while(currentUsedLength <= segmentLengthWithoutOffsetsRight)
		{
			int rando = UnityEngine.Random.Range(0,node.buildingSet.buildings.Length);
			
			if(UseMaximumBuildingWidth)
			{
				if(node.buildingSet.buildings[rando].width > MaximumBuildingWidth) continue;
			}
			
			if(node.buildingSet.buildings[rando].width + currentUsedLength < segmentLengthWithoutOffsetsRight)
			{
				buildingsRight.Add(node.buildingSet.buildings[rando]);
				currentUsedLength += node.buildingSet.buildings[rando].width;
			}
			else
			{
				FindPieceThatFits(ref buildingsRight, node.buildingSet.buildings, segmentLengthWithoutOffsetsRight, ref currentUsedLength);
				break;
			}
		}
		
		gapSize = (segmentLengthWithoutOffsetsRight - currentUsedLength)/(buildingsRight.Count + 1);
		Debug.Log("Gap between right buildings: "+gapSize);
				
		distanceSoFar = 0f;
		foreach(Building building in buildingsRight)
		{
			distanceSoFar += gapSize;
			distanceSoFar += building.width*.5f;
			GameObject prefab = (GameObject)GameObject.Instantiate(building.gameObject);
			prefab.transform.parent = node.Buildings.transform;
			prefab.transform.position = PositionAlongSpline(node.rightPoints, distanceSoFar, node.rightLength);
			prefab.transform.forward = RotationAlongSpline(node.rightPoints, distanceSoFar, node.rightLength);            
			prefab.transform.eulerAngles = prefab.transform.eulerAngles + new Vector3(0, -90f, 0);
			prefab.transform.eulerAngles = new Vector3(0f,prefab.transform.eulerAngles.y,0f);
			prefab.GetComponent<Building>().PopulateSigns();
			distanceSoFar += building.width*.5f;
		}
	}

	/// <summary>
	/// Rebuilds each generated building from the current prefab of the same name, keeping its
	/// position and rotation. The name test strips the seven-character "(Clone)" that Unity appends
	/// to instances. Children without a match are dropped with the old parent. It needs
	/// _rb._buildingParentObject to exist.
	/// </summary>
	public void UpdateBuildingPrefabs()
	{
		RoadNode node = this;
		
		if (node.Buildings == null) {
			return;
		}
		
		GameObject props = new GameObject("Buildings_"+node.name);
		props.transform.parent = node._rb._buildingParentObject.transform;
		props.transform.localEulerAngles = Vector3.zero;
		props.transform.localPosition = Vector3.zero;
		
		for(int i = 0; i < node.Buildings.transform.childCount; i++) {
			GameObject child = node.Buildings.transform.GetChild(i).gameObject;
			// A child name shorter than seven characters makes Remove throw.
			string childName = child.name.Remove(child.name.Length-7, 7);
			bool assigned = false;
			foreach(Building building in node.buildingSet.buildings) {
				// Only the first matching building in the set is used.
				if (assigned) continue;
				if (building.name.Equals(childName)) {
					GameObject duplicate = (GameObject)(GameObject.Instantiate(building.gameObject));
					duplicate.transform.parent = props.transform;
					duplicate.transform.eulerAngles = child.transform.eulerAngles;
					duplicate.transform.position = child.transform.position;
					assigned = true;
				}
			}
		}
		
		GameObject.DestroyImmediate(node.Buildings);
		node.Buildings = props;
	}
	
	/// <summary>
	/// Greedy top-up: it takes the first building in array order that is strictly narrower than the
	/// space left, then recurses with the smaller space. It stops when nothing fits. The same
	/// building can be added more than once.
	/// </summary>
	private void FindPieceThatFits(ref List<Building> buildings, Building[] buildingsToChooseFrom, float totalLength, ref float lengthUsed)
	{
		foreach(Building building in buildingsToChooseFrom)
		{
			if(building.width < totalLength - lengthUsed)
			{
				buildings.Add(building);
				lengthUsed += building.width;
				FindPieceThatFits(ref buildings, buildingsToChooseFrom, totalLength, ref lengthUsed);
				return;
			}
		}
	}
	
	[HideInInspector ]
	public int entrySelection;
	[HideInInspector ]
	public int exitSelection;
	
	/// <summary>
	/// Rebuilds the Props parent, instantiates the custom props at their stored world pose, and
	/// then places fixed-spacing and random-spacing props on each side. Both sides draw on one prop
	/// set.
	/// </summary>
	public void PopulateProps()
	{
		RoadNode node = this;
		int lastArrayIndex = 0;
		
		if(node.segmentLength==0f)
		{
			EB.Debug.LogWarning("Cannot populate props on road segment of length 0.0f");
			return;
		}
		
		if(node.Props != null)
		{
			GameObject.DestroyImmediate(node.Props);
			Debug.Log("Destroying existing props parent object for node: "+node.name);
		}
		
		if(node._rb._propsParentObject == null) {
			node._rb._propsParentObject = new GameObject("Props");
			node._rb._propsParentObject.transform.parent = node._rb.gameObject.transform;
			node._rb._propsParentObject.transform.localEulerAngles = Vector3.zero;
			node._rb._propsParentObject.transform.localPosition = Vector3.zero;
		}
		
		Debug.Log ("Creating new object 'Props_"+node.name+"'");
		GameObject propsObject = new GameObject("Props_"+node.name);
		propsObject.transform.parent = node._rb._propsParentObject.transform;
		propsObject.transform.localEulerAngles = Vector3.zero;
		propsObject.transform.localPosition = Vector3.zero;
		node.Props = propsObject;
		
		// Each custom prop's instance is stored back on its entry, so Update can move it onto the
		// midline afterwards.
		for(int n = 0; n < node.customPropList.Count; n++) {
			if(node.customPropList[n] != null && node.customPropList[n] != null && node.customPropList[n].prefab != null) {
				// It must already have a prefab associated with it; create an instance of the prefab
				node.customPropList[n].prop = (GameObject)GameObject.Instantiate(node.customPropList[n].prefab);
				node.customPropList[n].prop.transform.parent = node.Props.transform;
				node.customPropList[n].prop.transform.position = node.customPropList[n].position;
				node.customPropList[n].prop.transform.rotation = node.customPropList[n].rotation;
				node.customPropList[n].prop.name = node.customPropList[n].id;
			}
		}
		
		// Usable edge lengths once both offsets are trimmed; prop distances are kept within these.
		float segmentLengthWithoutOffsetsLeft = node.leftLength - node.startPropOffset - node.endPropOffset;
		float segmentLengthWithoutOffsetsRight = node.rightLength - node.startPropOffset - node.endPropOffset;
		
		GameObject prefab;
		
		float distanceSoFar;
		float gapSize;
		
		foreach(PropSet.FixedSidewalkProp prop in node.propSet.FixedSidewalkProps)
		{
			// The list index is reset for each prop entry but shared by its left and right sides,
			// so InOrder keeps cycling across both sides.
			lastArrayIndex = 0;
			
			// Count from the average usable length, truncated and clamped to 0..100. Example: left
			// 190, right 170, spacing 20 gives 9. The left gap is then 190/9 ≈ 21.1, and i runs
			// 1..8, so no prop lands at either end. At count 0 the gap is infinite but no
			// iterations run.
			int numChildren = Mathf.Clamp(	(int)((segmentLengthWithoutOffsetsLeft + segmentLengthWithoutOffsetsRight)/2/prop.AverageDistanceBetweenProps),	0,	100);
			gapSize = segmentLengthWithoutOffsetsLeft/(numChildren);
			
			// Default prefab; a non-empty PrefabList replaces it for each instance.
			prefab = prop.Prefab;
			
			if(!prop.SkipLeftProps)
			{
				for(int i=1;i<numChildren;i++)
				{
					bool shouldPlace = true;
					switch(prop.PlacementFrequency)
					{
					case PropSet.Frequency.UseAll:
						break;
					case PropSet.Frequency.Alternate:
						// With Alternate, the left side skips even i and the right side skips odd
						// i, so the two sides stagger.
						if(i % 2 == 0) shouldPlace = false;
						break;
					default:
						break;
					}
					
					if(!shouldPlace) continue;
					
					if(prop.PrefabList != null && prop.PrefabList.Length > 0) {
						prefab = GetNextPrefabFromList(prop.PrefabList, prop.ListPopulationMethod, ref lastArrayIndex);
					}
					if (prefab == null) continue;
					GameObject instance = (GameObject)GameObject.Instantiate(prefab);
					instance.transform.parent = node.Props.transform;
					
					instance.transform.position = PositionAlongSpline(node.leftPoints, startPropOffset + (i)*gapSize, node.leftLength);
					instance.transform.forward = RotationAlongSpline(node.leftPoints, startPropOffset + (i)*gapSize, node.leftLength);
					// The forward direction must be set first, because TransformPoint shifts along
					// the instance's own local x axis and scales the offset by its scale. The
					// right side shifts the opposite way.
					instance.transform.position = instance.transform.TransformPoint(new Vector3(prop.DistanceFromEdgeOfSidewalk, 0, 0));
					
					if(prop.OnlyRotateY)
					{
						instance.transform.eulerAngles = new Vector3(0,instance.transform.eulerAngles.y,0);
					}
					
					// Yaw offset about the instance's up axis; the height adjustment after it is
					// added on world y.
					instance.transform.RotateAround(instance.transform.position,instance.transform.up,prop.RotationOffsetForLeftSide);
					
					instance.transform.position = instance.transform.position + new Vector3(0,prop.HeightAdjustment,0);
				}
			}
			
			// The right-side gap uses the right length with offsets removed, as on the left.
			gapSize = segmentLengthWithoutOffsetsRight/(numChildren);
			// The right side is placed as on the left, with mirrored edge offset and negated
			// rotation offset.
			if(!prop.SkipRightProps)
			{
				for(int i=1;i<numChildren;i++)
				{
					bool shouldPlace = true;
					switch(prop.PlacementFrequency)
					{
					case PropSet.Frequency.UseAll:
						break;
					case PropSet.Frequency.Alternate:
						if(i % 2 == 1) shouldPlace = false;
						break;
					default:
						break;
					}
					
					if(!shouldPlace) continue;
					
					if(prop.PrefabList != null && prop.PrefabList.Length > 0) {
						prefab = GetNextPrefabFromList(prop.PrefabList, prop.ListPopulationMethod, ref lastArrayIndex);
					}
					if (prefab == null) continue;
					GameObject instance = (GameObject)GameObject.Instantiate(prefab);
					instance.transform.parent = node.Props.transform;
					
					instance.transform.position = PositionAlongSpline(node.rightPoints, startPropOffset + (i)*gapSize, node.rightLength);
					instance.transform.forward = RotationAlongSpline(node.rightPoints, startPropOffset + (i)*gapSize, node.rightLength);
					instance.transform.position = instance.transform.TransformPoint(new Vector3(-prop.DistanceFromEdgeOfSidewalk, 0, 0));
					
					if(prop.OnlyRotateY)
					{
						instance.transform.eulerAngles = new Vector3(0,instance.transform.eulerAngles.y,0);
					}
					
					instance.transform.RotateAround(instance.transform.position,instance.transform.up,-prop.RotationOffsetForRightSide);
					instance.transform.position = instance.transform.position + new Vector3(0,prop.HeightAdjustment,0);
				}
			}
		}
		
		// Each step adds a random gap between the min and max spacing and places a prop only while
		// still within the usable length. Example: length 100 with gaps 30, 45 and 35 gives props
		// at 30 and 75; 110 is past the end, so the loop stops. A null prefab skips the spot, but
		// the distance has already advanced.
		foreach(PropSet.RandomSidewalkProp prop in node.propSet.RandomSidewalkProps)
		{
			lastArrayIndex = 0;
			
			prefab = prop.Prefab;
			
			if(!prop.SkipLeftProps)
			{
				distanceSoFar = 0f;
				while(distanceSoFar < segmentLengthWithoutOffsetsLeft)
				{
					gapSize = UnityEngine.Random.Range(prop.MinDistanceBetweenProps,prop.MaxDistanceBetweenProps);
					distanceSoFar += gapSize;
					
					if(distanceSoFar <= segmentLengthWithoutOffsetsLeft)
					{
						// PrefabList is read without a null check, so it must be set for random
						// props.
						if(prop.PrefabList.Length > 0) {
							prefab = GetNextPrefabFromList(prop.PrefabList, prop.ListPopulationMethod, ref lastArrayIndex);
						}
						
						if (prefab == null) continue;
						
						GameObject instance = (GameObject)GameObject.Instantiate(prefab);
						instance.transform.parent = node.Props.transform;
						
						instance.transform.position = PositionAlongSpline(node.leftPoints, distanceSoFar, node.leftLength);
						instance.transform.forward = RotationAlongSpline(node.leftPoints, distanceSoFar, node.leftLength);
						instance.transform.position = instance.transform.TransformPoint(new Vector3(UnityEngine.Random.Range(prop.MinDistanceFromEdgeOfSidewalk,prop.MaxDistanceFromEdgeOfSidewalk), 0, 0));
						
						if(prop.RandomRotation)
						{
							if(prop.OnlyRotateY)
							{
								// With OnlyRotateY, the whole rotation is replaced by a random
								// yaw, which drops the spline direction. Otherwise the random turn
								// is about the instance's local up axis.
								instance.transform.eulerAngles = new Vector3(0,UnityEngine.Random.Range(0,360),0);
							}
							else
							{
								instance.transform.RotateAround(instance.transform.position,instance.transform.up,UnityEngine.Random.Range(0,360));
							}
						}
						
						// The per-side random yaw offset is added after any random rotation.
						// Unlike fixed props, the right side applies its offset without negation.
						instance.transform.RotateAround(instance.transform.position,instance.transform.up,UnityEngine.Random.Range(prop.MinRotationOffsetForLeftSide,prop.MaxRotationOffsetForLeftSide));
						instance.transform.position = instance.transform.position + new Vector3(0,prop.HeightAdjustment,0);
					}
				}
			}
			
			if(!prop.SkipRightProps)
			{
				distanceSoFar = 0f;
				while(distanceSoFar < segmentLengthWithoutOffsetsRight)
				{
					gapSize = UnityEngine.Random.Range(prop.MinDistanceBetweenProps,prop.MaxDistanceBetweenProps);
					distanceSoFar += gapSize;
					
					if(distanceSoFar <= segmentLengthWithoutOffsetsRight)
					{
						if(prop.PrefabList.Length > 0) {
							prefab = GetNextPrefabFromList(prop.PrefabList, prop.ListPopulationMethod, ref lastArrayIndex);
						}
						
						if (prefab == null) continue;
						
						GameObject instance = (GameObject)GameObject.Instantiate(prefab);
						instance.transform.parent = node.Props.transform;
						
						instance.transform.position = PositionAlongSpline(node.rightPoints, distanceSoFar, node.rightLength);
						instance.transform.forward = RotationAlongSpline(node.rightPoints, distanceSoFar, node.rightLength);
						instance.transform.position = instance.transform.TransformPoint(new Vector3(-UnityEngine.Random.Range(prop.MinDistanceFromEdgeOfSidewalk,prop.MaxDistanceFromEdgeOfSidewalk), 0, 0));
						
						
						if(prop.RandomRotation)
						{
							if(prop.OnlyRotateY)
							{
								instance.transform.eulerAngles = new Vector3(0,UnityEngine.Random.Range(0,360),0);
							}
							else
							{
								instance.transform.RotateAround(instance.transform.position,instance.transform.up,UnityEngine.Random.Range(0,360));
							}
						}
						
						instance.transform.RotateAround(instance.transform.position,instance.transform.up,UnityEngine.Random.Range(prop.MinRotationOffsetForRightSide,prop.MaxRotationOffsetForRightSide));
						instance.transform.position = instance.transform.position + new Vector3(0,prop.HeightAdjustment,0);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Picks the next prefab and advances lastIndex. InOrder cycles 0,1,2,0… Random draws freely
	/// each time. RandomRepeat walks a shuffled permutation and reshuffles whenever the cycle
	/// restarts at index 0. Any other method returns null, and callers skip the spot.
	/// </summary>
	public GameObject GetNextPrefabFromList(GameObject[] list, PropSet.PopulationMethod method, ref int lastIndex) {
		GameObject localPrefab = null;
		switch(method) {
		case PropSet.PopulationMethod.InOrder:
			if(lastIndex == list.Length) lastIndex = 0;
			localPrefab = list[lastIndex];
			lastIndex += 1;
			break;
		case PropSet.PopulationMethod.Random:
			localPrefab = list[UnityEngine.Random.Range(0,list.Length)];
			break;
		case PropSet.PopulationMethod.RandomRepeat:
			if(lastIndex == list.Length) lastIndex = 0;
			if (lastIndex == 0) {
				// The permutation is kept in a field so later calls with the same lastIndex keep
				// walking it.
				randomRepeatSet = UniqueRandomSet(list.Length);
			}
			
			localPrefab = list[randomRepeatSet[lastIndex]];
			lastIndex += 1;
			break;
		default:
			break;
		}
		return localPrefab;
	}
	
	int[] randomRepeatSet;
	
	/// <summary>
	/// Returns the integers 0..length-1 in random order by drawing each from the remaining pool.
	/// Example: length 3 might give [2,0,1]. Length 0 gives an empty array.
	/// </summary>
	public int[] UniqueRandomSet(int length) {
		List<int> remaining = new List<int>();
		List<int> result = new List<int>();
         for(int i = 0; i < length; i++)
         {
             remaining.Add(i);
         }
         while(remaining.Count > 0)
         {
             int rando = UnityEngine.Random.Range(0, remaining.Count);
             result.Add(remaining[rando]);
             remaining.RemoveAt(rando);
         }
         
         return result.ToArray();
	}
	
	/// <summary>
	/// Like UpdateBuildingPrefabs, but each child is matched against fixed props and then random
	/// props, checking PrefabList names before Prefab. Children with no match, such as custom
	/// props, are moved into the new parent instead of being lost. It needs _rb._propsParentObject.
	/// </summary>
	public void UpdatePropPrefabs()
	{
		RoadNode node = this;
		
		if (node.Props == null) {
			return;
		}
		
		GameObject props = new GameObject("Props_"+node.name);
		props.transform.parent = node._rb._propsParentObject.transform;
		props.transform.localEulerAngles = Vector3.zero;
		props.transform.localPosition = Vector3.zero;
		
		for(int i = 0; i < node.Props.transform.childCount; i++) {
			GameObject child = node.Props.transform.GetChild(i).gameObject;
			string childName = child.name.Remove(child.name.Length-7, 7);
			bool assigned = false;
			foreach(PropSet.FixedSidewalkProp prop in node.propSet.FixedSidewalkProps) {
				if (assigned) continue;

				if (prop.PrefabList.Length > 0) {
					for(int j = 0; j < prop.PrefabList.Length; j++) {
						if (assigned) continue;
						if (prop.PrefabList[j].name.Equals(childName)) {
							GameObject duplicate = (GameObject)(GameObject.Instantiate(prop.PrefabList[j].gameObject));
							duplicate.transform.parent = props.transform;
							duplicate.transform.eulerAngles = child.transform.eulerAngles;
							duplicate.transform.position = child.transform.position;
							assigned = true;
						}
					}
				}

				if (assigned) continue;

				if (prop.Prefab != null && prop.Prefab.name.Equals(childName)) {
					GameObject duplicate = (GameObject)(GameObject.Instantiate(prop.Prefab.gameObject));
					duplicate.transform.parent = props.transform;
					duplicate.transform.eulerAngles = child.transform.eulerAngles;
					duplicate.transform.position = child.transform.position;
					assigned = true;
				}
			}
			foreach(PropSet.RandomSidewalkProp prop in node.propSet.RandomSidewalkProps) {
				if (assigned) continue;

				if (prop.PrefabList.Length > 0) {
					for(int j = 0; j < prop.PrefabList.Length; j++) {
						if (prop.PrefabList[j].name.Equals(childName)) {
							if (assigned) continue;

							GameObject duplicate = (GameObject)(GameObject.Instantiate(prop.PrefabList[j].gameObject));
							duplicate.transform.parent = props.transform;
							duplicate.transform.eulerAngles = child.transform.eulerAngles;
							duplicate.transform.position = child.transform.position;
							assigned = true;
						}
					}
				}

				if (assigned) continue;

				if (prop.Prefab != null && prop.Prefab.name.Equals(childName)) {
					GameObject duplicate = (GameObject)(GameObject.Instantiate(prop.Prefab.gameObject));
					duplicate.transform.parent = props.transform;
					duplicate.transform.eulerAngles = child.transform.eulerAngles;
					duplicate.transform.position = child.transform.position;
					assigned = true;
				}
			}

			if (!assigned) {
				child.transform.parent = props.transform;
				// Reparenting removes the child from the old parent, so later children shift down
				// by one. Example: children [A,B,C] with B unmatched at i=1 leave [A,C]; stepping
				// back makes the next pass read C at index 1.
				i--;
			}
		}
		
		// Only matched originals remain under the old parent, and they are destroyed with it.
		GameObject.DestroyImmediate(node.Props);
		node.Props = props;
	}
	
	/// <summary>
	/// distance is a fraction of each edge's length, so the two edges can differ in length; the
	/// result is the midpoint of the two edge positions.
	/// </summary>
	private Vector3 PositionAlongMidSpline(float distance) {
		Vector3 left = PositionAlongSpline(leftPoints, (distance * leftLength), leftLength);
		Vector3 right = PositionAlongSpline(rightPoints, (distance * rightLength), rightLength);
		Vector3 pos = left + ((right - left) / 2);
		return pos;
	}

	/// <summary>
	/// Averages the two edge directions. These vectors are not normalized and scale with segment
	/// length, so the edge with longer segments weighs more.
	/// </summary>
	private Vector3 RotationAlongMidSpline(float distance) {
		Vector3 left = RotationAlongSpline(leftPoints, (distance * leftLength), leftLength);
		Vector3 right = RotationAlongSpline(rightPoints, (distance * rightLength), rightLength);
		Vector3 pos = left + ((right - left) / 2);
		return pos;
	}
	
	
	/*
	 * Returns the position at <distance> feet along the spline points list
	 */
	private Vector3 PositionAlongSpline(List<Vector3> splinePoints, float distance, float totalDistance)
	{
		// Walks the segments, adding their lengths, and interpolates inside the first segment
		// whose end passes distance. Example: points (0,0,0), (10,0,0), (10,0,10) at distance 15
		// give (10,0,5). At or past the total length, or with fewer than two points, it returns
		// Vector3.zero. totalDistance is not read.
		float currentDistance = 0f;
		
		int count = splinePoints.Count;
		
		bool isOnStraightPiece = false;
		
		Vector3 returnPos = Vector3.zero;
		
		for(int i=0;i<count-1;i++)
		{
			if(currentDistance + Vector3.Magnitude(splinePoints[i+1] - splinePoints[i]) > distance)
			{
				
				float segmentLength = Vector3.Magnitude(splinePoints[i+1] - splinePoints[i]);
				float distanceRemaining = distance - currentDistance;
				
				returnPos = (splinePoints[i] + (distanceRemaining/segmentLength)*(splinePoints[i+1] - splinePoints[i]));
				return returnPos;
			}
			else
			{
				currentDistance += Vector3.Magnitude(splinePoints[i+1] - splinePoints[i]);
			}
		}

		return returnPos;
	}
	
	/*
	 * Returns the forward vector at <distance> feet along the spline points list
	 */
	private Vector3 RotationAlongSpline(List<Vector3> splinePoints, float distance, float totalDistance)
	{
		// Finds the segment as PositionAlongSpline does and blends its direction toward the next
		// segment's by the fraction used. Example: with the same points, distance 5 gives (5,0,5).
		// On the last segment it returns that segment's vector, and past the end it returns zero.
		float currentDistance = 0f;
		
		int count = splinePoints.Count;
		Vector3 forward = Vector3.zero;
		
		for(int i=0;i<count-1;i++)
		{
			if(currentDistance + Vector3.Magnitude(splinePoints[i+1] - splinePoints[i]) > distance)
			{
				
				float segmentLength = Vector3.Magnitude(splinePoints[i+1] - splinePoints[i]);
				float distanceRemaining = distance - currentDistance;
				
				float percentOfSegmentUsed = distanceRemaining/segmentLength;
				Vector3 currentVector = splinePoints[i+1] - splinePoints[i];
				
				if(i+2 < splinePoints.Count)
				{
					Vector3 nextVector = splinePoints[i+2] - splinePoints[i+1];
					
					forward = currentVector*(1f - percentOfSegmentUsed) + nextVector*percentOfSegmentUsed;
					
					return forward;
					
				}
				else
				{
					forward = currentVector;
					return forward;
				}
			}
			else
			{
				currentDistance += Vector3.Magnitude(splinePoints[i+1] - splinePoints[i]);
			}
		}
		
		return forward;
	}
	
	/// <summary>
	/// A disabled node skips all cleanup. Otherwise it destroys the segment mesh object and tells
	/// the root RoadBuilder to remove this node.
	/// </summary>
	void OnDestroy()
	{
		if(!enabled) return;
		
		if(SegmentObject != null)
		{
			SegmentObject.hideFlags = HideFlags.None;
			Debug.Log("OBJECT BEING DESTROYED: "+SegmentObject.name);
			// Destroy is used during play, and DestroyImmediate in the editor outside play mode.
			if(Application.isPlaying) {
				Destroy(SegmentObject.gameObject);
			} else {
				GameObject.DestroyImmediate(SegmentObject.gameObject);
			}
		}
		
		if(transform != null && transform.root != null) {
			RoadBuilder rb = transform.root.GetComponent<RoadBuilder>();
			if(rb != null)
			{
				rb.DestroyNode(this);
			}
		}
	}
}
