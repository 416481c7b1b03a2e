/*
 * Builds road geometry in the editor from an ordered array of RoadNode objects. Between
 * neighbouring nodes it samples a curve and appends vertex rows for the road, an optional median,
 * sidewalks and terrain shoulders, then adds triangles, distance-based UVs and mesh colliders.
 * Edits mark nodes dirty through SetNodeDirty. CreateMeshes rebuilds only the dirty nodes, as
 * children of a "Segments" root; UpdateMesh builds one mesh instead, and UpdateRoad picks between
 * them by SplitMeshes. The per-row size fields, percent and _v_index are shared state, so blending
 * must come before each CreateRoadSegment and triangles after all sampling. CreateBoxColliders
 * swaps a mesh collider for merged box chains, and play mode disables everything.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class RoadBuilder : MonoBehaviour
{
	/// <summary>
	/// Selects which surface CreateBoxColliders reads and which parent object, named by
	/// GetColliderParentName, receives the boxes. CreateBoxColliders tests option.ToString() for
	/// "WALL" and "RIGHT", so renaming a member changes which branch runs for it.
	/// </summary>
	public enum ColliderPopulationOption
	{
		ROAD, SIDEWALK_LEFT, TERRAIN_LEFT, SIDEWALK_RIGHT, TERRAIN_RIGHT, MEDIAN,
		WALL_SIDEWALK_LEFT, WALL_SIDEWALK_RIGHT, WALL_TERRAIN_LEFT, WALL_TERRAIN_RIGHT,
		ROOF
	};
	public enum MeshType
	{
		ROAD, SIDEWALK_LEFT, SIDEWALK_RIGHT, TERRAIN_LEFT, TERRAIN_RIGHT, MEDIAN
	};
	public enum Mode
	{
		EDIT, CREATE, ART
	};
	/// <summary>
	/// Resolved lazily from RoadManager.Instance by CreateNode and CreateMeshes. When it is still
	/// null after that, or its Locked flag is set, both methods return at once without touching
	/// nodes or meshes.
	/// </summary>
	[HideInInspector]
	public RoadManager Manager;
	/// <summary>
	/// Template instantiated for every new node. It must carry a RoadNode component, because both
	/// creation methods call GetComponent&lt;RoadNode&gt; and write to the result straight away.
	/// Its euler angles are zeroed whenever a new "Nodes" parent has to be made.
	/// </summary>
	[HideInInspector]
	public GameObject node;
	[HideInInspector]
	public Mode CurrentMode;
	/// <summary>
	/// Per-node default. CreateNode and CreateNodeAtPosition copy this and the other Default* width
	/// and height fields into each new RoadNode, so changing them later affects only nodes created
	/// afterwards. The exception is LoadGeneralSettings, which pushes the median, sidewalk and
	/// terrain values onto every node.
	/// </summary>
	[HideInInspector]
	public float DefaultRoadWidth = 20.0f;
	/// <summary>
	/// Copied into both BackTangentLength and FrontTangentLength of a new node before
	/// RoadNode.UpdateTangents runs, so the first curve a node takes part in uses this handle
	/// length.
	/// </summary>
	[HideInInspector]
	public float DefaultTangentLength = 25.0f;
	/// <summary>
	/// When set, the last node's segment runs back to node 0 and closes the loop. Node creation
	/// then also marks node 0 dirty, and SetNodeDirty on node 0 marks the last node, so the closing
	/// segment is rebuilt whenever either end changes.
	/// </summary>
	[HideInInspector]
	public bool CapRoad;
	/// <summary>
	/// Number of quads across the road. Each road row gets WidthSegments + 1 vertices, or twice
	/// that with a median in the split path; for example 2 gives offsets -w/2, 0 and +w/2 along the
	/// side vector. Box colliders for ROAD and ROOF read this value too, so it must still match the
	/// mesh they are built from.
	/// </summary>
	[HideInInspector]
	public int WidthSegments = 1;
	/// <summary>
	/// Sampling step along a segment: the sample count is the integer part of the straight distance
	/// between the two nodes divided by this value. Nodes 45 apart with 10 give 4 samples, at t =
	/// 0, 0.25, 0.5 and 0.75. Nodes closer together than this value produce no samples.
	/// </summary>
	[HideInInspector]
	public float LengthSegmentThreshold = 10.0f;
	/// <summary>
	/// A sample becomes a vertex row only if it is the first of its segment, its step turns by more
	/// than this many degrees from the previous kept step, or the step is longer than
	/// MaxDistanceDiffForNewPolys. Straight stretches therefore collapse: with 10-unit samples and
	/// a limit of 20, only every third sample is kept, since 20 is not greater than 20.
	/// </summary>
	[HideInInspector]
	public float MinAngleDiffForNewPolys = 2.5f;
	[HideInInspector]
	public float MaxDistanceDiffForNewPolys = 20.0f;
	/// <summary>
	/// In the single-mesh path, SetMaterials sets the material's _MainTex scale to this U value and
	/// RoadTextureScalingV times the node count. The split path reads only the V value, as the
	/// world length of one texture repeat along the road.
	/// </summary>
	[HideInInspector]
	public float RoadTextureScalingU = 1.0f;
	/// <summary>
	/// Worked example for the split path: a segment 47 units long with this set to 5 gives
	/// (int)(47/5) = 9 repeats, so a vertex 23.5 units along gets V = 0.5 × 9 = 4.5. A segment
	/// shorter than this value gives 0 repeats, and every V becomes 0. With ShareRoadMaterial the
	/// sidewalks tile by this value as well.
	/// </summary>
	[HideInInspector]
	public float RoadTextureScalingV = 5.0f;
	[HideInInspector]
	public float MedianTextureScalingU = 1.0f;
	/// <summary>
	/// World length of one median texture repeat along V, applied per segment in
	/// CalculateMedianTriangles the same way RoadTextureScalingV is applied to the road.
	/// </summary>
	[HideInInspector]
	public float MedianTextureScalingV = 5.0f;
	/// <summary>
	/// U values for the four median vertices written by CreateMedianSegment. The two MeetsTop
	/// values go to the top-left and top-right corners, and the plain Left and Right values below
	/// go to the bottom-left and bottom-right corners. The outer bands of the texture therefore
	/// cover the side faces and the middle covers the top.
	/// </summary>
	[HideInInspector]
	public float MedianTextureUVOffsetLeftMeetsTop = 0.025f;
	[HideInInspector]
	public float MedianTextureUVOffsetRightMeetsTop = 0.975f;
	[HideInInspector]
	public float MedianTextureUVOffsetLeft = 0.001f;
	[HideInInspector]
	public float MedianTextureUVOffsetRight = 0.999f;
	/// <summary>
	/// Left sidewalk U scale; the default -1 mirrors the texture. Without ShareRoadMaterial, the
	/// split path builds the three left U values from it. With the defaults the row vertices get
	/// 0.01, 0.999 × -1 = -0.999 and -1 - 0.001 = -1.001, while UV2 keeps 0.01, 0.999 and 0.999.
	/// </summary>
	[HideInInspector]
	public float SidewalkTextureScalingULeft = -1.0f;
	/// <summary>
	/// World length of one left sidewalk texture repeat along V in the split path, used like
	/// RoadTextureScalingV unless ShareRoadMaterial is set, in which case the road's value is used
	/// instead.
	/// </summary>
	[HideInInspector]
	public float SidewalkTextureScalingVLeft = 5.0f;
	[HideInInspector]
	public float SidewalkTextureUVOffsetLeft = 0.999f;
	/// <summary>
	/// Right-hand counterpart. The road-edge vertex gets U = this - 0.001, the raised inner vertex
	/// gets SidewalkTextureUVOffsetRight × this, and the outer top vertex gets 0.001. With the
	/// defaults that is 0.999, 0.999 and 0.001.
	/// </summary>
	[HideInInspector]
	public float SidewalkTextureScalingURight = 1.0f;
	[HideInInspector]
	public float SidewalkTextureScalingVRight = 5.0f;
	[HideInInspector]
	public float SidewalkTextureUVOffsetRight = 0.999f;
	/// <summary>
	/// Left terrain U scale. In the split path without TerrainCopiesSidewalk, the outer, raised
	/// inner and base vertices get U = this - 0.001, TerrainTextureUVOffsetLeft × this, and 0.001.
	/// With the defaults that is -1.001, -0.001 and 0.001, while UV2 uses 0.999, the offset and
	/// 0.001.
	/// </summary>
	[HideInInspector]
	public float TerrainTextureScalingULeft = -1.0f;
	/// <summary>
	/// World length of one left terrain texture repeat along V, applied per segment in
	/// CalculateTerrainTriangles.
	/// </summary>
	[HideInInspector]
	public float TerrainTextureScalingVLeft = 5.0f;
	[HideInInspector]
	public float TerrainTextureUVOffsetLeft = 0.001f;
	/// <summary>
	/// Right terrain U scale. The base, raised inner and outer vertices get 0.001,
	/// TerrainTextureUVOffsetRight × this, and this - 0.001. With the defaults that is 0.001, 0.001
	/// and 0.999.
	/// </summary>
	[HideInInspector]
	public float TerrainTextureScalingURight = 1.0f;
	[HideInInspector]
	public float TerrainTextureScalingVRight = 5.0f;
	[HideInInspector]
	public float TerrainTextureUVOffsetRight = 0.001f;
	/// <summary>
	/// When true, UpdateRoad calls CreateMeshes, which keeps one child object per node segment and
	/// rebuilds only dirty ones; when false, it calls the single-mesh UpdateMesh.
	/// </summary>
	[HideInInspector]
	public bool SplitMeshes = true;
	/// <summary>
	/// When set, ProperV3 drops each road, sidewalk and terrain vertex onto the first collider
	/// below it carrying the "Terrain" tag, raised by RoadHeightAboveGeo. Median vertices do not
	/// pass through ProperV3 and are never snapped.
	/// </summary>
	[HideInInspector]
	public bool SnapToTerrain = false;
	[HideInInspector]
	public float RoadHeightAboveGeo = 0.5f;
	/// <summary>
	/// Only the split path builds median geometry. The road becomes two strips, each roadWidth
	/// wide, either side of a median medianWidth wide. A road width of 20 and a median of 5 put the
	/// left strip from -22.5 to -2.5 and the right from 2.5 to 22.5, with sidewalks starting at
	/// ±22.5. It also turns on the median handling for ROAD box colliders.
	/// </summary>
	[HideInInspector]
	public bool UseMedian;
	[HideInInspector]
	public float DefaultMedianWidth = 5.0f;
	[HideInInspector]
	public float DefaultMedianHeight;
	/// <summary>
	/// When false, no sidewalk vertices are written and the terrain shoulders start directly at the
	/// road edges; the sidewalk triangle, mesh and collider steps are skipped too.
	/// </summary>
	[HideInInspector]
	public bool UseSidewalks = true;
	/// <summary>
	/// When set, sidewalks use the road material and share its texture. Road U is squeezed into
	/// SidewalkEnd .. 1 - SidewalkEnd, which is 0.125 to 0.875 with the defaults, and the sidewalks
	/// take the outer bands, tiling along V by RoadTextureScalingV.
	/// </summary>
	[HideInInspector]
    public bool ShareRoadMaterial;
	/// <summary>
	/// With ShareRoadMaterial, the left sidewalk's three vertices get U 0.01, SidewalkStart and
	/// SidewalkEnd. The right side mirrors them as 1 - SidewalkEnd, 1 - SidewalkStart and 0.999, so
	/// the band between start and end covers the curb face on both sides.
	/// </summary>
	[HideInInspector]
	public float SidewalkStart = 0.1f;
	[HideInInspector]
	public float SidewalkEnd = 0.125f;
	[HideInInspector]
	public float DefaultSidewalkWidth = 5.0f;
	[HideInInspector]
	public float DefaultSidewalkHeight;
	[HideInInspector]
	public float DefaultSidewalkAngle;
	/// <summary>
	/// When false, terrain vertex creation, triangles, mesh objects and mesh colliders are all
	/// skipped.
	/// </summary>
	[HideInInspector]
	public bool UseTerrain = true;
	[HideInInspector]
	public float DefaultTerrainWidth = 10.0f;
	/// <summary>
	/// U value given to the terrain's inner vertices when TerrainCopiesSidewalk is set, mirrored as
	/// 1 - TerrainStart on the right, with 0 and 1 on the outer edges.
	/// </summary>
	[HideInInspector]
	public float TerrainStart = 0.15f;
	[HideInInspector]
	public float DefaultTerrainHeight;
	[HideInInspector]
	public float DefaultTerrainAngle;
	/// <summary>
	/// Switches terrain U values to the TerrainStart layout instead of the scale-and-offset layout.
	/// </summary>
	[HideInInspector]
	public bool TerrainCopiesSidewalk;
	
	// Materials
	[HideInInspector]
	public Material _roadMaterial;
	[HideInInspector]
	public Material _medianMaterial;
	[HideInInspector]
	public Material _sidewalkMaterialLeft;
	[HideInInspector]
	public Material _sidewalkMaterialRight;
	[HideInInspector]
	public Material _terrainMaterialLeft;
	[HideInInspector]
	public Material _terrainMaterialRight;

	/// <summary>
	/// CreateMeshCollider picks one of these for a new MeshCollider by searching the lower-cased
	/// object name. It tests for "road", "median", "sidewalkleft", "sidewalkright", "terrainleft"
	/// and "terrainright" in that order. The segment children RoadMesh, MedianMesh,
	/// SidewalkLeftMesh and so on each match exactly one of these.
	/// </summary>
	[HideInInspector]
	public PhysicMaterial _roadPhysicMaterial;
	[HideInInspector]
	public PhysicMaterial _medianPhysicMaterial;
	[HideInInspector]
	public PhysicMaterial _sidewalkPhysicMaterialLeft;
	[HideInInspector]
	public PhysicMaterial _sidewalkPhysicMaterialRight;
	[HideInInspector]
	public PhysicMaterial _terrainPhysicMaterialLeft;
	[HideInInspector]
	public PhysicMaterial _terrainPhysicMaterialRight;
	
	/// <summary>
	/// Object expected to hold a RoadGeneralSettings component. SaveGeneralSettings and
	/// LoadGeneralSettings copy the default sizes and feature switches to and from it, and do
	/// nothing when it or the component is missing.
	/// </summary>
	[HideInInspector]
	public GameObject _generalSettings;
	/// <summary>
	/// Object expected to hold a RoadArtSettings component, which SaveArtSettings and
	/// LoadArtSettings use for texture scaling, materials and physic materials.
	/// </summary>
	[HideInInspector]
	public GameObject _artSettings;
	
	[HideInInspector]
	public bool DrawVertNumbers;
	
	// Box Collider settings
	[HideInInspector]
	public float BoxColliderLocalOffsetX_ROAD;
	/// <summary>
	/// Per-surface offsets. After a box is placed at its computed centre, it is moved by (OffsetX,
	/// 0, OffsetZ) through TransformPoint before its forward is set. The shift therefore follows
	/// the new object's starting axes, which are the world axes for a freshly made object.
	/// </summary>
	[HideInInspector]
	public float BoxColliderLocalOffsetZ_ROAD;
	/// <summary>
	/// Box X size is the larger of the two values picked as _fwdScale and _bwdScale, times this
	/// multiplier. Z size is the larger of _side and _bcz, times the length multiplier. Values 20
	/// and 21, with 9 and 9.5 lengthwise and multipliers 1.1 and 1, give a box of 23.1 × 1 × 9.5.
	/// </summary>
	[HideInInspector]
	public float BoxColliderWidthMultiplier_ROAD = 1.0f;
	[HideInInspector]
	public float BoxColliderLengthMultiplier_ROAD = 1.0f;
	/// <summary>
	/// Angle in degrees below which OptimizeBoxColliders merges two neighbouring boxes of this
	/// surface; 0 turns merging off.
	/// </summary>
	[HideInInspector]
	public float BoxColliderMinAngleForNew_ROAD = 0.5f;
	[HideInInspector]
	public float BoxColliderLocalOffsetX_SIDEWALK_LEFT;
	[HideInInspector]
	public float BoxColliderLocalOffsetZ_SIDEWALK_LEFT;
	[HideInInspector]
	public float BoxColliderWidthMultiplier_SIDEWALK_LEFT = 1.0f;
	[HideInInspector]
	public float BoxColliderLengthMultiplier_SIDEWALK_LEFT = 1.0f;
	[HideInInspector]
	public float BoxColliderMinAngleForNew_SIDEWALK_LEFT = 0.5f;
	[HideInInspector]
	public float BoxColliderLocalOffsetX_SIDEWALK_RIGHT;
	[HideInInspector]
	public float BoxColliderLocalOffsetZ_SIDEWALK_RIGHT;
	[HideInInspector]
	public float BoxColliderWidthMultiplier_SIDEWALK_RIGHT = 1.0f;
	[HideInInspector]
	public float BoxColliderLengthMultiplier_SIDEWALK_RIGHT = 1.0f;
	[HideInInspector]
	public float BoxColliderMinAngleForNew_SIDEWALK_RIGHT = 0.5f;
	[HideInInspector]
	public float BoxColliderLocalOffsetX_TERRAIN_LEFT;
	[HideInInspector]
	public float BoxColliderLocalOffsetZ_TERRAIN_LEFT;
	[HideInInspector]
	public float BoxColliderWidthMultiplier_TERRAIN_LEFT = 1.0f;
	[HideInInspector]
	public float BoxColliderLengthMultiplier_TERRAIN_LEFT = 1.0f;
	[HideInInspector]
	public float BoxColliderMinAngleForNew_TERRAIN_LEFT = 0.5f;
	[HideInInspector]
	public float BoxColliderLocalOffsetX_TERRAIN_RIGHT;
	[HideInInspector]
	public float BoxColliderLocalOffsetZ_TERRAIN_RIGHT;
	[HideInInspector]
	public float BoxColliderWidthMultiplier_TERRAIN_RIGHT = 1.0f;
	[HideInInspector]
	public float BoxColliderLengthMultiplier_TERRAIN_RIGHT = 1.0f;
	[HideInInspector]
	public float BoxColliderMinAngleForNew_TERRAIN_RIGHT = 0.5f;
	[HideInInspector]
	public float BoxColliderLocalOffsetX_MEDIAN;
	[HideInInspector]
	public float BoxColliderLocalOffsetZ_MEDIAN;
	[HideInInspector]
	public float BoxColliderWidthMultiplier_MEDIAN = 1.0f;
	[HideInInspector]
	public float BoxColliderLengthMultiplier_MEDIAN = 1.0f;
	[HideInInspector]
	public float BoxColliderMinAngleForNew_MEDIAN = 0.5f;
	/// <summary>
	/// Wall boxes are this tall, with their centre raised by half of it so they stand up from the
	/// surface. Their X size is one unit before the current width multiplier. They are shifted half
	/// a unit along local X, positive for RIGHT options and negative otherwise, so they sit beside
	/// the edge line rather than across it.
	/// </summary>
	[HideInInspector]
	public float BoxColliderHeight_WALL = 10.0f;
	[HideInInspector]
	public float BoxColliderMinAngleForNew_WALL = 0.5f;
	/// <summary>
	/// Roof boxes sit this far above the surface point. With one section the whole box is lifted by
	/// it; with two or three sections it is the height at which the sloped boxes start.
	/// </summary>
	[HideInInspector]
	public float BoxColliderStartHeight_ROOF = 10.0f;
	/// <summary>
	/// Ridge height for TWO and THREE roof sections. The slope rises PeakHeight - StartHeight over
	/// half the roof width for TWO, or a third of it for THREE.
	/// </summary>
	[HideInInspector]
	public float BoxColliderPeakHeight_ROOF = 12.5f;
	/// <summary>
	/// Number of boxes placed per roof position: ONE is a flat box, TWO is two sloped halves named
	/// _LEFT and _RIGHT, and THREE is two slopes plus a flat _CENTER box at peak height.
	/// OptimizeBoxColliders relies on those name suffixes to merge each part separately.
	/// </summary>
	public enum RoofSections
	{
		ONE, TWO, THREE
	};
	[HideInInspector]
	public RoofSections BoxColliderSections_ROOF;
	[HideInInspector]
	public float BoxColliderMinAngleForNew_ROOF = 0.5f;
	/// <summary>
	/// Width multiplier for roof boxes; with TWO or THREE sections it is applied to the roof width
	/// before the slope angle is worked out.
	/// </summary>
	[HideInInspector]
	public float BoxColliderWidthMultiplier_ROOF = 1.0f;
	[HideInInspector]
	public bool UpdateBoxCollider_ROAD;
	[HideInInspector]
	public bool UpdateBoxCollider_SIDEWALK_LEFT;
	[HideInInspector]
	public bool UpdateBoxCollider_SIDEWALK_RIGHT;
	[HideInInspector]
	public bool UpdateBoxCollider_TERRAIN_LEFT;
	[HideInInspector]
	public bool UpdateBoxCollider_TERRAIN_RIGHT;
	[HideInInspector]
	public bool UpdateBoxCollider_WALL_SIDEWALK_LEFT;
	[HideInInspector]
	public bool UpdateBoxCollider_WALL_SIDEWALK_RIGHT;
	[HideInInspector]
	public bool UpdateBoxCollider_WALL_TERRAIN_LEFT;
	[HideInInspector]
	public bool UpdateBoxCollider_WALL_TERRAIN_RIGHT;
	[HideInInspector]
	public bool UpdateBoxCollider_MEDIAN;
	[HideInInspector]
	public bool UpdateBoxCollider_ROOF;

	/// <summary>
	/// Working copy of the settings for the surface being processed, filled by SetColliderOptions.
	/// Wall options set only the minimum angle, and ROOF sets only the angle and width multiplier,
	/// so the remaining values keep whatever an earlier call left in them.
	/// </summary>
	private float _boxColliderLocalOffsetX;
	private float _boxColliderLocalOffsetZ;
	private float _boxColliderWidthMultiplier = 1.0f;
	private float _boxColliderLengthMultiplier = 1.0f;
	private float _boxColliderMinAngleForNew = 0.5f;
	/// <summary>
	/// Used in box collider names and by OptimizeBoxColliders to find the parent to merge in.
	/// CreateBoxColliders takes its own option argument, so boxes are only merged when this field
	/// names the same surface.
	/// </summary>
	[HideInInspector]
	public ColliderPopulationOption ColliderOption;
	
	/// <summary>
	/// Next id to hand out. New nodes take it and increment it, and Awake raises it past the
	/// highest id found. SetNodeDirty also draws from it to give a node a new id when another node
	/// already has the same one, since segments are keyed by id.
	/// </summary>
	[HideInInspector]
	public int _currentRoadId;
	/// <summary>
	/// Ordered node list. Segment i runs from node i to node i + 1, and with CapRoad from the last
	/// node back to node 0. TrimFatFromNodes compacts null entries out of it before each build.
	/// </summary>
	public RoadNode[] _nodes;
	private int _lengthSegments;
	/// <summary>
	/// Row counter used as a provisional V for each vertex. ClearVars resets it and every row
	/// increments it; the triangle passes later overwrite V with distance-based values.
	/// </summary>
	private int _v_index;
	/// <summary>
	/// Sampling fraction of the current row along its segment; BlendCurrentValuesBetweenNodeValues
	/// reads it for roadWidth.
	/// </summary>
	private float percent;
	/// <summary>
	/// Road width of the row being built, set by SetCurrentValuesToNodeValue or
	/// BlendCurrentValuesBetweenNodeValues before each CreateRoadSegment. The median, sidewalk and
	/// terrain size fields below work the same way.
	/// </summary>
	private float roadWidth;
	/// <summary>
	/// Numeric suffix for box collider names, formatted "00" so 7 becomes "07". It grows by one per
	/// box position and is reset only through the BoxColliderIndex setter.
	/// </summary>
	private int _boxColliderIndex;
	
	/// <summary>
	/// Write-only access so callers can set the starting name number before a CreateBoxColliders
	/// run.
	/// </summary>
	public int BoxColliderIndex
	{
		set 
		{
			this._boxColliderIndex = value;
		}
	}
	
	public List<GameObject> _separatedMeshes;
	/// <summary>
	/// Root "Segments" object for the split path. CreateMeshes makes it once under this object, and
	/// each dirty node's "Segment_&lt;node name&gt;" child is rebuilt beneath it.
	/// </summary>
	public GameObject _segmentParentObject;
	public GameObject _buildingParentObject;
	public GameObject _propsParentObject;
	public GameObject _road;
	private Mesh _roadMesh;
	private MeshRenderer _roadMeshRenderer;
	private List<Vector3> _roadVertices;
	private List<Vector2> _roadUVs;
	private int[] _roadTriangles;
	private int _roadVertexIndex;
	private int _roadTriangleIndex;
	public GameObject _median;
	private Mesh _medianMesh;
	private MeshRenderer _medianMeshRenderer;
	private List<Vector3> _medianVertices;
	private List<Vector2> _medianUVs;
	private int[] _medianTriangles;
	private int _medianVertexIndex;
	private int _medianTriangleIndex;
	private float medianWidth;
	private float medianHeight;
	public GameObject _sidewalkLeft;
	private Mesh _sidewalkMeshLeft;
	private MeshRenderer _sidewalkMeshRendererLeft;
	private List<Vector3> _sidewalkVerticesLeft;
	private List<Vector2> _sidewalkUVsLeft;
	private int[] _sidewalkTrianglesLeft;
	private int _sidewalkVertexIndexLeft;
	private int _sidewalkTriangleIndexLeft;
	private float sidewalkWidthLeft;
	private float sidewalkHeightLeft;
	public GameObject _sidewalkRight;
	private Mesh _sidewalkMeshRight;
	private MeshRenderer _sidewalkMeshRendererRight;
	private List<Vector3> _sidewalkVerticesRight;
	private List<Vector2> _sidewalkUVsRight;
	private int[] _sidewalkTrianglesRight;
	private int _sidewalkVertexIndexRight;
	private int _sidewalkTriangleIndexRight;
	private float sidewalkWidthRight;
	private float sidewalkHeightRight;
	public GameObject _terrainLeft;
	private Mesh _terrainMeshLeft;
	private MeshRenderer _terrainMeshRendererLeft;
	private List<Vector3> _terrainVerticesLeft;
	private List<Vector2> _terrainUVsLeft;
	private int[] _terrainTrianglesLeft;
	private int _terrainVertexIndexLeft;
	private int _terrainTriangleIndexLeft;
	private float terrainWidthLeft;
	private float terrainHeightLeft;
	public GameObject _terrainRight;
	private Mesh _terrainMeshRight;
	private MeshRenderer _terrainMeshRendererRight;
	private List<Vector3> _terrainVerticesRight;
	private List<Vector2> _terrainUVsRight;
	private int[] _terrainTrianglesRight;
	private int _terrainVertexIndexRight;
	private int _terrainTriangleIndexRight;
	private float terrainWidthRight;
	private float terrainHeightRight;
	private float lastNodeCreationTime;
	
	/// <summary>
	/// Time of the last call to CreateNode that passed the timing check, used to drop calls that
	/// arrive within a quarter second.
	/// </summary>
	private DateTime nodeCreationTime;
	
	/// <summary>
	/// Turns a mouse ray into a new node: checks the manager, rate-limits, and requires this road
	/// to be the selected one. It then casts the ray against a temporary ground plane or any other
	/// collider and spawns the node template at the hit. Finally it fills in defaults, passes the
	/// node to SetNodeDirty, rebuilds meshes and selects it. Returns null when any check fails or
	/// the ray hits nothing.
	/// </summary>
	public RoadNode CreateNode(Ray mouseRay)
	{
		if(Manager == null)
			Manager = RoadManager.Instance;
		if(Manager != null)
		{
			if(Manager.Locked)
				return null;
		}
		else
		{
			return null;
		}
		RoadNode _roadNode = null;
		// Debounce: if the previous accepted call was less than 0.25 seconds ago, for example a
		// second click 0.1 s later, the call is dropped. The timestamp is updated before the
		// selected-road check, so a call rejected there still restarts the window.
		if(DateTime.Compare(DateTime.Now, nodeCreationTime.AddSeconds(0.25f) ) < 0)
		{
			Debug.Log("Returning");
			return null;
		}
		nodeCreationTime = DateTime.Now;
		// Make sure we're actually editing this one before creation
		if(Manager != null)
			if(Manager.SelectedRoad != this)
				return null;

		// A temporary 10000 × 1 × 10000 box collider at the origin, centred at y = -0.5 so its top
		// face lies at y = 0, gives the ray something to hit where there is no scene geometry. Any
		// leftover object of the same name is removed first. The plane is destroyed again at the
		// end whether or not the ray hit.
		GameObject temp_p = GameObject.Find("TEMP PLANE");
		if(temp_p != null)
			DestroyImmediate(temp_p);
		temp_p = new GameObject("TEMP PLANE");
		BoxCollider temp_bc = temp_p.AddComponent<BoxCollider>();
		temp_bc.size = new Vector3(10000f, 1f, 10000f);
		temp_bc.center = new Vector3(0, -0.5f, 0);
		RaycastHit _hit;
		// Physics.Raycast reports the nearest hit, so a scene collider above the plane, such as an
		// existing road's mesh collider, takes precedence over the plane.
		if(Physics.Raycast(mouseRay, out _hit, Mathf.Infinity))
		{
			int _index = 0;
			if(_nodes != null)
			{
				foreach(RoadNode n in _nodes)
				{
					if(n.isSelected)
						break;
					_index++;
				}
			}
			Vector3 _p = _hit.point;
			
			// Guarantees a non-null array so the Length checks that follow cannot throw.
			if(_nodes == null)
				_nodes = new RoadNode[0];
			GameObject _tmp = (GameObject)Instantiate(node, _p, Quaternion.identity);
			_roadNode = _tmp.GetComponent<RoadNode>();
			_roadNode.id = _currentRoadId;
			_tmp.name = NodeName();
			// New nodes are parented under a "Nodes" child; if the lookup returns null, one is
			// created at this object's origin.
			GameObject _NodeParent = EB.Util.GetObjectExactMatch(gameObject, "Nodes");
			if(_NodeParent == null)
			{
				_NodeParent = new GameObject("Nodes");
				_NodeParent.transform.parent = this.transform;
				_NodeParent.transform.localPosition = Vector3.zero;
				node.transform.eulerAngles = Vector3.zero;
			}
			_tmp.transform.parent = _NodeParent.transform;
			// Aims the new node's forward from the last node in the array toward it, so a last
			// node at (0,0,0) and a new one at (10,0,0) give forward +X. With no existing nodes,
			// the new node keeps its identity rotation.
			if(_nodes.Length > 0)
			{
				Vector3 _newDir = _tmp.transform.position - _nodes[_nodes.Length -1].transform.position;
				_tmp.transform.forward = _newDir;
			}
			_roadNode.RoadWidth = DefaultRoadWidth;
			_roadNode.MedianWidth = DefaultMedianWidth;
			_roadNode.MedianHeight = DefaultMedianHeight;
			_roadNode.SidewalkWidthLeft = DefaultSidewalkWidth;
			_roadNode.SidewalkHeightLeft = DefaultSidewalkHeight;
			_roadNode.SidewalkWidthRight = DefaultSidewalkWidth;
			_roadNode.SidewalkHeightRight = DefaultSidewalkHeight;
			_roadNode.TerrainWidthLeft = DefaultTerrainWidth;
			_roadNode.TerrainHeightLeft = DefaultTerrainHeight;
			_roadNode.TerrainWidthRight = DefaultTerrainWidth;
			_roadNode.TerrainHeightRight = DefaultTerrainHeight;
			_roadNode.BackTangentLength = DefaultTangentLength;
			_roadNode.FrontTangentLength = DefaultTangentLength;
			_roadNode.UpdateTangents();
			
			// The id was taken, and NodeName read, before this increment, so the object name
			// Node_ID_<n> matches the node's id.
			_currentRoadId++;
			
			// With a closed road, node 0 is marked too, so the segment that wraps back to it is
			// rebuilt.
			if(CapRoad)
			{
				SetNodeDirty(_nodes[0]);
			}
			SetNodeDirty(_roadNode);
			CreateMeshes();

			Debug.Log(_roadNode.name + " created at: " + _hit.point + ".");
			SelectNode(_roadNode);
		}
		DestroyImmediate(temp_p);
		return _roadNode;
	}
	/// <summary>
	/// Same as CreateNode but at a given point. It has no manager, lock, timing or selection checks
	/// and no raycast, so it always spawns a node.
	/// </summary>
	public RoadNode CreateNodeAtPosition(Vector3 position)
	{
		RoadNode _roadNode = null;
		int _index = 0;
		if(_nodes != null)
		{
			foreach(RoadNode n in _nodes)
			{
				if(n.isSelected)
					break;
				_index++;
			}
		}
		if(_nodes == null)
			_nodes = new RoadNode[0];
		GameObject _tmp = (GameObject)Instantiate(node, position, Quaternion.identity);
		_roadNode = _tmp.GetComponent<RoadNode>();
		_roadNode.id = _currentRoadId;
		_tmp.name = NodeName();
		GameObject _NodeParent = EB.Util.GetObjectExactMatch(gameObject, "Nodes");
		if(_NodeParent == null)
		{
			_NodeParent = new GameObject("Nodes");
			_NodeParent.transform.parent = this.transform;
			_NodeParent.transform.localPosition = Vector3.zero;
			node.transform.eulerAngles = Vector3.zero;
		}
		_tmp.transform.parent = _NodeParent.transform;
		if(_nodes.Length > 0)
		{
			Vector3 _newDir = _tmp.transform.position - _nodes[_nodes.Length -1].transform.position;
			_tmp.transform.forward = _newDir;
		}
		_roadNode.RoadWidth = DefaultRoadWidth;
		_roadNode.MedianWidth = DefaultMedianWidth;
		_roadNode.MedianHeight = DefaultMedianHeight;
		_roadNode.SidewalkWidthLeft = DefaultSidewalkWidth;
		_roadNode.SidewalkHeightLeft = DefaultSidewalkHeight;
		_roadNode.SidewalkWidthRight = DefaultSidewalkWidth;
		_roadNode.SidewalkHeightRight = DefaultSidewalkHeight;
		_roadNode.TerrainWidthLeft = DefaultTerrainWidth;
		_roadNode.TerrainHeightLeft = DefaultTerrainHeight;
		_roadNode.TerrainWidthRight = DefaultTerrainWidth;
		_roadNode.TerrainHeightRight = DefaultTerrainHeight;
		_roadNode.BackTangentLength = DefaultTangentLength;
		_roadNode.FrontTangentLength = DefaultTangentLength;
		_roadNode.UpdateTangents();
		
		_currentRoadId++;
			
		if(CapRoad)
		{
			SetNodeDirty(_nodes[0]);
		}
		SetNodeDirty(_roadNode);
		CreateMeshes();

		Debug.Log(_roadNode.name + " created at: " + position + ".");
		SelectNode(_roadNode);
		return _roadNode;
	}
	/// <summary>
	/// Rotates the node order so n becomes the last node. For example, [A,B,C,D,E] with n = C gives
	/// a first half [A,B,C], a second half [D,E] and a result of [D,E,A,B,C]. It needs at least
	/// three nodes. If n is not in the array, its index stays 0 and node 0 is treated as the chosen
	/// one.
	/// </summary>
	public void SetAsEndNode(RoadNode n)
	{
		if(_nodes.Length < 3) // Break out if there aren't enough nodes.
			return;
		if(n != _nodes[_nodes.Length-1]) // Delete the segment object if this node isn't already the original end node.
			DestroyImmediate(_nodes[_nodes.Length-1].SegmentObject);
		int _index = 0;
		for(int i = 0; i < _nodes.Length; i++)
		{
			if(_nodes[i] == n)
			{
				_index = i;
				break;
			}
		}
		Debug.Log("Index: " + _index); // Debugging
		RoadNode[] _firstHalf = new RoadNode[_index+1];
		for(int j = 0; j < _firstHalf.Length; j ++) // Transfer the front half (front to selected node) of nodes into the first half array
			_firstHalf[j] = _nodes[j];
		RoadNode[] _secondHalf = new RoadNode[_nodes.Length - _index - 1];
		Debug.Log("First half Length: " + _secondHalf.Length); // Debugging
		int _o = 0;
		Debug.Log("Nodes length: " + _nodes.Length);
		for(int i = 0; i < _secondHalf.Length; i++) // Transfer the back half (following selected node until end) of the nodes into the second half array.
		{
			Debug.Log("i: " + i);
			Debug.Log("Looking for element: " + (_index + i + 1));
			_secondHalf[i] = _nodes[_index + i+1];
		}
		// Writes the second half first and the first half after it, in place; this works because
		// both halves were copied out beforehand.
		for(int m = 0; m < _nodes.Length; m++) // Reset the node array
		{
			if(m < _secondHalf.Length)
				_nodes[m] = _secondHalf[m];
			else
				_nodes[m] = _firstHalf[m - _secondHalf.Length];
		}
		Debug.Log("Total Nodes After Re-ORder: " + _nodes.Length);
		foreach(RoadNode _n in _nodes)
		{
			Debug.Log("Node: " + _n.id);
		}
		// Every node's place in the chain may have changed, so all are marked dirty and rebuilt
		// before n is selected again.
		UpdateAll();
		
		SelectNode(n);
	}
	public string NodeName()
	{
		return "Node_ID_" + _currentRoadId;
	}
	/// <summary>
	/// Refreshes every node's tangents, marks each one dirty, and rebuilds once; does nothing for a
	/// null or empty array.
	/// </summary>
	public void UpdateAll()
	{
		if(_nodes != null && _nodes.Length > 0)
		{
			foreach(RoadNode n in _nodes)
			{
				n.UpdateTangents();
				SetNodeDirty(n);
			}
			CreateMeshes();
		}
	}
	/// <summary>
	/// Marks n dirty together with the node before it, because that node's segment ends at n. For
	/// the first node, the one before is the last node: n at index 0 of four marks nodes 0 and 3. A
	/// node that is not in the array only gets its tangents updated.
	/// </summary>
	public void SetNodeDirty(RoadNode n)
	{
		n.UpdateTangents();
		int _index = 0;
		if(_nodes != null)
		{
			for(int i = 0; i < _nodes.Length; i++)
			{
				if(_nodes[i] == n)
				{
					_index = i;
					_nodes[i].IsDirty = true;
					_nodes[i].UpdateTangents();
					foreach(RoadNode _n in _nodes)
					{
						// Segments are stored by id, so if another node already carries n's id, n
						// is moved to the next free id to keep the keys distinct.
						if(_n != null && _n.id == n.id && _n != n)
						{
							n.id = _currentRoadId++;
						}
					}
					if(i-1 >= 0)
					{
						if(_nodes[i-1] != null)
							_nodes[i-1].IsDirty = true;
					}
					else
					{
						if(_nodes[_nodes.Length-1] != null)
							_nodes[_nodes.Length-1].IsDirty = true;
					}
				}
			}
		}
	}
	/// <summary>
	/// Selects n and deselects every other node; passing a node that is not in the array deselects
	/// them all.
	/// </summary>
	public void SelectNode(RoadNode n)
	{
		if(_nodes != null)
		{
			foreach(RoadNode _roadNode in _nodes)
			{
				if(_roadNode == n)
				{
					_roadNode.Select(true);
				}
				else
				{
					_roadNode.Select(false);
				}
			}
		}
	}
	public void DestroyNode(RoadNode roadNode)
	{
		if(Application.isPlaying)
			return;
	}

	/// <summary>
	/// Single-mesh build used when SplitMeshes is false. It resets the accumulators and samples
	/// every segment into one set of vertex lists. It then computes triangles, writes the _road,
	/// sidewalk and terrain meshes, scales materials and adds mesh colliders. _lp, _ln and _b carry
	/// the last kept row across segment boundaries, so the angle test continues from one segment
	/// into the next. No median geometry is built here.
	/// </summary>
	private void UpdateMesh()
	{
		if(_nodes == null)
			return;
		ClearVars();
		ClearMeshes();
		SetupRoad();
		SetupSidewalks(UseSidewalks);
		SetupTerrain(UseTerrain);
		TrimFatFromNodes();
		// At least two nodes are needed for any segment; the early return leaves the accumulators
		// cleared.
		if(_nodes.Length < 2)
		{
			return;
		}
		Vector3 _v1, _v2, _t1, _t2, _ea1, _ea2, _ta1, _ta2;
		GameObject _go;
		Transform _trans;
		Vector3 _lp = Vector3.zero;
		Vector3 _ln = Vector3.zero;
		bool _b = false;
		for(int i = 0; i < _nodes.Length; i++)
		{
			if(i==_nodes.Length-1 && !CapRoad) // The last node is being considered, but the road is not capped. Therefore, there will be no segment from this node to back to 0, so don't draw anything.
			{
				break;
			}
			if(i==_nodes.Length-1 && CapRoad) // Okay, this is the last node, but we're drawing it back to the first node, thereby "capping" the road.
			{
				// Details about part of the road we are building to draw.
				_v1 = _nodes[i].transform.position;
				_ea1 = _nodes[i].transform.rotation.eulerAngles;
				_v2 = _nodes[0].transform.position;
				_ea2 = _nodes[0].transform.rotation.eulerAngles;
				_t1 = _nodes[i].TangentPointTwo.transform.position;
				_ta1 = _nodes[i].TangentPointTwo.transform.eulerAngles;
				_t2 = _nodes[0].TangentPointOne.transform.position;
				_ta2 = _nodes[0].TangentPointOne.transform.eulerAngles;

				// Number of samples along this segment; see LengthSegmentThreshold for a worked
				// example.
				int _length = (int)(Vector3.Magnitude(_nodes[0].transform.position - _nodes[i].transform.position) / LengthSegmentThreshold);	
				Vector3 _currentPos, _fw, _up, _v3;
				float segmentPercent = 1f / (float)_length;
				if(i == _nodes.Length-2)
					segmentPercent = 1f/((float)_length-1f);
				CubicBez _b1 = new CubicBez(_nodes[i].transform.position, _nodes[0].transform.position, _nodes[i].TangentPointTwo.transform.position, _nodes[0].TangentPointOne.transform.position);
				for(int j = 0; j < _length; j++)
				{
					percent = ((float)j/(float)_length);
					_go = new GameObject();
					_trans = _go.transform;
					_currentPos = _b1.Interp(percent);
					// The first kept row has no earlier row, so it faces along the node's forward;
					// later rows face from the last kept row toward the current sample.
					if(_b)
						_fw = _currentPos - _ln;
					else
						_fw = _nodes[i].transform.forward;
					_up = Vector3.Lerp(_nodes[i].transform.up, _nodes[0].transform.up, percent);
					// cross(up, forward) points to the road's right: with up +Y and forward +Z it
					// gives +X, so -0.5 × width along it is the left edge and +0.5 × width is the
					// right edge.
					_v3 = Vector3.Normalize(Vector3.Cross(_up, _fw));
					_trans.position = _currentPos;
					BlendCurrentValuesBetweenNodeValues(_nodes[i], _nodes[0], percent);
					// _lp is the step that led to the last kept row, and the angle compares it
					// with the step from that row to this sample.
					float _ang = Vector3.Angle(_lp, _trans.position - _ln);
					float _dist = Vector3.Magnitude(_trans.position - _ln);
					if(j==0 || _ang > MinAngleDiffForNewPolys || _dist > MaxDistanceDiffForNewPolys)
					{
						CreateRoadSegment(_trans, _v3);
						_lp = _trans.position - _ln;
						_ln = _trans.position;
						_b = true;
					}
					DestroyImmediate(_go);
				}
				// On a closed road an extra row is laid exactly at node 0, with node 0's own sizes
				// and orientation, so the closing seam uses the same values as the start.
				_go = new GameObject();
				_trans = _go.transform;
				_trans.transform.position = _nodes[0].transform.position;
				SetCurrentValuesToNodeValue(_nodes[0]);
				Vector3 _transFw = _nodes[0].transform.forward;
				Vector3 _transUp = _nodes[0].transform.up;
				Vector3 _normal = Vector3.Normalize(Vector3.Cross(_transUp, _transFw));
				CreateRoadSegment(_trans, _normal);
				DestroyImmediate(_go);
			}
			else
			{
				_v1 = _nodes[i].transform.position;
				_ea1 = _nodes[i].transform.rotation.eulerAngles;
				_v2 = _nodes[i+1].transform.position;
				_ea2 = _nodes[i+1].transform.rotation.eulerAngles;
				_t1 = _nodes[i].TangentPointTwo.transform.position;
				_ta1 = _nodes[i].TangentPointTwo.transform.eulerAngles;
				_t2 = _nodes[i+1].TangentPointOne.transform.position;
				_ta2 = _nodes[i+1].TangentPointOne.transform.eulerAngles;
				
				int _length = (int)(Vector3.Magnitude(_nodes[i+1].transform.position - _nodes[i].transform.position) / LengthSegmentThreshold);	
				Vector3 _currentPos, _fw, _up, _v3;
				float segmentPercent = 1f / (float)_length;
				if(i == _nodes.Length-2)
					segmentPercent = 1f/((float)_length-1f);
				CubicBez _b1 = new CubicBez(_nodes[i].transform.position, _nodes[i+1].transform.position, _nodes[i].TangentPointTwo.transform.position, _nodes[i+1].TangentPointOne.transform.position);
				for(int j = 0; j < _length; j++)
				{
					percent = ((float)j/(float)_length);
					_go = new GameObject();
					_trans = _go.transform;
					_currentPos = _b1.Interp(percent);
					if(_b)
						_fw = _currentPos - _ln;
					else
						_fw = _nodes[i].transform.forward;
					Vector3 _fwUp = Vector3.Lerp(_nodes[i].transform.up, _nodes[i+1].transform.up, percent);
					Vector3 _fwNormal = Vector3.Normalize(Vector3.Cross(_fwUp, _fw));
					_trans.position = _currentPos;
					BlendCurrentValuesBetweenNodeValues(_nodes[i], _nodes[i+1], percent);
					float _ang = Vector3.Angle(_lp, _trans.position - _ln);
					float _dist = Vector3.Magnitude(_trans.position - _ln);
					if(j==0 || _ang > MinAngleDiffForNewPolys || _dist > MaxDistanceDiffForNewPolys)
					{
						CreateRoadSegment(_trans, _fwNormal);
						_lp = _trans.position - _ln;
						_ln = _trans.position;
						_b = true;
					}
					DestroyImmediate(_go);
				}
			}
		}
		// Triangles can only be built after every row exists, since each quad joins one row to the
		// next.
		CalculateRoadTriangles();
		AssignTrianglesToRoad();
		CalculateSidewalkTriangles();
		AssignTrianglesToSidewalkLeft();
		AssignTrianglesToSidewalkRight();
		CalculateTerrainTriangles();
		AssignTrianglesToTerrainLeft();
		AssignTrianglesToTerrainRight();
		
		SetMaterials();
		
		// Each surface gets a fresh mesh collider from its finished mesh, with sidewalk and
		// terrain colliders only when those features are on.
		CreateMeshCollider(_road);
		if(UseSidewalks)
		{
			CreateMeshCollider(_sidewalkLeft);
			CreateMeshCollider(_sidewalkRight);
		}
		if(UseTerrain)
		{
			CreateMeshCollider(_terrainLeft);
			CreateMeshCollider(_terrainRight);
		}
	}
	/// <summary>
	/// Replaces any MeshCollider on go with a new one built from its MeshFilter's shared mesh, and
	/// picks the physic material by object name. An object without a MeshFilter still loses its old
	/// collider and gets no new one.
	/// </summary>
	private void CreateMeshCollider(GameObject go)
	{
		if(go.GetComponent<MeshCollider>() != null)
		{
			DestroyImmediate(go.GetComponent<MeshCollider>());
		}
		MeshFilter mf = go.GetComponent<MeshFilter>();
		if(mf != null)
		{
			MeshCollider _mc = go.AddComponent<MeshCollider>();
			_mc.sharedMesh = (Mesh)mf.sharedMesh;
			string _goName = _mc.gameObject.name.ToLower();
			if(_goName.Contains("road"))
			{
				_mc.material = _roadPhysicMaterial;
			}
			else if(_goName.Contains("median"))
			{
				_mc.material = _medianPhysicMaterial;
			}
			else if(_goName.Contains("sidewalkleft"))
			{
				_mc.material = _sidewalkPhysicMaterialLeft;
			}
			else if(_goName.Contains("sidewalkright"))
			{
				_mc.material = _sidewalkPhysicMaterialRight;
			}
			else if(_goName.Contains("terrainleft"))
			{
				_mc.material = _terrainPhysicMaterialLeft;
			}
			else if(_goName.Contains("terrainright"))
			{
				_mc.material = _terrainPhysicMaterialRight;
			}
		}
	}
	/// <summary>
	/// Removes a surface's whole box collider set by destroying the parent object named by
	/// GetColliderParentName; does nothing if there is none.
	/// </summary>
	public void ClearBoxColliders(ColliderPopulationOption option)
	{
		GameObject _go = EB.Util.GetObjectExactMatch(gameObject, GetColliderParentName(option));
		if(_go != null)
		{
			DestroyImmediate(_go);
		}
	}
	/// <summary>
	/// Parent object name for each surface's boxes. ROAD uses the plain name "BoxColliders", which
	/// is also the fallback.
	/// </summary>
	private string GetColliderParentName(ColliderPopulationOption option)
	{
		string _ret = "BoxColliders";
		switch(option)
		{
			case ColliderPopulationOption.ROAD: _ret = "BoxColliders"; break;
			case ColliderPopulationOption.MEDIAN: _ret = "BoxColliders_MEDIAN"; break;
			case ColliderPopulationOption.SIDEWALK_LEFT: _ret = "BoxColliders_SIDEWALK_LEFT"; break;
			case ColliderPopulationOption.SIDEWALK_RIGHT: _ret = "BoxColliders_SIDEWALK_RIGHT"; break;
			case ColliderPopulationOption.TERRAIN_LEFT: _ret = "BoxColliders_TERRAIN_LEFT"; break;
			case ColliderPopulationOption.TERRAIN_RIGHT: _ret = "BoxColliders_TERRAIN_RIGHT"; break;
			case ColliderPopulationOption.WALL_SIDEWALK_LEFT: _ret = "BoxColliders_WALL_SIDEWALK_LEFT"; break;
			case ColliderPopulationOption.WALL_SIDEWALK_RIGHT: _ret = "BoxColliders_WALL_SIDEWALK_RIGHT"; break;
			case ColliderPopulationOption.WALL_TERRAIN_LEFT: _ret = "BoxColliders_WALL_TERRAIN_LEFT"; break;
			case ColliderPopulationOption.WALL_TERRAIN_RIGHT: _ret = "BoxColliders_WALL_TERRAIN_RIGHT"; break;
			case ColliderPopulationOption.ROOF: _ret = "BoxColliders_ROOF"; break;
		}
		return(_ret);
	}
	/// <summary>
	/// Copies the chosen surface's offset, multiplier and merge-angle settings into the private
	/// working fields read by CreateBoxColliders and OptimizeBoxColliders.
	/// </summary>
	private void SetColliderOptions(ColliderPopulationOption option)
	{
		switch(option)
		{
			case ColliderPopulationOption.ROAD:
				_boxColliderLocalOffsetX = BoxColliderLocalOffsetX_ROAD;
				_boxColliderLocalOffsetZ = BoxColliderLocalOffsetZ_ROAD;
				_boxColliderWidthMultiplier = BoxColliderWidthMultiplier_ROAD;
				_boxColliderLengthMultiplier = BoxColliderLengthMultiplier_ROAD;
				_boxColliderMinAngleForNew = BoxColliderMinAngleForNew_ROAD;
			break;
			case ColliderPopulationOption.MEDIAN:
				_boxColliderLocalOffsetX = BoxColliderLocalOffsetX_MEDIAN;
				_boxColliderLocalOffsetZ = BoxColliderLocalOffsetZ_MEDIAN;
				_boxColliderWidthMultiplier = BoxColliderWidthMultiplier_MEDIAN;
				_boxColliderLengthMultiplier = BoxColliderLengthMultiplier_MEDIAN;
				_boxColliderMinAngleForNew = BoxColliderMinAngleForNew_MEDIAN;
			break;
			case ColliderPopulationOption.SIDEWALK_LEFT:
				_boxColliderLocalOffsetX = BoxColliderLocalOffsetX_SIDEWALK_LEFT;
				_boxColliderLocalOffsetZ = BoxColliderLocalOffsetZ_SIDEWALK_LEFT;
				_boxColliderWidthMultiplier = BoxColliderWidthMultiplier_SIDEWALK_LEFT;
				_boxColliderLengthMultiplier = BoxColliderLengthMultiplier_SIDEWALK_LEFT;
				_boxColliderMinAngleForNew = BoxColliderMinAngleForNew_SIDEWALK_LEFT;
			break;
			case ColliderPopulationOption.SIDEWALK_RIGHT:
				_boxColliderLocalOffsetX = BoxColliderLocalOffsetX_SIDEWALK_RIGHT;
				_boxColliderLocalOffsetZ = BoxColliderLocalOffsetZ_SIDEWALK_RIGHT;
				_boxColliderWidthMultiplier = BoxColliderWidthMultiplier_SIDEWALK_RIGHT;
				_boxColliderLengthMultiplier = BoxColliderLengthMultiplier_SIDEWALK_RIGHT;
				_boxColliderMinAngleForNew = BoxColliderMinAngleForNew_SIDEWALK_RIGHT;
			break;
			case ColliderPopulationOption.TERRAIN_LEFT:
				_boxColliderLocalOffsetX = BoxColliderLocalOffsetX_TERRAIN_LEFT;
				_boxColliderLocalOffsetZ = BoxColliderLocalOffsetZ_TERRAIN_LEFT;
				_boxColliderWidthMultiplier = BoxColliderWidthMultiplier_TERRAIN_LEFT;
				_boxColliderLengthMultiplier = BoxColliderLengthMultiplier_TERRAIN_LEFT;
				_boxColliderMinAngleForNew = BoxColliderMinAngleForNew_TERRAIN_LEFT;
			break;
			case ColliderPopulationOption.TERRAIN_RIGHT:
				_boxColliderLocalOffsetX = BoxColliderLocalOffsetX_TERRAIN_RIGHT;
				_boxColliderLocalOffsetZ = BoxColliderLocalOffsetZ_TERRAIN_RIGHT;
				_boxColliderWidthMultiplier = BoxColliderWidthMultiplier_TERRAIN_RIGHT;
				_boxColliderLengthMultiplier = BoxColliderLengthMultiplier_TERRAIN_RIGHT;
				_boxColliderMinAngleForNew = BoxColliderMinAngleForNew_TERRAIN_RIGHT;
			break;
			case ColliderPopulationOption.WALL_SIDEWALK_LEFT:
			case ColliderPopulationOption.WALL_SIDEWALK_RIGHT:
			case ColliderPopulationOption.WALL_TERRAIN_LEFT:
			case ColliderPopulationOption.WALL_TERRAIN_RIGHT:
				_boxColliderMinAngleForNew = BoxColliderMinAngleForNew_WALL;
			break;
			case ColliderPopulationOption.ROOF:
				_boxColliderMinAngleForNew = BoxColliderMinAngleForNew_ROOF;
				_boxColliderWidthMultiplier = BoxColliderWidthMultiplier_ROOF;
			break;
		}
	}
	/// <summary>
	/// Builds box colliders for one surface from the vertices of go's mesh. It removes go's
	/// MeshCollider and walks the vertex indices. At indices chosen by how many boxes have been
	/// made so far (_iteration), it picks corner vertices, averages them for the box centre and
	/// takes distances between them for its size. The index patterns assume the row layouts the
	/// mesh builders here produce. Boxes go under the surface's parent object, and merging runs at
	/// the end.
	/// </summary>
	public void CreateBoxColliders(GameObject go, ColliderPopulationOption option)
	{
		// Get the options
		bool _createWalls = option.ToString().Contains("WALL")? true : false;
		// The WALL and RIGHT tests read the enum member's name, so renaming members changes which
		// branch runs.
		bool _right = option.ToString().Contains("RIGHT")? true : false;
		// A road with a median holds two strips per row and twice the triangles, which the extra
		// median handling below accounts for.
		bool _fixForMedian = (UseMedian && option == ColliderPopulationOption.ROAD)? true : false;
		
		string _confirmedColliderParentName = GetColliderParentName(option);
		
		// Find the collider list parent
		GameObject _colliderParent = EB.Util.GetObjectExactMatch(gameObject, _confirmedColliderParentName);
		
		// Set the preferences based on the option
		SetColliderOptions(option);

		// _segments is the number of quads across: WidthSegments for ROAD and ROOF, 3 for MEDIAN
		// and 2 otherwise. _vertsPerSegment is 2 × _segments + 1, so 2 gives 5.
		int _segments = GetSegments(option);
		int _vertsPerSegment = GetVertsPerSegment(_segments);
		
		if(_colliderParent == null)
		{
			_colliderParent = new GameObject(_confirmedColliderParentName);
			_colliderParent.transform.parent = this.transform;
			_colliderParent.transform.localPosition = Vector3.zero;
			_colliderParent.transform.localEulerAngles = Vector3.zero;
		}
		// After this the surface collides only through the boxes created below.
		if(go.GetComponent<MeshCollider>() != null)
		{
			DestroyImmediate(go.GetComponent<MeshCollider>());
		}
		MeshFilter mf = go.GetComponent<MeshFilter>();
		int _iteration = 0;
		if(mf != null)
		{
			Vector3[] _vertices = mf.sharedMesh.vertices;
			// Caps the number of boxes at the triangle index count divided by six per quad across.
			// A road with WidthSegments 2 and six rows has 60 indices, and 60 / 12 gives 5 boxes.
			int _loops = mf.sharedMesh.triangles.Length/(_segments*6);
			for (int i = 0; i < _vertices.Length; i++)
			{
				// Skip the rest of the vertices once we've hit our count (or are close enough when fixing a median)
				if(_fixForMedian)
				{
					// For the median road two further iterations are allowed, one of which is
					// spent skipping the cross-over between strips.
					if(_iteration > _loops + 1)
						continue;
				}
				else if(!_fixForMedian)
				{
					if(_iteration >= _loops)
						continue;
				}
				// Create the things that we need to create the collider
				bool _create = false;
				// Default box: one unit tall with its centre at y = -0.5, so its top face lies on
				// the surface point. Walls and roofs change the height values.
				float _bcx = 0, _bcy = 0, _bcz = 0, _fwdScale = 0, _bwdScale = 0, _side = 0, _cbx = 0, _cby = -0.5f, _cbz = 0;
				Vector3 _pos = Vector3.zero, _dir = Vector3.forward;
				GameObject _singleBoxCollider = null;
				float _boxColliderYScale = 1f;
				float _boxColliderYOffset = 0f;
				float _boxColliderHeight = -0.5f;
				float _boxColliderXOffset = 0;
				// Calculate everything
				if(_iteration == 0)
				{
					// The first box, the second and every later one each use their own vertex
					// pattern. Each pattern fires at one vertex index and fills _pos, _dir and the
					// four length values. For the strip surfaces, this first pattern fires at
					// index _vertsPerSegment.
					switch(option)
					{
						case ColliderPopulationOption.ROAD:
						case ColliderPopulationOption.ROOF:
							if(i>0 && i%_vertsPerSegment == 0)
							{
								// Create variables
								_create = true;
								_pos = (_vertices[i] + _vertices[i-1] + _vertices[i-_vertsPerSegment] + _vertices[i-_vertsPerSegment + 1])*0.25f;
								_dir = ((_vertices[i-1] - _vertices[i])*0.5f + (_vertices[1] - _vertices[0])*0.5f);
								_fwdScale = (_vertices[0]-_vertices[i]).magnitude;
								_bwdScale = (_vertices[1]-_vertices[i-1]).magnitude;
								_side = (_vertices[0]-_vertices[1]).magnitude;
								_bcz = (_vertices[i]-_vertices[i-1]).magnitude;

							}
							break;
						case ColliderPopulationOption.MEDIAN:
							if(i>0 && i%_vertsPerSegment == 0)
							{
								// Create variables
								_create = true;
								_pos = (_vertices[2] + _vertices[3] + _vertices[4] + _vertices[5])*0.25f;
								_dir = ((_vertices[i-1] - _vertices[i])*0.5f + (_vertices[1] - _vertices[0])*0.5f);
								_fwdScale = (_vertices[0]-_vertices[i]).magnitude;
								_bwdScale = (_vertices[1]-_vertices[i-1]).magnitude;
								_side = (_vertices[0]-_vertices[1]).magnitude;
								_bcz = (_vertices[i]-_vertices[i-1]).magnitude;
							}
							break;
						case ColliderPopulationOption.SIDEWALK_LEFT:
						case ColliderPopulationOption.TERRAIN_LEFT:
							if(i>0 && i%_vertsPerSegment == 0)
							{
								_create = true;
								_pos = (_vertices[0] + _vertices[1] + _vertices[2] + _vertices[3])*0.25f;
								_dir = (_vertices[1] - _vertices[0])*0.5f + (_vertices[2] - _vertices[3])*0.5f;
								_fwdScale = (_vertices[0]-_vertices[3]).magnitude;
								_bwdScale = (_vertices[1]-_vertices[2]).magnitude;
								_side = (_vertices[1]-_vertices[0]).magnitude;
								_bcz = (_vertices[2]-_vertices[3]).magnitude;

							}
							break;
						case ColliderPopulationOption.SIDEWALK_RIGHT:
						case ColliderPopulationOption.TERRAIN_RIGHT:
							if(i>0 && i%_vertsPerSegment == 0)
							{
								// Create variables
								_create = true;
								_pos = (_vertices[2] + _vertices[3] + _vertices[4] + _vertices[5])*0.25f;
								_dir = (_vertices[2] - _vertices[3])*0.5f + (_vertices[4] - _vertices[5])*0.5f;
								_fwdScale = (_vertices[2]-_vertices[4]).magnitude;
								_bwdScale = (_vertices[3]-_vertices[5]).magnitude;
								_side = (_vertices[2]-_vertices[3]).magnitude;
								_bcz = (_vertices[4]-_vertices[5]).magnitude;
							}
							break;
						case ColliderPopulationOption.WALL_SIDEWALK_LEFT:
						case ColliderPopulationOption.WALL_SIDEWALK_RIGHT:
						case ColliderPopulationOption.WALL_TERRAIN_LEFT:
						case ColliderPopulationOption.WALL_TERRAIN_RIGHT:
							// Wall boxes take two vertices: their midpoint is the centre, their
							// difference the facing, and their distance the box length; the height
							// comes from BoxColliderHeight_WALL.
							if(i==4)
							{
								if(_right)
								{
									_create = true;
									_pos = (_vertices[4] + _vertices[5])*0.5f;
									_dir = _vertices[4]-_vertices[5];
									_fwdScale = 1f;
									_bwdScale = 1f;
									_boxColliderXOffset = 0.5f;
									_side = (_vertices[4]-_vertices[5]).magnitude;
									_bcz = (_side);
									_boxColliderHeight = BoxColliderHeight_WALL*0.5f;
									_boxColliderYScale = BoxColliderHeight_WALL;
								}
								else
								{
									_create = true;
									_pos = (_vertices[1] + _vertices[0])*0.5f;
									_dir = _vertices[1]-_vertices[0];
									_fwdScale = 1f;
									_bwdScale = 1f;
									_boxColliderXOffset = -0.5f;
									_side = (_vertices[1]-_vertices[0]).magnitude;
									_bcz = (_side);
									_boxColliderHeight = BoxColliderHeight_WALL*0.5f;
									_boxColliderYScale = BoxColliderHeight_WALL;
								}
							}
							break;
					}
				}
				else if(_iteration == 1)
				{
					if(_segments == 1)
					{
						if(i == 4)
						{
							_create = true;
							_pos = (_vertices[1] + _vertices[2] + _vertices[4] + _vertices[5])*0.25f;
							_dir = (_vertices[5] - _vertices[1])*0.5f + (_vertices[4] - _vertices[2])*0.5f;
							_fwdScale = (_vertices[1]-_vertices[2]).magnitude;
							_bwdScale = (_vertices[5]-_vertices[4]).magnitude;
							_side = (_vertices[4]-_vertices[2]).magnitude;
							_bcz = (_vertices[5]-_vertices[1]).magnitude;						
						}
					}
					else
					{
						switch(option)
						{
							case ColliderPopulationOption.ROAD:
							case ColliderPopulationOption.ROOF:	

								if(i == _vertsPerSegment + (_segments==1?0:_segments+1))
								{
									_create = true;
									_pos = (_vertices[1] + _vertices[_segments*2] + _vertices[i] + _vertices[i-_segments+1])*0.25f;
									_dir = (_vertices[i-_segments+1] - _vertices[1]);
									_fwdScale = (_vertices[1]-_vertices[_segments*2]).magnitude;
									_bwdScale = (_vertices[i]-_vertices[i-_segments+1]).magnitude;
									_side = (_vertices[i]-_vertices[_segments*2]).magnitude;
									_bcz = (_vertices[i-1]-_vertices[1]).magnitude;
								}
								break;
							case ColliderPopulationOption.MEDIAN:
								if(i == _vertsPerSegment + (_segments==1?0:_segments+1))
								{
									_create = true;
									_pos = (_vertices[2] + _vertices[4] + _vertices[8] + _vertices[10])*0.25f;
									_dir = (_vertices[i-_segments+1] - _vertices[1]);
									_fwdScale = (_vertices[1]-_vertices[_segments*2]).magnitude;
									_bwdScale = (_vertices[i]-_vertices[i-_segments+1]).magnitude;
									_side = (_vertices[i]-_vertices[_segments*2]).magnitude;
									_bcz = (_vertices[i-1]-_vertices[1]).magnitude;
								}
								break;
							case ColliderPopulationOption.SIDEWALK_LEFT:
							case ColliderPopulationOption.TERRAIN_LEFT:
								if(i == 8)
								{
									_create = true;
									_pos = (_vertices[1] + _vertices[2] + _vertices[7] + _vertices[8])*0.25f;
									_dir = (_vertices[6] - _vertices[2])*0.5f + (_vertices[7] - _vertices[1])*0.5f;
									_fwdScale = (_vertices[7]-_vertices[6]).magnitude;
									_bwdScale = (_vertices[1]-_vertices[2]).magnitude;
									_side = (_vertices[7]-_vertices[1]).magnitude;
									_bcz = (_vertices[6]-_vertices[2]).magnitude;
								}
								break;
							case ColliderPopulationOption.SIDEWALK_RIGHT:
							case ColliderPopulationOption.TERRAIN_RIGHT:
								if(i == 8)
								{
									_create = true;
									_pos = (_vertices[2] + _vertices[4] + _vertices[6] + _vertices[8])*0.25f;
									_dir = (_vertices[6] - _vertices[2])*0.5f + (_vertices[8] - _vertices[4])*0.5f;
									_fwdScale = (_vertices[6]-_vertices[8]).magnitude;
									_bwdScale = (_vertices[2]-_vertices[4]).magnitude;
									_side = (_vertices[6]-_vertices[2]).magnitude;
									_bcz = (_vertices[8]-_vertices[4]).magnitude;
								}
								break;
							case ColliderPopulationOption.WALL_SIDEWALK_LEFT:
							case ColliderPopulationOption.WALL_SIDEWALK_RIGHT:
							case ColliderPopulationOption.WALL_TERRAIN_LEFT:
							case ColliderPopulationOption.WALL_TERRAIN_RIGHT:
								if(i == 8)
								{
									if(_right)
									{
										_create = true;
										_pos = (_vertices[8] + _vertices[4])*0.5f;
										_dir = _vertices[8]-_vertices[4];
										_fwdScale = 1f;
										_bwdScale = 1f;
										_boxColliderXOffset = 0.5f;
										_side = (_vertices[8]-_vertices[4]).magnitude;
										_bcz = (_side);
										_boxColliderHeight = BoxColliderHeight_WALL*0.5f;
										_boxColliderYScale = BoxColliderHeight_WALL;
									}
									else
									{
										_create = true;
										_pos = (_vertices[7] + _vertices[1])*0.5f;
										_dir = _vertices[7]-_vertices[1];
										_fwdScale = 1f;
										_bwdScale = 1f;
										_boxColliderXOffset = -0.5f;
										_side = (_vertices[7]-_vertices[1]).magnitude;
										_bcz = (_side);
										_boxColliderHeight = BoxColliderHeight_WALL*0.5f;
										_boxColliderYScale = BoxColliderHeight_WALL;
									}
								}
								break;
						}
					}
				}
				else
				{
					// Later boxes: with one quad across, every even vertex index yields a box from
					// it, the next vertex and the two before. With more quads, the test on
					// _compareI picks one index per row for each surface.
					int _i = i;
					int _compareValue = (_segments+1) * 3 - 1;
					int _compareI = i - _compareValue;
					if(_segments == 1)
					{
						if(_fixForMedian && _iteration == _loops/2) // Skip the cross-over vert
						{
							_iteration++;
							continue;
						}
						else if( _fixForMedian && _iteration == (_loops/2) + 1)
						{
							if(i == (_vertices.Length*0.5f) + _vertsPerSegment)
							{
								_create = true;
								_pos = (_vertices[i] + _vertices[i-1] + _vertices[i-2] + _vertices[i-3])*0.25f;
								_dir = (_vertices[i-1] - _vertices[i])*0.5f + (_vertices[i-2] - _vertices[i-3])*0.5f;
								_fwdScale = (_vertices[i-1]-_vertices[i-2]).magnitude;
								_bwdScale = (_vertices[i]-_vertices[i-3]).magnitude;
								_side = (_vertices[i]-_vertices[i-1]).magnitude;
								_bcz = (_vertices[i-2]-_vertices[i-3]).magnitude;
							}
						}
						else if(_fixForMedian && _iteration == (_loops/2) + 2)
						{
							if(i == (_vertices.Length*0.5f) + _vertsPerSegment + 1)
							{
								_create = true;
								_pos = (_vertices[i] + _vertices[i+1] + _vertices[i-2] + _vertices[i-3])*0.25f;
								_dir = (_vertices[i] - _vertices[i-2])*0.5f + (_vertices[i+1] - _vertices[i-3])*0.5f;
								_fwdScale = (_vertices[i]-_vertices[i+1]).magnitude;
								_bwdScale = (_vertices[i-2]-_vertices[i-3]).magnitude;
								_side = (_vertices[i]-_vertices[i-2]).magnitude;
								_bcz = (_vertices[i+1]-_vertices[i-3]).magnitude;
							}
						}
						else if(i % 2 == 0)
						{
							_create = true;
							_pos = (_vertices[i] + _vertices[i+1] + _vertices[i-1] + _vertices[i-2])*0.25f;
							_dir = (_vertices[i] - _vertices[i-2])*0.5f + (_vertices[i+1] - _vertices[i-1])*0.5f;
							_fwdScale = (_vertices[i]-_vertices[i+1]).magnitude;
							_bwdScale = (_vertices[i-1]-_vertices[i-2]).magnitude;
							_side = (_vertices[i]-_vertices[i-2]).magnitude;
							_bcz = (_vertices[i+1]-_vertices[i-1]).magnitude;
						}
					}
					else
					{
						switch(option)
						{
							case ColliderPopulationOption.ROAD:
							case ColliderPopulationOption.ROOF:
								if(_compareI%(_segments+1) == 0)
								{
									if(_fixForMedian && _iteration == _loops/2) // Skip the cross-over vert
									{
										_iteration++;
										continue;
									}
									else if( _fixForMedian && _iteration == (_loops/2) + 1)
									{
										if(i == (_vertices.Length*0.5f) + _vertsPerSegment)
										{
											_create = true;
											_pos = (_vertices[i] + _vertices[i-1] + _vertices[i-_segments*2] + _vertices[i-_segments*2-1])*0.25f;
											_dir = (_vertices[i] - _vertices[i-1])*0.5f + (_vertices[i-_segments*2] - _vertices[i-_segments*2-1])*0.5f;
											_fwdScale = (_vertices[i] - _vertices[i-_segments*2-1]).magnitude;
											_bwdScale = (_vertices[i-1]-_vertices[i-_segments*2]).magnitude;
											_side = (_vertices[i]-_vertices[i-1]).magnitude;
											_bcz = (_vertices[i-_segments*2]-_vertices[i-_segments*2-1]).magnitude;
										}
									}
									else if(_fixForMedian && _iteration == (_loops/2) + 2)
									{
										if(i == (_vertices.Length*0.5f) + _vertsPerSegment + _segments + 1)
										{
											_create = true;
											_pos = (_vertices[i] + _vertices[i-_segments+1] + _vertices[i-_segments-2] + _vertices[i-_segments*3-1])*0.25f;
											_dir = (_vertices[i] - _vertices[i-_segments-2])*0.5f + (_vertices[i-_segments+1] - _vertices[i-_segments*3-1])*0.5f;
											_fwdScale = (_vertices[i] - _vertices[i-_segments+1]).magnitude;
											_bwdScale = (_vertices[i-_segments-2]-_vertices[i-_segments*3-1]).magnitude;
											_side = (_vertices[i]-_vertices[i-_segments-2]).magnitude;
											_bcz = (_vertices[i-_segments+1]-_vertices[i-_segments*3-1]).magnitude;
										}
									}
									else
									{
										_create = true;
										_pos = (_vertices[i] + _vertices[i-_segments+1] + _vertices[i-_segments*2] + _vertices[i-_segments-1])*0.25f;
										_dir = (_vertices[i]-_vertices[i-_segments-1]);
										_fwdScale = (_vertices[i]-_vertices[i-_segments+1]).magnitude;
										_bwdScale = (_vertices[i-_segments-1]-_vertices[i-_segments*2]).magnitude;
										_side = (_vertices[i]-_vertices[i-_segments-1]).magnitude;
										_bcz = (_vertices[i-_segments+1]-_vertices[i-_segments*2]).magnitude;
									}
								}
								break;
							case ColliderPopulationOption.MEDIAN:
								if(_compareI%(_segments+1) == 0)
								{
									_create = true;
									_pos = (_vertices[i-1] + _vertices[i-3] + _vertices[i-5] + _vertices[i-7])*0.25f;
									_dir = (_vertices[i]-_vertices[i-_segments-1]);
									_fwdScale = (_vertices[i]-_vertices[i-2]).magnitude;
									_bwdScale = (_vertices[i-4]-_vertices[i-6]).magnitude;
									_side = (_vertices[i]-_vertices[i-4]).magnitude;
									_bcz = (_vertices[i-2]-_vertices[i-6]).magnitude;
								}
								break;
							case ColliderPopulationOption.SIDEWALK_LEFT:
							case ColliderPopulationOption.TERRAIN_LEFT:
								if(_compareI%3 == 0)
								{
									_create = true;
									_pos = (_vertices[i-1] + _vertices[i-2] + _vertices[i-4] + _vertices[i-5])*0.25f;
									_dir = (_vertices[i-2] - _vertices[i-5]);
									_fwdScale = (_vertices[i-1]-_vertices[i-2]).magnitude;
									_bwdScale = (_vertices[i-4]-_vertices[i-5]).magnitude;
									_side = (_vertices[i-1]-_vertices[i-4]).magnitude;
									_bcz = (_vertices[i-2]-_vertices[i-5]).magnitude;
								}
								break;
							case ColliderPopulationOption.SIDEWALK_RIGHT:
							case ColliderPopulationOption.TERRAIN_RIGHT:
								if(_compareI%3 == 0)
								{
									_create = true;
									_pos = (_vertices[i] + _vertices[i-2] + _vertices[i-3] + _vertices[i-5])*0.25f;
									_dir = (_vertices[i] - _vertices[i-3]);
									_fwdScale = (_vertices[i]-_vertices[i-2]).magnitude;
									_bwdScale = (_vertices[i-3]-_vertices[i-5]).magnitude;
									_side = (_vertices[i]-_vertices[i-3]).magnitude;
									_bcz = (_vertices[i-2]-_vertices[i-5]).magnitude;
								}
								break;
							case ColliderPopulationOption.WALL_SIDEWALK_LEFT:
							case ColliderPopulationOption.WALL_SIDEWALK_RIGHT:
							case ColliderPopulationOption.WALL_TERRAIN_LEFT:
							case ColliderPopulationOption.WALL_TERRAIN_RIGHT:
								if(_compareI%3 == 0)
								{
									if(_right)
									{
										_create = true;
										_pos = (_vertices[i] + _vertices[i-3])*0.5f;
										_dir = _vertices[i]-_vertices[i-3];
										_fwdScale = 1f;
										_bwdScale = 1f;
										_boxColliderXOffset = 0.5f;
										_side = (_vertices[i]-_vertices[i-3]).magnitude;
										_bcz = (_side);
										_boxColliderHeight = BoxColliderHeight_WALL*0.5f;
										_boxColliderYScale = BoxColliderHeight_WALL;
									}
									else
									{
										_create = true;
										_pos = (_vertices[i-1] + _vertices[i-4])*0.5f;
										_dir = _vertices[i-1]-_vertices[i-4];
										_fwdScale = 1f;
										_bwdScale = 1f;
										_boxColliderXOffset = -0.5f;
										_side = (_vertices[i-1]-_vertices[i-4]).magnitude;
										_bcz = (_side);
										_boxColliderHeight = BoxColliderHeight_WALL*0.5f;
										_boxColliderYScale = BoxColliderHeight_WALL;
									}
								}
								break;
						}
					}
				}
				// Once a position is found, ROOF boxes follow BoxColliderSections_ROOF and use the
				// "environment" layer; every other surface gets one box on the "ground" layer.
				if(_create)
				{
					if(option == ColliderPopulationOption.ROOF)
					{
						switch(BoxColliderSections_ROOF)
						{
							case RoofSections.ONE:
								_singleBoxCollider = new GameObject("Box_Collider_" + ColliderOption.ToString() + "_" + _boxColliderIndex.ToString("00"));
								_singleBoxCollider.transform.parent = _colliderParent.transform;
								// The flat roof box is lifted by the start height before the
								// offset and facing are applied.
								_singleBoxCollider.transform.position = _pos + new Vector3(0, BoxColliderStartHeight_ROOF, 0);
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(new Vector3(_boxColliderLocalOffsetX, 0f, _boxColliderLocalOffsetZ));
								_singleBoxCollider.transform.forward = _dir;
								_singleBoxCollider.layer = LayerMask.NameToLayer("environment");
								BoxCollider _bc = (BoxCollider)_singleBoxCollider.AddComponent<BoxCollider>();
								if(_bwdScale > _fwdScale)
									_fwdScale = _bwdScale;
								if(_side > _bcz)
									_bcz = _side;
								_bc.size = new Vector3(_fwdScale * _boxColliderWidthMultiplier, _boxColliderYScale, _bcz * _boxColliderLengthMultiplier);
								_bc.center = new Vector3(_boxColliderXOffset, _boxColliderHeight, _boxColliderYOffset);
								break;
							case RoofSections.TWO:
								if(_bwdScale > _fwdScale)
									_fwdScale = _bwdScale;
								if(_side > _bcz)
									_bcz = _side;
								_fwdScale *= _boxColliderWidthMultiplier;
								// Two-slope roof: _h is the rise, _y is half the roof width, _a is
								// the slope angle and _c is the slope length. Width 10, start 10
								// and peak 12.5 give _h = 2.5, _y = 5, _a = atan(0.5), about
								// 26.57° after conversion, and _c = 2.5 / sin(_a), about 5.59.
								float _h = BoxColliderPeakHeight_ROOF - BoxColliderStartHeight_ROOF;
								float _y = _fwdScale*0.5f;
								float _a = Mathf.Atan(_h/_y);
								float _c = _h/Mathf.Sin(_a);
								// 57.29578 converts radians to degrees for RotateAround.
								_a = Mathf.Abs(57.29578F * _a);
								_singleBoxCollider = new GameObject("Box_Collider_" + ColliderOption.ToString() + "_" + _boxColliderIndex.ToString("00")+ "_LEFT");
								_singleBoxCollider.transform.parent = _colliderParent.transform;
								_singleBoxCollider.transform.position = _pos;
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(new Vector3(_boxColliderLocalOffsetX, 0f, _boxColliderLocalOffsetZ));
								_singleBoxCollider.transform.forward = _dir;
								_singleBoxCollider.layer = LayerMask.NameToLayer("environment");
								// Each half is centred a quarter of the width to its side and
								// halfway up the rise. It is then tilted about the box's forward
								// axis by the slope angle, positive for the left half and negative
								// for the right.
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(-_y*0.5f, BoxColliderStartHeight_ROOF + _h*0.5f, 0);
								_singleBoxCollider.transform.RotateAround(_singleBoxCollider.transform.position, _singleBoxCollider.transform.forward, _a);
								_bc = (BoxCollider)_singleBoxCollider.AddComponent<BoxCollider>();
								_bc.size = new Vector3(_c, _boxColliderYScale, _bcz * _boxColliderLengthMultiplier);
								_bc.center = new Vector3(_boxColliderXOffset, _boxColliderHeight, _boxColliderYOffset);
								_singleBoxCollider = new GameObject("Box_Collider_" + ColliderOption.ToString() + "_" + _boxColliderIndex.ToString("00")+ "_RIGHT");
								_singleBoxCollider.transform.parent = _colliderParent.transform;
								_singleBoxCollider.transform.position = _pos;
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(new Vector3(_boxColliderLocalOffsetX, 0f, _boxColliderLocalOffsetZ));
								_singleBoxCollider.transform.forward = _dir;
								_singleBoxCollider.layer = LayerMask.NameToLayer("environment");
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(_y*0.5f, BoxColliderStartHeight_ROOF + _h*0.5f, 0);
								_singleBoxCollider.transform.RotateAround(_singleBoxCollider.transform.position, _singleBoxCollider.transform.forward, -_a);
								_bc = (BoxCollider)_singleBoxCollider.AddComponent<BoxCollider>();
								_bc.size = new Vector3(_c, _boxColliderYScale, _bcz * _boxColliderLengthMultiplier);
								_bc.center = new Vector3(_boxColliderXOffset, _boxColliderHeight, _boxColliderYOffset);
								break;
							case RoofSections.THREE:
								if(_bwdScale > _fwdScale)
									_fwdScale = _bwdScale;
								if(_side > _bcz)
									_bcz = _side;
								_fwdScale *= _boxColliderWidthMultiplier;
								// Three sections split the width in thirds. Width 12 with a 2.5
								// rise gives _y1 = 4, _a1 = atan(0.625), about 32.0°, and _c1
								// about 4.72. The slopes sit one third out to either side, and the
								// flat centre box, _y1 wide, sits at peak height.
								float _h1 = BoxColliderPeakHeight_ROOF - BoxColliderStartHeight_ROOF;
								float _y1 = _fwdScale/3f;
								float _a1 = Mathf.Atan(_h1/_y1);
								float _c1 = _h1/Mathf.Sin(_a1);
								_a1 = Mathf.Abs(57.29578F * _a1);
								_singleBoxCollider = new GameObject("Box_Collider_" + ColliderOption.ToString() + "_" + _boxColliderIndex.ToString("00")+ "_LEFT");
								_singleBoxCollider.transform.parent = _colliderParent.transform;
								_singleBoxCollider.transform.position = _pos;
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(new Vector3(_boxColliderLocalOffsetX, 0f, _boxColliderLocalOffsetZ));
								_singleBoxCollider.transform.forward = _dir;
								_singleBoxCollider.layer = LayerMask.NameToLayer("environment");
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(-_y1, BoxColliderStartHeight_ROOF + _h1*0.5f, 0);
								_singleBoxCollider.transform.RotateAround(_singleBoxCollider.transform.position, _singleBoxCollider.transform.forward, _a1);
								BoxCollider _bc1 = (BoxCollider)_singleBoxCollider.AddComponent<BoxCollider>();
								_bc1.size = new Vector3(_c1, _boxColliderYScale, _bcz * _boxColliderLengthMultiplier);
								_bc1.center = new Vector3(_boxColliderXOffset, _boxColliderHeight, _boxColliderYOffset);
								_singleBoxCollider = new GameObject("Box_Collider_" + ColliderOption.ToString() + "_" + _boxColliderIndex.ToString("00")+ "_CENTER");
								_singleBoxCollider.transform.parent = _colliderParent.transform;
								_singleBoxCollider.transform.position = _pos;
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(new Vector3(_boxColliderLocalOffsetX, 0f, _boxColliderLocalOffsetZ));
								_singleBoxCollider.transform.forward = _dir;
								_singleBoxCollider.layer = LayerMask.NameToLayer("environment");
								// The centre piece is not rotated; it spans between the two slopes
								// at ridge height.
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(0, BoxColliderPeakHeight_ROOF, 0);
								_bc1 = (BoxCollider)_singleBoxCollider.AddComponent<BoxCollider>();
								_bc1.size = new Vector3(_y1, _boxColliderYScale, _bcz * _boxColliderLengthMultiplier);
								_bc1.center = new Vector3(_boxColliderXOffset, _boxColliderHeight, _boxColliderYOffset);
								_singleBoxCollider = new GameObject("Box_Collider_" + ColliderOption.ToString() + "_" + _boxColliderIndex.ToString("00")+ "_RIGHT");
								_singleBoxCollider.transform.parent = _colliderParent.transform;
								_singleBoxCollider.transform.position = _pos;
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(new Vector3(_boxColliderLocalOffsetX, 0f, _boxColliderLocalOffsetZ));
								_singleBoxCollider.transform.forward = _dir;
								_singleBoxCollider.layer = LayerMask.NameToLayer("environment");
								_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(_y1, BoxColliderStartHeight_ROOF + _h1*0.5f, 0);
								_singleBoxCollider.transform.RotateAround(_singleBoxCollider.transform.position, _singleBoxCollider.transform.forward, -_a1);
								_bc1 = (BoxCollider)_singleBoxCollider.AddComponent<BoxCollider>();
								_bc1.size = new Vector3(_c1, _boxColliderYScale, _bcz * _boxColliderLengthMultiplier);
								_bc1.center = new Vector3(_boxColliderXOffset, _boxColliderHeight, _boxColliderYOffset);
								break;
							default:
								break;
						}
					}
					else
					{
						_singleBoxCollider = new GameObject("Box_Collider_" + ColliderOption.ToString() + "_" + _boxColliderIndex.ToString("00"));
						_singleBoxCollider.transform.parent = _colliderParent.transform;
						_singleBoxCollider.transform.position = _pos;
						_singleBoxCollider.transform.position = _singleBoxCollider.transform.TransformPoint(new Vector3(_boxColliderLocalOffsetX, 0f, _boxColliderLocalOffsetZ));
						_singleBoxCollider.transform.forward = _dir;
						// Non-roof boxes go on the "ground" layer, the same layer the split path
						// gives its mesh objects.
						_singleBoxCollider.layer = LayerMask.NameToLayer("ground");
						BoxCollider _bc = (BoxCollider)_singleBoxCollider.AddComponent<BoxCollider>();
						if(_bwdScale > _fwdScale)
							_fwdScale = _bwdScale;
						if(_side > _bcz)
							_bcz = _side;
						_bc.size = new Vector3(_fwdScale * _boxColliderWidthMultiplier, _boxColliderYScale, _bcz * _boxColliderLengthMultiplier);
						_bc.center = new Vector3(_boxColliderXOffset, _boxColliderHeight, _boxColliderYOffset);
					}
					// One index step per box position even when a roof position produced several
					// boxes, so the _LEFT, _CENTER and _RIGHT boxes of one position share a
					// number.
					_boxColliderIndex++;
					_iteration++;
				}
			}
		}
		OptimizeBoxColliders();
	}
	private void OptimizeBoxColliders() // This method is called after new colliders are created to cut down on any extraneous box colliders that are too similarly angled. In straight roads where the road is super long, colliders are created every few verts even if they just make the roadway more rigid instead of smooth.
	{
		if(_boxColliderMinAngleForNew == 0f) // We don't want to optimize the colliders if this value is set to 0.
			return;
		// Looks up the parent by ColliderOption rather than by the option CreateBoxColliders was
		// given.
		GameObject _parent = EB.Util.GetObjectExactMatch(gameObject, GetColliderParentName(ColliderOption));
		if(_parent == null)
			return;
		switch(ColliderOption)
		{
			case ColliderPopulationOption.ROOF:
				{
					// Roof parts are split by name so each slope chain and the centre chain merge
					// only with their own kind; "left", "right" and "center" are tested in that
					// order.
					switch(BoxColliderSections_ROOF)
					{
						case RoofSections.ONE:
						{
							Collider[] _colliders = _parent.GetComponentsInChildren<BoxCollider>();
							OptimizeBoxColliders(_colliders, _parent);
							break;
						}
						case RoofSections.TWO:
						{
							Collider[] _colliders = _parent.GetComponentsInChildren<BoxCollider>();
							List<Collider> _left = new List<Collider>();
							List<Collider> _right = new List<Collider>();
							foreach(Collider c in _colliders)
							{
								if(c.name.ToLower().Contains("left"))
								{
									_left.Add(c);
								}
								else if(c.name.ToLower().Contains("right"))
								{
									_right.Add(c);
								}
							}
							OptimizeBoxColliders(_left.ToArray(), _parent);
							OptimizeBoxColliders(_right.ToArray(), _parent);
							break;
						}
						case RoofSections.THREE:
						{
							Collider[] _colliders = _parent.GetComponentsInChildren<BoxCollider>();
							List<Collider> _left = new List<Collider>();
							List<Collider> _right = new List<Collider>();
							List<Collider> _center = new List<Collider>();
							foreach(Collider c in _colliders)
							{
								if(c.name.ToLower().Contains("left"))
								{
									_left.Add(c);
								}
								else if(c.name.ToLower().Contains("right"))
								{
									_right.Add(c);
								}
								else if(c.name.ToLower().Contains("center"))
								{
									_center.Add(c);
								}
							}
							OptimizeBoxColliders(_left.ToArray(), _parent);
							OptimizeBoxColliders(_right.ToArray(), _parent);
							OptimizeBoxColliders(_center.ToArray(), _parent);
							break;
						}
					}
				}
				break;
			default:
				{
					Collider[] _colliders = _parent.GetComponentsInChildren<BoxCollider>();
					OptimizeBoxColliders(_colliders, _parent);
				}
				break;
		}
	}
	private void OptimizeBoxColliders(Collider[] colliders, GameObject collidersParent) // This is the overload used to optimize the colliders. Sometimes we will optimize all colliders, or sometimes we will just optimize a smaller partition of the colliders (specifically for roof colliders, each roof section is optimized on its own).
	{
		// Only adjacent entries of the array are compared, never boxes further apart.
		for(int i = 0; i < colliders.Length - 1; i++)
		{
			if(colliders[i] == null || colliders[i+1] == null) // If either collider is null, then it's not valid, try the next ones in order.
				continue;
			float _ang = Mathf.Abs(Vector3.Angle(colliders[i].transform.forward, colliders[i+1].transform.forward)); // The angle between the two box colliders.
			if(_ang < _boxColliderMinAngleForNew) // If it's less than the angle needed for a new collider, and we're checking this set, then action must be taken.
			{
				// First, we average out the two center points
				float _x = ((BoxCollider)colliders[i]).size.z/(((BoxCollider)colliders[i]).size.z + ((BoxCollider)colliders[i+1]).size.z); // Create an X value based on the length scales of the colliders.
				Vector3 _newPosition = colliders[i].transform.position*_x + colliders[i+1].transform.position*(1f-_x); // Use the X value to get the new position by transforming that first point to a place along the line of the second point.
				GameObject _newCollider = new GameObject(((BoxCollider)colliders[i]).name); // Create the new parent
				_newCollider.transform.parent = collidersParent.transform; // Set the parent
				_newCollider.transform.position = _newPosition; // Set the position
				if(ColliderOption == ColliderPopulationOption.ROOF) // If the option is roof, we need to bring in the slerp function
					_newCollider.transform.rotation = Quaternion.Slerp(colliders[i].transform.rotation, colliders[i+1].transform.rotation, (1f-_x));
				else
					_newCollider.transform.forward = colliders[i].transform.forward*_x + colliders[i+1].transform.forward*(1f-_x); // Set the new forward based on the X and the difference of the other forwards.
				_newCollider.layer = colliders[i].gameObject.layer;
				// Now add the front facing component.
				BoxCollider _bc = _newCollider.AddComponent<BoxCollider>(); // Add a new box collider to the parent with the new scales.
				// Width and height are averaged while lengths add. Boxes of 10 × 1 × 4 and 12 × 1
				// × 6 become 11 × 1 × 10, and with _x = 4 / 10 = 0.4 the new centre lies at 0.4 ×
				// the first position plus 0.6 × the second.
				float _newX = (((BoxCollider)colliders[i]).size.x + ((BoxCollider)colliders[i+1]).size.x)*0.5f;
				float _newY = (((BoxCollider)colliders[i]).size.y + ((BoxCollider)colliders[i+1]).size.y)*0.5f;
				float _newZ = (((BoxCollider)colliders[i]).size.z + ((BoxCollider)colliders[i+1]).size.z);
				float _newCX = (((BoxCollider)colliders[i]).center.x + ((BoxCollider)colliders[i+1]).center.x)*0.5f;
				float _newCY = (((BoxCollider)colliders[i]).center.y + ((BoxCollider)colliders[i+1]).center.y)*0.5f;
				float _newCZ = (((BoxCollider)colliders[i]).center.z + ((BoxCollider)colliders[i+1]).center.z)*0.5f;
				_bc.size = new Vector3(_newX, _newY, _newZ);
				_bc.center = new Vector3(_newCX, _newCY, _newCZ);
			
				
				// Now destroy the two old ones
				DestroyImmediate(((BoxCollider)colliders[i]).gameObject);
				DestroyImmediate(((BoxCollider)colliders[i+1]).gameObject);
				
				// And recurse through
				OptimizeBoxColliders();
				
				// The recursive call re-collects all boxes and starts over, so merging continues
				// until no adjacent pair is below the angle. This loop has to stop here because
				// the array now holds destroyed entries.
				return;
			}
		}
	}
	/// <summary>
	/// Quads across each surface's rows, as CreateBoxColliders expects them: the road width
	/// segments, three for the median (side, top, side), and two for sidewalks and terrain (top and
	/// face).
	/// </summary>
	private int GetSegments(ColliderPopulationOption option)
	{
		switch(option)
		{
			case ColliderPopulationOption.ROAD:
			case ColliderPopulationOption.ROOF:
				return WidthSegments;
			case ColliderPopulationOption.MEDIAN:
				return 3;
			default:
				return 2;
		}
	}
	private int GetVertsPerSegment(int segments)
	{
		return (segments*2+1);
	}
	/// <summary>
	/// Single-mesh path only: scales each renderer's shared material tiling, with V multiplied by
	/// the node count, so RoadTextureScalingV 5 with four nodes gives a V scale of 20. Because it
	/// edits the shared material, every renderer using that material changes too.
	/// </summary>
	private void SetMaterials()
	{
		if(_road.GetComponent<Renderer>().sharedMaterial != null)
            _road.GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", new Vector2(RoadTextureScalingU, RoadTextureScalingV * _nodes.Length));
        if(_median.GetComponent<Renderer>().sharedMaterial != null)
    	    _median.GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", new Vector2(MedianTextureScalingU, MedianTextureScalingV * _nodes.Length));
        if(_sidewalkLeft.GetComponent<Renderer>().sharedMaterial != null)
    	    _sidewalkLeft.GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", new Vector2(SidewalkTextureScalingULeft, SidewalkTextureScalingVLeft * _nodes.Length));
        if(_sidewalkRight.GetComponent<Renderer>().sharedMaterial != null)
    	    _sidewalkRight.GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", new Vector2(SidewalkTextureScalingURight, SidewalkTextureScalingVRight * _nodes.Length));
        if(_terrainLeft.GetComponent<Renderer>().sharedMaterial != null)
    	    _terrainLeft.GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", new Vector2(TerrainTextureScalingULeft, TerrainTextureScalingVLeft * _nodes.Length));
        if(_terrainRight.GetComponent<Renderer>().sharedMaterial != null)
    	    _terrainRight.GetComponent<Renderer>().sharedMaterial.SetTextureScale("_MainTex", new Vector2(TerrainTextureScalingURight, TerrainTextureScalingVRight * _nodes.Length));
	}
	/// <summary>
	/// Removes null entries from _nodes in place and refreshes node names, building names, pos
	/// indices and parenting. For example, [A, null, B, C] becomes [A, B, C] with pos 0, 1 and 2.
	/// Arrays of two or fewer entries are left as they are.
	/// </summary>
	private void TrimFatFromNodes()
	{	
		int _nullCount = 0;
		GameObject _NodeParent = EB.Util.GetObjectExactMatch(gameObject, "Nodes");
		if(_NodeParent == null)
		{
			_NodeParent = new GameObject("Nodes");
			_NodeParent.transform.parent = this.transform;
			_NodeParent.transform.localPosition = Vector3.zero;
			node.transform.eulerAngles = Vector3.zero;
		}
		if(_nodes.Length > 2)
		{
			for(int i = 0; i < _nodes.Length; i++)
			{	
				// Copying before the null check shifts each entry left by the number of nulls seen
				// so far; a null copied here is overwritten by a later entry or cut off by the
				// resize.
				_nodes[i - _nullCount] = _nodes[i];

				if (_nodes[i] == null)
				{
					_nullCount++;
				}
				else
				{
					_nodes[i].gameObject.name = "Node_ID_" + _nodes[i].id;
					if(_nodes[i].Buildings != null)
						_nodes[i].Buildings.name = "Buildings_" + _nodes[i].gameObject.name;
					_nodes[i].pos = i - _nullCount;
					if(_nodes[i].transform.parent != _NodeParent)
					{
						_nodes[i].transform.parent = _NodeParent.transform;
					}
				}
			}
			if (_nullCount > 0)
			{
				Array.Resize<RoadNode>(ref _nodes, _nodes.Length - _nullCount);
			}
		}
	}
	private void SetupRoad() // Here you can create the components and/or do any logic prior to the creation of the road. 
	{
	}
	private void SetupMedian(bool useMedian)
	{
	}
	private void SetupSidewalks(bool useSidewalks)
	{
	}
	private void SetupTerrain(bool useTerrain)
	{
	}
	/// <summary>
	/// Parents newChild and zeroes its local position and rotation so it sits at the parent's
	/// origin with the parent's orientation; scale is left alone.
	/// </summary>
	public void ParentAndZeroOut(GameObject newChild, GameObject parent)
	{
		newChild.transform.parent = parent.transform;
		newChild.transform.localEulerAngles = Vector3.zero;
		newChild.transform.localPosition = Vector3.zero;
	}
	/// <summary>
	/// Resets every accumulator and index. CreateRoadSegment and the sidewalk and terrain builders
	/// append to these lists, so this must run before sampling starts.
	/// </summary>
	private void ClearVars()
	{
		// Road Vars
		_lengthSegments = 0;
		_v_index = 0;
		percent = 0f;
		_roadTriangles = new int[0];
		_roadVertices = new List<Vector3>();
		_roadVertexIndex = 0;
		_roadUVs = new List<Vector2>();
		_roadTriangleIndex = 0;
		roadWidth = 0f;
		// Median
		_medianTriangles = new int [0];
		_medianVertices = new List<Vector3>();
		_medianVertexIndex = 0;
		_medianUVs = new List<Vector2>();
		_medianTriangleIndex = 0;
		medianWidth = 0f;
		medianHeight = 0f;
		// Sidewalk Vars
		//Left
		_sidewalkTrianglesLeft = new int [0];
		_sidewalkVerticesLeft = new List<Vector3>();
		_sidewalkVertexIndexLeft = 0;
		_sidewalkUVsLeft = new List<Vector2>();
		_sidewalkTriangleIndexLeft = 0;
		sidewalkWidthLeft = 0f;
		sidewalkHeightLeft = 0f;
		//Right
		_sidewalkTrianglesRight = new int [0];
		_sidewalkVerticesRight = new List<Vector3>();
		_sidewalkVertexIndexRight = 0;
		_sidewalkUVsRight = new List<Vector2>();
		_sidewalkTriangleIndexRight = 0;
		sidewalkWidthRight = 0f;
		sidewalkHeightRight = 0f;
		// Terrain Vars
		//Left
		_terrainTrianglesLeft = new int [0];
		_terrainVerticesLeft = new List<Vector3>();
		_terrainVertexIndexLeft = 0;
		_terrainUVsLeft = new List<Vector2>();
		_terrainTriangleIndexLeft = 0;
		terrainWidthLeft = 0f;
		terrainHeightLeft = 0f;
		//Right
		_terrainTrianglesRight = new int [0];
		_terrainVerticesRight = new List<Vector3>();
		_terrainVertexIndexRight = 0;
		_terrainUVsRight = new List<Vector2>();
		_terrainTriangleIndexRight = 0;
		terrainWidthRight = 0f;
		terrainHeightRight = 0f;
	}
	/// <summary>
	/// Destroys the child that the lookup returns for the name "Sections", if there is one.
	/// </summary>
	private void ClearMeshes()
	{
		if(EB.Util.GetObjectExactMatch(gameObject, "Sections"))
			DestroyImmediate(EB.Util.GetObjectExactMatch(gameObject, "Sections"));
	}
	/// <summary>
	/// Sets the working sizes to a node's exact values, for rows that lie on a node.
	/// </summary>
	private void SetCurrentValuesToNodeValue(RoadNode n)
	{
		roadWidth = n.RoadWidth;
		medianWidth = n.MedianWidth;
		medianHeight = n.MedianHeight;
		sidewalkWidthLeft = n.SidewalkWidthLeft;
		sidewalkWidthRight = n.SidewalkWidthRight;
		sidewalkHeightLeft = n.SidewalkHeightLeft;
		sidewalkHeightRight = n.SidewalkHeightRight;
		terrainWidthLeft = n.TerrainWidthLeft;
		terrainWidthRight = n.TerrainWidthRight;
		terrainHeightLeft = n.TerrainHeightLeft;
		terrainHeightRight = n.TerrainHeightRight;
	}
	/// <summary>
	/// Linear blend of every working size between two nodes; sidewalk widths 4 and 6 at blend 0.25
	/// give 4.5. roadWidth reads the percent field instead, and every caller here passes percent as
	/// blend.
	/// </summary>
	private void BlendCurrentValuesBetweenNodeValues(RoadNode nodeOne, RoadNode nodeTwo, float blend)
	{
		roadWidth = Mathf.Lerp(nodeOne.RoadWidth, nodeTwo.RoadWidth, percent);
		medianWidth = Mathf.Lerp(nodeOne.MedianWidth, nodeTwo.MedianWidth, blend);
		medianHeight = Mathf.Lerp(nodeOne.MedianHeight, nodeTwo.MedianHeight, blend);
		sidewalkWidthLeft = Mathf.Lerp(nodeOne.SidewalkWidthLeft, nodeTwo.SidewalkWidthLeft, blend);
		sidewalkWidthRight = Mathf.Lerp(nodeOne.SidewalkWidthRight, nodeTwo.SidewalkWidthRight, blend);
		sidewalkHeightLeft = Mathf.Lerp(nodeOne.SidewalkHeightLeft, nodeTwo.SidewalkHeightLeft, blend);
		sidewalkHeightRight = Mathf.Lerp(nodeOne.SidewalkHeightRight, nodeTwo.SidewalkHeightRight, blend);
		terrainWidthLeft = Mathf.Lerp(nodeOne.TerrainWidthLeft, nodeTwo.TerrainWidthLeft, blend);
		terrainWidthRight = Mathf.Lerp(nodeOne.TerrainWidthRight, nodeTwo.TerrainWidthRight, blend);
		terrainHeightLeft = Mathf.Lerp(nodeOne.TerrainHeightLeft, nodeTwo.TerrainHeightLeft, blend);
		terrainHeightRight = Mathf.Lerp(nodeOne.TerrainHeightRight, nodeTwo.TerrainHeightRight, blend);
	}
	/// <summary>
	/// With SnapToTerrain on, casts from 1000 units above the point straight down. If the first
	/// thing hit is tagged "Terrain", it returns the hit point raised by RoadHeightAboveGeo, so (5,
	/// 2, 5) over terrain at y 3 with 0.5 gives (5, 3.5, 5). A first hit on anything else, or no
	/// hit, returns the point unchanged.
	/// </summary>
	private Vector3 ProperV3(Vector3 position)
	{
		RaycastHit _hit;
		if(SnapToTerrain)
			if(Physics.Raycast(position + new Vector3(0f, 1000f, 0f), Vector3.down, out _hit))
			{
				if(_hit.collider.CompareTag("Terrain"))
				{
					return _hit.point + new Vector3(0f, RoadHeightAboveGeo, 0f);
				}
			}
		return position;
	}
	/// <summary>
	/// Single-mesh row: WidthSegments + 1 road vertices from -width/2 to +width/2 along sideVector,
	/// after which the road edges go to the sidewalk and terrain builders. The temporary transform
	/// carries only a position, so TransformPoint here just adds the offset to it.
	/// </summary>
	private void CreateRoadSegment(Transform trans, Vector3 sideVector)
	{
		for(int i = 0; i < WidthSegments + 1; i++)
		{
			float _percentWidth = (float)i/(float)WidthSegments;
			_roadVertices.Add(ProperV3(trans.TransformPoint(sideVector * (-0.5f * roadWidth + _percentWidth * roadWidth))));
			if(ShareRoadMaterial)
				_roadUVs.Add(new Vector2(SidewalkEnd + ((1f - 2f*SidewalkEnd) * _percentWidth), (float)_v_index));
			else
				_roadUVs.Add(new Vector2(_percentWidth , (float)_v_index));
			_roadVertexIndex++;
		}
		Vector3 _left = ProperV3(trans.TransformPoint(sideVector * -0.5f * roadWidth));
		Vector3 _right = ProperV3(trans.TransformPoint(sideVector * 0.5f * roadWidth));
		CreateSidewalks(trans, _left, _right, sideVector);
		_lengthSegments++;
		_v_index++;
	}
	/// <summary>
	/// Single-mesh sidewalks. The left row is written outer top, inner top, road edge, and the
	/// right row road edge, inner top, outer top. Heights are added along trans.up after snapping,
	/// and the outer top points then become the inner points of the terrain shoulders.
	/// </summary>
	private void CreateSidewalks(Transform trans, Vector3 leftPoint, Vector3 rightPoint, Vector3 sideVector)
	{
		if(!UseSidewalks)
		{
			CreateTerrain(trans, leftPoint, rightPoint, sideVector);
			return;
		}
		Debug.Log("CREATING SIDEWALK");
		Transform _leftTrans = trans;
		Transform _rightTrans = trans;
		_sidewalkVerticesLeft.Add(ProperV3(leftPoint - (sideVector * sidewalkWidthLeft)) + trans.up * sidewalkHeightLeft);

        _sidewalkVertexIndexLeft++;
		_sidewalkUVsLeft.Add(new Vector2(0f, (float)_v_index));
        _sidewalkVerticesLeft.Add(ProperV3(leftPoint) + trans.up * sidewalkHeightLeft);
        _sidewalkVertexIndexLeft++;
		if(ShareRoadMaterial)
		{
			_sidewalkUVsLeft.Add(new Vector2(SidewalkStart, (float)_v_index));
		}
		else
			_sidewalkUVsLeft.Add(new Vector2(SidewalkTextureUVOffsetLeft, (float)_v_index));
        _sidewalkVerticesLeft.Add(ProperV3(leftPoint));
        _sidewalkVertexIndexLeft++;
		if(ShareRoadMaterial)
		{
			_sidewalkUVsLeft.Add(new Vector2(SidewalkEnd, (float)_v_index));
		}
		else
			_sidewalkUVsLeft.Add(new Vector2(1f, (float)_v_index));
        _sidewalkVerticesRight.Add(ProperV3(rightPoint));
        _sidewalkVertexIndexRight++;
		if(ShareRoadMaterial)
		{
				Debug.Log("THIS IS HAPPENING");
				_sidewalkUVsRight.Add(new Vector2(1f - SidewalkEnd, (float)_v_index));
		}
		else
			_sidewalkUVsRight.Add(new Vector2(1f, (float)_v_index));
        _sidewalkVerticesRight.Add(ProperV3(rightPoint) + trans.up * sidewalkHeightRight);
        _sidewalkVertexIndexRight++;
		if(ShareRoadMaterial)
		{
			_sidewalkUVsRight.Add(new Vector2((1f - SidewalkStart), (float)_v_index));
		}
		else
			_sidewalkUVsRight.Add(new Vector2(SidewalkTextureUVOffsetRight, (float)_v_index));
        _sidewalkVerticesRight.Add(ProperV3(rightPoint + (sideVector * (sidewalkWidthRight))) + trans.up * sidewalkHeightRight);
        _sidewalkVertexIndexRight++;
		if(ShareRoadMaterial)
		{
			_sidewalkUVsRight.Add(new Vector2((1f), (float)_v_index));
		}
		else
			_sidewalkUVsRight.Add(new Vector2(0f, (float)_v_index));
		// The terrain shoulders start from the outer top of each sidewalk, so they continue at
		// sidewalk height.
		leftPoint = ProperV3(leftPoint - (sideVector * sidewalkWidthLeft)) + trans.up * sidewalkHeightLeft;
		rightPoint = ProperV3(rightPoint + (sideVector * (sidewalkWidthRight))) + trans.up * sidewalkHeightRight;
		CreateTerrain(_leftTrans, _rightTrans, leftPoint, rightPoint, sideVector);
	}
	private void CreateTerrain(Transform trans, Vector3 leftPoint, Vector3 rightPoint, Vector3 sideVector)
	{
		if(!UseTerrain)
		{
			return;
		}
		Transform _leftTrans = trans;
		Transform _rightTrans = trans;
		CreateTerrain(_leftTrans, _rightTrans, leftPoint, rightPoint, sideVector);
	}
	/// <summary>
	/// Appends three terrain vertices per side. The left side is written as outer raised, inner
	/// raised and the base point; the right side as base point, inner raised and outer raised. Both
	/// are widened along sideVector by the working terrain widths.
	/// </summary>
	private void CreateTerrain(Transform leftTrans, Transform rightTrans, Vector3 leftPoint, Vector3 rightPoint, Vector3 sideVector)
	{
		if(!UseTerrain)
		{
			return;
		}
		_terrainVerticesLeft.Add(ProperV3(leftPoint - (sideVector * terrainWidthLeft)) + leftTrans.up * terrainHeightLeft);
        _terrainVertexIndexLeft++;
		if(TerrainCopiesSidewalk)
		{
			_terrainUVsLeft.Add(new Vector2(0f, (float)_v_index));
		}
		else
			_terrainUVsLeft.Add(new Vector2(0f, (float)_v_index));
        _terrainVerticesLeft.Add(ProperV3(leftPoint) + leftTrans.up * terrainHeightLeft);
        _terrainVertexIndexLeft++;
		if(TerrainCopiesSidewalk)
		{
			_terrainUVsLeft.Add(new Vector2(TerrainStart, (float)_v_index));
		}
		else
			_terrainUVsLeft.Add(new Vector2(TerrainTextureUVOffsetLeft * terrainWidthLeft, (float)_v_index));
        _terrainVerticesLeft.Add(ProperV3(leftPoint));
        _terrainVertexIndexLeft++;
		if(TerrainCopiesSidewalk)
		{
			_terrainUVsLeft.Add(new Vector2(TerrainStart, (float)_v_index));
		}
		else
			_terrainUVsLeft.Add(new Vector2(1f, (float)_v_index));
        _terrainVerticesRight.Add(ProperV3(rightPoint));
        _terrainVertexIndexRight++;
		if(TerrainCopiesSidewalk)
		{
			_terrainUVsRight.Add(new Vector2(1f - TerrainStart, (float)_v_index));
		}
		else
			_terrainUVsRight.Add(new Vector2(1f, (float)_v_index));
        _terrainVerticesRight.Add(ProperV3(rightPoint) + rightTrans.up * terrainHeightRight);
        _terrainVertexIndexRight++;
		if(TerrainCopiesSidewalk)
		{
			_terrainUVsRight.Add(new Vector2(1f - TerrainStart, (float)_v_index));
		}
		else
			_terrainUVsRight.Add(new Vector2(TerrainTextureUVOffsetRight * terrainWidthRight, (float)_v_index));
        _terrainVerticesRight.Add(ProperV3(rightPoint + (sideVector * (terrainWidthRight))) + rightTrans.up * terrainHeightRight);
        _terrainVertexIndexRight++;
		if(TerrainCopiesSidewalk)
		{
			_terrainUVsRight.Add(new Vector2((1f), (float)_v_index));
		}
		else
			_terrainUVsRight.Add(new Vector2(0f, (float)_v_index));
	}
	/// <summary>
	/// Single-mesh triangles: the array holds 6 indices per quad and WidthSegments quads per gap
	/// between rows. Each vertex that is not last in its row starts two triangles, (i, i+W+1,
	/// i+W+2) and (i, i+W+2, i+1), and the length guard stops at the last row. With W = 1 and three
	/// rows this gives (0,2,3), (0,3,1), (2,4,5) and (2,5,3).
	/// </summary>
	private void CalculateRoadTriangles()
	{
		_roadTriangles = new int[6 * (_lengthSegments-1) * WidthSegments];
		int _t_number = 0;
		float _totalRoadLength = 0f;
		List<float> _newUVs = new List<float>();
		// V becomes distance along the road over total length, measured between the first vertices
		// of successive rows; rows at 0, 10 and 25 units give V 0, 0.4 and 1.
		for(int i = 0; i < _roadVertices.Count; i++)
		{
			if(UseMedian)
			{
				if(i%(WidthSegments+1)*2 == 0 && i != 0)
					_totalRoadLength += Vector3.Magnitude(_roadVertices[i]-_roadVertices[i-(WidthSegments+1)*2]);
			}
			else if(i%(WidthSegments+1) == 0 && i != 0)
				_totalRoadLength += Vector3.Magnitude(_roadVertices[i]-_roadVertices[i-(WidthSegments+1)]);
			_newUVs.Add(_totalRoadLength);
		}
		for(int j = 0; j < _roadUVs.Count; j++)
		{
			_roadUVs[j] = new Vector2(_roadUVs[j].x, _newUVs[j]/_totalRoadLength);
		}
		for (int i = 0; i < _roadVertices.Count; i++)
		{
			if(i%(WidthSegments+1) < WidthSegments)
			{
				if(_roadTriangleIndex >= _roadTriangles.Length)
				{
					continue;
				}
				else
				{
					_roadTriangles[_roadTriangleIndex] = i;
					_roadTriangleIndex++;
					_roadTriangles[_roadTriangleIndex] = i + WidthSegments + 1;
					_roadTriangleIndex++;
					_roadTriangles[_roadTriangleIndex] = i + WidthSegments + 2;
					_roadTriangleIndex++;
					_t_number++;
					_roadTriangles[_roadTriangleIndex] = i;
					_roadTriangleIndex++;
					_roadTriangles[_roadTriangleIndex] = i + WidthSegments + 2;
					_roadTriangleIndex++;
					_roadTriangles[_roadTriangleIndex] = i + 1;
					_roadTriangleIndex++;
					_t_number++;
				}
			}
		}
	}
	/// <summary>
	/// Packs the single-mesh sidewalk lists into a SegmentInformation so the per-segment routine
	/// can build their triangles and UVs, then copies the results back into the fields.
	/// </summary>
	private void CalculateSidewalkTriangles()
	{
		if(!UseSidewalks)
		{
			return;
		}
		SegmentInformation _si = new SegmentInformation();
		_si.LengthSegments = _lengthSegments;
		_si.SidewalkTrianglesLeft = _sidewalkTrianglesLeft;
		_si.SidewalkTrianglesRight = _sidewalkTrianglesRight;
		_si.SidewalkUVsLeft = _sidewalkUVsLeft;
		_si.SidewalkUVsRight = _sidewalkUVsRight;
		_si.SidewalkVerticesLeft = _sidewalkVerticesLeft;
		_si.SidewalkVerticesRight = _sidewalkVerticesRight;
		CalculateSidewalkTriangles(_si);
		_sidewalkTrianglesLeft = _si.SidewalkTrianglesLeft;
		_sidewalkTrianglesRight = _si.SidewalkTrianglesRight;
		_sidewalkUVsLeft = _si.SidewalkUVsLeft;
		_sidewalkUVsRight = _si.SidewalkUVsRight;
		_sidewalkVerticesLeft = _si.SidewalkVerticesLeft;
		_sidewalkVerticesRight = _si.SidewalkVerticesRight;
	}
	/// <summary>
	/// Same packing and copying for the terrain lists, through the per-segment terrain routine.
	/// </summary>
	private void CalculateTerrainTriangles()
	{
		if(!UseTerrain)
		{
			return;
		}
		SegmentInformation _si = new SegmentInformation();
		_si.LengthSegments = _lengthSegments;
		_si.TerrainTrianglesLeft = _terrainTrianglesLeft;
		_si.TerrainTrianglesRight = _terrainTrianglesRight;
		_si.TerrainUVsLeft = _terrainUVsLeft;
		_si.TerrainUVsRight = _terrainUVsRight;
		_si.TerrainVerticesLeft = _terrainVerticesLeft;
		_si.TerrainVerticesRight = _terrainVerticesRight;
		CalculateTerrainTriangles(_si);
		_terrainTrianglesLeft = _si.TerrainTrianglesLeft;
		_terrainTrianglesRight = _si.TerrainTrianglesRight;
		_terrainUVsLeft = _si.TerrainUVsLeft;
		_terrainUVsRight = _si.TerrainUVsRight;
		_terrainVerticesLeft = _si.TerrainVerticesLeft;
		_terrainVerticesRight = _si.TerrainVerticesRight;
	}
	/// <summary>
	/// Vertices are assigned before the index buffer because Unity rejects indices that point past
	/// the current vertex count.
	/// </summary>
	private void AssignTrianglesToRoad()
	{
		_roadMesh.vertices = _roadVertices.ToArray();
		_roadMesh.SetIndices(_roadTriangles, MeshTopology.Triangles, 0);
		_roadMesh.uv = _roadUVs.ToArray();
		_roadMesh.RecalculateNormals();
	}
	private void AssignTrianglesToSidewalkLeft()
	{
		if(!UseSidewalks)
		{
			return;
		}
		_sidewalkMeshLeft.vertices = _sidewalkVerticesLeft.ToArray();
		_sidewalkMeshLeft.SetIndices(_sidewalkTrianglesLeft, MeshTopology.Triangles, 0);
		_sidewalkMeshLeft.uv = _sidewalkUVsLeft.ToArray();
		_sidewalkMeshLeft.RecalculateNormals();
	}
	private void AssignTrianglesToSidewalkRight()
	{
		if(!UseSidewalks)
		{
			return;
		}
		_sidewalkMeshRight.vertices = _sidewalkVerticesRight.ToArray();
		_sidewalkMeshRight.SetIndices(_sidewalkTrianglesRight, MeshTopology.Triangles, 0);
		_sidewalkMeshRight.uv = _sidewalkUVsRight.ToArray();
		_sidewalkMeshRight.RecalculateNormals();
	}
	private void AssignTrianglesToTerrainLeft()
	{
		if(!UseTerrain)
		{
			return;
		}
		_terrainMeshLeft.vertices = _terrainVerticesLeft.ToArray();
		_terrainMeshLeft.SetIndices(_terrainTrianglesLeft, MeshTopology.Triangles, 0);
		_terrainMeshLeft.uv = _terrainUVsLeft.ToArray();
		_terrainMeshLeft.RecalculateNormals();
	}
	private void AssignTrianglesToTerrainRight()
	{
		if(!UseTerrain)
		{
			return;
		}
		_terrainMeshRight.vertices = _terrainVerticesRight.ToArray();
		_terrainMeshRight.SetIndices(_terrainTrianglesRight, MeshTopology.Triangles, 0);
		_terrainMeshRight.uv = _terrainUVsRight.ToArray();
		_terrainMeshRight.RecalculateNormals();
	}
	
	/// <summary>
	/// Per-segment build buffers for the split path, one per node id in _segments. Each surface has
	/// vertex and UV lists, a UV2 list, a triangle array and a write cursor for that array. UV2
	/// keeps V as a 0..1 fraction of the segment, while UVs carry tiled V. ParentNode and
	/// SegmentObject tie the buffer to its node and scene object.
	/// </summary>
	public class SegmentInformation
	{
		// Parent Stuff
		public GameObject SegmentObject;
		public RoadNode ParentNode;
		
		// Road Mesh Stuff
		public GameObject Road;
		public List<Vector3> RoadVertices;
		public List<Vector2> RoadUVs;
		public List<Vector2> RoadUV2s;
		public int[] RoadTriangles;
		public int RoadVertexIndex;
		public int RoadTriangleIndex;
		public int LengthSegments;
		public float TotalLength;
		
		// Median Mesh Stuff
		public GameObject Median;
		public List<Vector3> MedianVertices;
		public List<Vector2> MedianUVs;
		public List<Vector2> MedianUV2s;
		public int[] MedianTriangles;
		public int MedianVertexIndex;
		public int MedianTriangleIndex;
		
		// Sidewalk Left Mesh Stuff
		public GameObject SidewalkLeft;
		public List<Vector3> SidewalkVerticesLeft;
		public List<Vector2> SidewalkUVsLeft;
		public List<Vector2> SidewalkUV2sLeft;
		public int[] SidewalkTrianglesLeft;
		public int SidewalkVertexIndexLeft;
		public int SidewalkTriangleIndexLeft;
		
		// Sidewalk Right Mesh Stuff
		public GameObject SidewalkRight;
		public List<Vector3> SidewalkVerticesRight;
		public List<Vector2> SidewalkUVsRight;
		public List<Vector2> SidewalkUV2sRight;
		public int[] SidewalkTrianglesRight;
		public int SidewalkVertexIndexRight;
		public int SidewalkTriangleIndexRight;
		
		// Terrain Left Mesh Stuff
		public GameObject TerrainLeft;
		public List<Vector3> TerrainVerticesLeft;
		public List<Vector2> TerrainUVsLeft;
		public List<Vector2> TerrainUV2sLeft;
		public int[] TerrainTrianglesLeft;
		public int TerrainVertexIndexLeft;
		public int TerrainTriangleIndexLeft;
		
		// Terrain Right Mesh Stuff
		public GameObject TerrainRight;
		public List<Vector3> TerrainVerticesRight;
		public List<Vector2> TerrainUVsRight;
		public List<Vector2> TerrainUV2sRight;
		public int[] TerrainTrianglesRight;
		public int TerrainVertexIndexRight;
		public int TerrainTriangleIndexRight;
		
	}
	/// <summary>
	/// Keyed by node id as a string; CreateMeshes replaces a node's entry with a fresh
	/// SegmentInformation each time it rebuilds that node.
	/// </summary>
	public Dictionary<string, SegmentInformation> _segments;
	
	/// <summary>
	/// Play-mode teardown called from Awake: deactivates all nodes and disables this component.
	/// </summary>
	private void StripAll()
	{
		if(_nodes != null)
		{
			foreach(RoadNode n in _nodes)
			{
				if(n != null)
					n.gameObject.SetActive(false);
			}
		}
		this.enabled = false;
	}
	
	/// <summary>
	/// Destroys every object tagged "Segments" that has no parent. FindGameObjectsWithTag throws if
	/// that tag is not defined in the project.
	/// </summary>
	public void DestroyRogueSegments()
	{
		GameObject[] _go = GameObject.FindGameObjectsWithTag("Segments");
		foreach(GameObject g in _go)
		{
			if(g.transform.parent == null)
				DestroyImmediate(g);
		}
	}
	
	/// <summary>
	/// Split-mesh build. After the play-mode and lock checks and a node cleanup, each dirty node
	/// gets a fresh "Segment_&lt;node name&gt;" object with child mesh objects. Each one also gets
	/// a sampled curve to the next node, or to node 0 on a closed road, and an end row exactly on
	/// that node. Triangles, meshes, mesh colliders and its segmentLength follow. Clean nodes keep
	/// their existing segment objects untouched.
	/// </summary>
	public void CreateMeshes()
	{
		if(Application.isPlaying)
			return;
			
		if(Manager == null)
			Manager = RoadManager.Instance;
		if(Manager != null)
		{
			if(Manager.Locked)
				return;
		}
		else
		{
			return;
		}
		
		if(_segments == null)
			_segments = new Dictionary<string, SegmentInformation>();
		
		// ClearVars resets _v_index and the single-mesh lists; the per-segment lists are created
		// fresh for each dirty node below.
		ClearMeshes();
		ClearVars();
		SetupRoad();
		SetupMedian(UseMedian);
		SetupSidewalks(UseSidewalks);
		SetupTerrain(UseTerrain);
		
		if(_nodes == null)
			return;
		
		TrimFatFromNodes();
		
		if(_nodes.Length < 2)
		{
			return;
		}
		
		
		Vector3 _v1, _v2, _t1, _t2, _ea1, _ea2, _ta1, _ta2;
		GameObject _go;
		Transform _trans;
		Vector3 _lp = Vector3.zero;
		Vector3 _ln = Vector3.zero;
		bool _b = false;
		
		if(_segmentParentObject == null)
		{
			_segmentParentObject = new GameObject("Segments");
			ParentAndZeroOut(_segmentParentObject, gameObject);
			Debug.Log("CREATING SEGMENTS");
		}
		// The tag lets DestroyRogueSegments find this root if it ends up without a parent.
		_segmentParentObject.tag = "Segments";
		_segmentParentObject.hideFlags = HideFlags.None;

		for(int i = 0; i < _nodes.Length; i++)
		{
			// Only dirty nodes are rebuilt; SetNodeDirty marks a node and the one before it, so
			// both segments touching a changed node are redone.
			if(!_nodes[i].IsDirty)
				continue;
			if(_segments.ContainsKey(_nodes[i].id.ToString()))
			{
				_segments[_nodes[i].id.ToString()] = new SegmentInformation();
			}
			else
			{
				_segments.Add(_nodes[i].id.ToString(), new SegmentInformation());
			}
			
			SegmentInformation _segmentInformation = _segments[_nodes[i].id.ToString()];
			
			_nodes[i].segmentLength = 0f;
			
			// The stored SegmentObject and any child found under the same name are both destroyed
			// before the new one is made, so a rebuild never leaves two segment objects for one
			// node.
			if(_nodes[i].SegmentObject != null)
			{
				DestroyImmediate(_nodes[i].SegmentObject);	
			}
			
			
			GameObject _currentSegmentParentObject = EB.Util.GetObjectExactMatch(gameObject, "Segment_" + _nodes[i].name);
			if(_currentSegmentParentObject != null)
			{
				DestroyImmediate(_currentSegmentParentObject);
			}
			
			GameObject _newSegment = new GameObject("Segment_" + _nodes[i].name);
			ParentAndZeroOut(_newSegment, _segmentParentObject);
			_nodes[i].SegmentObject = _newSegment;
			
			_segmentInformation.ParentNode = _nodes[i];
			_segmentInformation.SegmentObject = _newSegment;
			_segmentInformation.RoadVertices = new List<Vector3>();
			_segmentInformation.RoadUVs = new List<Vector2>();
			_segmentInformation.RoadUV2s = new List<Vector2>();
			_segmentInformation.MedianVertices = new List<Vector3>();
			_segmentInformation.MedianUVs = new List<Vector2>();
			_segmentInformation.MedianUV2s = new List<Vector2>();
			_segmentInformation.SidewalkVerticesLeft = new List<Vector3>();
			_segmentInformation.SidewalkUVsLeft = new List<Vector2>();
			_segmentInformation.SidewalkUV2sLeft = new List<Vector2>();
			_segmentInformation.SidewalkVerticesRight = new List<Vector3>();
			_segmentInformation.SidewalkUVsRight = new List<Vector2>();
			_segmentInformation.SidewalkUV2sRight = new List<Vector2>();
			_segmentInformation.TerrainVerticesLeft = new List<Vector3>();
			_segmentInformation.TerrainUVsLeft = new List<Vector2>();
			_segmentInformation.TerrainUV2sLeft = new List<Vector2>();
			_segmentInformation.TerrainVerticesRight = new List<Vector3>();
			_segmentInformation.TerrainUVsRight = new List<Vector2>();
			_segmentInformation.TerrainUV2sRight = new List<Vector2>();
			_segmentInformation.LengthSegments = 0;
			_segmentInformation.TotalLength = 0f;
			// Each surface is a static child on the "ground" layer with its own new mesh;
			// SetMaterials adds the MeshFilter and MeshRenderer.
			_segmentInformation.Road = new GameObject("RoadMesh");
			_segmentInformation.Road.hideFlags = HideFlags.None;
			_segmentInformation.Road.isStatic = true;
			_segmentInformation.Road.layer = LayerMask.NameToLayer("ground");
			ParentAndZeroOut(_segmentInformation.Road, _newSegment);
			SetMaterials(_segmentInformation.Road, MeshType.ROAD, _roadMaterial);

			if(UseMedian)
			{
				_segmentInformation.Median = new GameObject("MedianMesh");
				_segmentInformation.Median.hideFlags = HideFlags.None;
				_segmentInformation.Median.isStatic = true;
				_segmentInformation.Median.layer = LayerMask.NameToLayer("ground");
				ParentAndZeroOut(_segmentInformation.Median, _newSegment);
				SetMaterials(_segmentInformation.Median, MeshType.MEDIAN, _medianMaterial);
			}
			if(UseSidewalks)
			{
				_segmentInformation.SidewalkLeft = new GameObject("SidewalkLeftMesh");
				_segmentInformation.SidewalkLeft.hideFlags = HideFlags.None;
				_segmentInformation.SidewalkLeft.isStatic = true;
				_segmentInformation.SidewalkLeft.layer = LayerMask.NameToLayer("ground");
				ParentAndZeroOut(_segmentInformation.SidewalkLeft, _newSegment);
				if(ShareRoadMaterial)
					SetMaterials(_segmentInformation.SidewalkLeft, MeshType.SIDEWALK_LEFT, _roadMaterial);
				else
					SetMaterials(_segmentInformation.SidewalkLeft, MeshType.SIDEWALK_LEFT, _sidewalkMaterialLeft);
				_segmentInformation.SidewalkRight = new GameObject("SidewalkRightMesh");
				_segmentInformation.SidewalkRight.hideFlags = HideFlags.None;
				_segmentInformation.SidewalkRight.isStatic = true;
				_segmentInformation.SidewalkRight.layer = LayerMask.NameToLayer("ground");
				ParentAndZeroOut(_segmentInformation.SidewalkRight, _newSegment);
				if(ShareRoadMaterial)
					SetMaterials(_segmentInformation.SidewalkRight, MeshType.SIDEWALK_RIGHT, _roadMaterial);
				else
					SetMaterials(_segmentInformation.SidewalkRight, MeshType.SIDEWALK_RIGHT, _sidewalkMaterialRight);
			}
			if(UseTerrain)
			{
				_segmentInformation.TerrainLeft = new GameObject("TerrainLeftMesh");
				_segmentInformation.TerrainLeft.hideFlags = HideFlags.None;
				_segmentInformation.TerrainLeft.isStatic = true;
				_segmentInformation.TerrainLeft.layer = LayerMask.NameToLayer("ground");
				ParentAndZeroOut(_segmentInformation.TerrainLeft, _newSegment);
				SetMaterials(_segmentInformation.TerrainLeft, MeshType.TERRAIN_LEFT, _terrainMaterialLeft);
				_segmentInformation.TerrainRight = new GameObject("TerrainRightMesh");
				_segmentInformation.TerrainRight.hideFlags = HideFlags.None;
				_segmentInformation.TerrainRight.isStatic = true;
				_segmentInformation.TerrainRight.layer = LayerMask.NameToLayer("ground");
				ParentAndZeroOut(_segmentInformation.TerrainRight, _newSegment);
				SetMaterials(_segmentInformation.TerrainRight, MeshType.TERRAIN_RIGHT, _terrainMaterialRight);
			}
			
				// _b is reset per segment so its first row faces along the node's forward. _lp and
				// _ln carry over, but j == 0 always creates a row regardless of them.
				_b = false;
				int _length = 0;
				if(_nodes[i].DrawSegment)
				{
					if(i==_nodes.Length-1 && !CapRoad) // The last node is being considered, but the road is not capped. Therefore, there will be no segment from this node to back to 0, so don't draw anything.
					{
						// This is the last loop pass anyway, so returning only ends the build; the
						// empty segment object made above stays, and its segmentLength remains 0.
						_nodes[i].IsDirty = false;
						return;
					}
					if(i==_nodes.Length-1 && CapRoad) // Okay, this is the last node, but we're drawing it back to the first node, thereby "capping" the road.
					{
						// Details about part of the road we are building to draw.
						_v1 = _nodes[i].transform.position;
						_ea1 = _nodes[i].transform.rotation.eulerAngles;
						_v2 = _nodes[0].transform.position;
						_ea2 = _nodes[0].transform.rotation.eulerAngles;
						_t1 = _nodes[i].TangentPointTwo.transform.position;
						_ta1 = _nodes[i].TangentPointTwo.transform.eulerAngles;
						_t2 = _nodes[0].TangentPointOne.transform.position;
						_ta2 = _nodes[0].TangentPointOne.transform.eulerAngles;

						_length = (int)(Vector3.Magnitude(_nodes[0].transform.position - _nodes[i].transform.position) / LengthSegmentThreshold);	
						Vector3 _currentPos, _fw, _up, _v3;
						float _segmentPercent = 1f/(float)_length;
						if(i == _nodes.Length-2)
							_segmentPercent = 1f/((float)_length-1f);
						CubicBez _b1 = new CubicBez(_nodes[i].transform.position, _nodes[0].transform.position, _nodes[i].TangentPointTwo.transform.position, _nodes[0].TangentPointOne.transform.position);
						for(int j = 0; j < _length; j++)
						{
							percent = ((float)j/(float)_length);
							_go = new GameObject();
							_trans = _go.transform;
							_currentPos = _b1.Interp(percent);
							if(_b)
								_fw = _currentPos - _ln;
							else
								_fw = _nodes[i].transform.forward;
							_up = Vector3.Lerp(_nodes[i].transform.up, _nodes[0].transform.up, percent);
							_v3 = Vector3.Normalize(Vector3.Cross(_up, _fw));
							_trans.position = _currentPos;
							BlendCurrentValuesBetweenNodeValues(_nodes[i], _nodes[0], percent);
							float _ang = Vector3.Angle(_lp, _trans.position - _ln);
							float _dist = Vector3.Magnitude(_trans.position - _ln);
							if(j==0 || _ang > MinAngleDiffForNewPolys || _dist > MaxDistanceDiffForNewPolys)
							{
								// TotalLength sums the gaps between kept rows; the first row has
								// no predecessor in this segment and adds nothing.
								if(_b)
									_segmentInformation.TotalLength += _dist;
								CreateRoadSegment(_trans, _v3, ref _segmentInformation);
								_lp = _trans.position - _ln;
								_ln = _trans.position;
								_b = true;
							}
							DestroyImmediate(_go);
						}
						// A final row is laid exactly on node 0 with its own sizes and
						// orientation, and the last gap is added to the length.
						_go = new GameObject();
						_trans = _go.transform;
						_trans.transform.position = _nodes[0].transform.position;
						SetCurrentValuesToNodeValue(_nodes[0]);
						Vector3 _transFw = _nodes[0].transform.forward;
						Vector3 _transUp = _nodes[0].transform.up;
						Vector3 _normal = Vector3.Normalize(Vector3.Cross(_transUp, _transFw));
						float _dist1 = Vector3.Magnitude(_trans.position - _ln);
						CreateRoadSegment(_trans, _normal, ref _segmentInformation);
						_segmentInformation.TotalLength += _dist1;
						DestroyImmediate(_go);
					}
					else
					{
						_v1 = _nodes[i].transform.position;
						_ea1 = _nodes[i].transform.rotation.eulerAngles;
						_v2 = _nodes[i+1].transform.position;
						_ea2 = _nodes[i+1].transform.rotation.eulerAngles;
						_t1 = _nodes[i].TangentPointTwo.transform.position;
						_ta1 = _nodes[i].TangentPointTwo.transform.eulerAngles;
						_t2 = _nodes[i+1].TangentPointOne.transform.position;
						_ta2 = _nodes[i+1].TangentPointOne.transform.eulerAngles;
						
						_length = (int)(Vector3.Magnitude(_nodes[i+1].transform.position - _nodes[i].transform.position) / LengthSegmentThreshold);	
						Vector3 _currentPos, _fw, _up, _v3;
						float _segmentPercent = 1f/(float)_length;
						if(i == _nodes.Length-2)
							_segmentPercent = 1f/((float)_length-1f);
						CubicBez _b1 = new CubicBez(_nodes[i].transform.position, _nodes[i+1].transform.position, _nodes[i].TangentPointTwo.transform.position, _nodes[i+1].TangentPointOne.transform.position);
						for(int j = 0; j < _length; j++)
						{
							percent = ((float)j/(float)_length);
							_go = new GameObject();
							_trans = _go.transform;
							_currentPos = _b1.Interp(percent);
							if(_b)
								_fw = _currentPos - _ln;
							else
								_fw = _nodes[i].transform.forward;
							Vector3 _fwUp = Vector3.Lerp(_nodes[i].transform.up, _nodes[i+1].transform.up, percent);
							Vector3 _fwNormal = Vector3.Normalize(Vector3.Cross(_fwUp, _fw));
							_trans.position = _currentPos;
							BlendCurrentValuesBetweenNodeValues(_nodes[i], _nodes[i+1], percent);
							float _ang = Vector3.Angle(_lp, _trans.position - _ln);
							float _dist = Vector3.Magnitude(_trans.position - _ln);
							if(j==0 || _ang > MinAngleDiffForNewPolys || _dist > MaxDistanceDiffForNewPolys)
							{
								if(_b)
									_segmentInformation.TotalLength += _dist;
								CreateRoadSegment(_trans, _fwNormal, ref _segmentInformation);
								_lp = _trans.position - _ln;
								_ln = _trans.position;
								_b = true;
							}
							else
							{
								
							}
							DestroyImmediate(_go);
						}
						// End row exactly on node i + 1 with that node's sizes and orientation, so
						// the segment finishes on the node itself rather than on the last sample.
						_go = new GameObject();
						_trans = _go.transform;
						_trans.transform.position = _nodes[i+1].transform.position;
						SetCurrentValuesToNodeValue(_nodes[i+1]);
						Vector3 _transFw = _nodes[i+1].transform.forward;
						Vector3 _transUp = _nodes[i+1].transform.up;
						Vector3 _normal = Vector3.Normalize(Vector3.Cross(_transUp, _transFw));
						float _dist1 = Vector3.Magnitude(_trans.position - _ln);
						CreateRoadSegment(_trans, _normal, ref _segmentInformation);
						_segmentInformation.TotalLength += _dist1;
						DestroyImmediate(_go);
					}
					// Row count example: nodes 45 apart with threshold 10 give up to 4 sampled
					// rows plus the end row. That is at most 5 rows and 4 quads along per width
					// segment, and rows dropped by the angle and distance test lower it.
					if(_segmentInformation.LengthSegments > 0)
					{
						// Stored so GetRoadLength can sum it.
						_nodes[i].segmentLength = _segmentInformation.TotalLength;
						CalculateRoadTriangles(_segmentInformation);
						AssignTrianglesToRoad(_segmentInformation);
						
						CreateMeshCollider(_segmentInformation.Road);
						if(UseMedian)
						{
							CalculateMedianTriangles(_segmentInformation);
							AssignTrianglesToMedian(_segmentInformation);
							
							CreateMeshCollider(_segmentInformation.Median);
						}
						if(UseSidewalks)
						{
							CalculateSidewalkTriangles(_segmentInformation);
							AssignTrianglesToSidewalkLeft(_segmentInformation);
							AssignTrianglesToSidewalkRight(_segmentInformation);
							
							CreateMeshCollider(_segmentInformation.SidewalkLeft);
							CreateMeshCollider(_segmentInformation.SidewalkRight);
						}
						if(UseTerrain)
						{
							CalculateTerrainTriangles(_segmentInformation);
							AssignTrianglesToTerrainLeft(_segmentInformation);
							AssignTrianglesToTerrainRight(_segmentInformation);
						
							CreateMeshCollider(_segmentInformation.TerrainLeft);
							CreateMeshCollider(_segmentInformation.TerrainRight);
						}
					}
					// Nodes with DrawSegment off skip this block, stay dirty and keep an empty
					// segment object.
					_nodes[i].IsDirty = false;
				}
		}
	}
	/// <summary>
	/// Gives go a MeshFilter with a new empty mesh named after it and a MeshRenderer with mat. It
	/// then resets the material tiling to 1 × 1, because the per-segment triangle passes bake the
	/// repeats into the UVs.
	/// </summary>
	private void SetMaterials(GameObject go, MeshType type, Material mat)
	{
		MeshFilter _mf = go.AddComponent<MeshFilter>();
		Mesh _m = new Mesh();
		_m.name = go.name;
		_mf.sharedMesh = _m;
		Renderer _mr = go.AddComponent<MeshRenderer>();
		_mr.material = mat;
		if(_mr.sharedMaterial != null)
			_mr.sharedMaterial.SetTextureScale("_MainTex", Vector2.one);
	}
	/// <summary>
	/// Split-mesh row: builds the median row first when enabled, then the road vertices in one of
	/// three UV layouts. It then hands the road's outer edges to the sidewalk builder and counts
	/// the row. The temporary transform carries only a position, so TransformPoint simply offsets
	/// from it along sideVector.
	/// </summary>
	private void CreateRoadSegment(Transform trans, Vector3 sideVector, ref SegmentInformation si)
	{
		if(UseMedian)
			CreateMedianSegment(trans, sideVector, ref si);
		// With one quad across, or a shared material, U runs across the road. With
		// ShareRoadMaterial it is squeezed into SidewalkEnd .. 1 - SidewalkEnd, so W = 2 gives
		// 0.125, 0.5 and 0.875.
		if(WidthSegments == 1 || ShareRoadMaterial)
		{
			if(UseMedian)
			{
				for(int i = 0; i < WidthSegments + 1; i++)
				{
					float _percentWidth = (float)i/(float)WidthSegments;
					si.RoadVertices.Add(ProperV3(trans.TransformPoint(sideVector * (-roadWidth - 0.5f * medianWidth+ _percentWidth * roadWidth))));
					if(ShareRoadMaterial)
					{
						si.RoadUVs.Add(new Vector2(SidewalkEnd + ((1f - 2f*SidewalkEnd) * _percentWidth), (float)_v_index));
						si.RoadUV2s.Add(new Vector2(SidewalkEnd + ((1f - 2f*SidewalkEnd) * _percentWidth), (float)_v_index));
					}
					else
					{
						si.RoadUVs.Add(new Vector2(_percentWidth , (float)_v_index));
						si.RoadUV2s.Add(new Vector2(_percentWidth , (float)_v_index));
					}
					si.RoadVertexIndex += 1;
				}
				for(int i = 0; i < WidthSegments + 1; i++)
				{
					float _percentWidth = (float)i/(float)WidthSegments;
					si.RoadVertices.Add(ProperV3(trans.TransformPoint(sideVector * (_percentWidth*roadWidth + 0.5f * medianWidth))));
					if(ShareRoadMaterial)
					{
						si.RoadUVs.Add(new Vector2(SidewalkEnd + ((1f - 2f*SidewalkEnd) * _percentWidth), (float)_v_index));
						si.RoadUV2s.Add(new Vector2(SidewalkEnd + ((1f - 2f*SidewalkEnd) * _percentWidth), (float)_v_index));
					}
					else
					{
						si.RoadUVs.Add(new Vector2(_percentWidth , (float)_v_index));
						si.RoadUV2s.Add(new Vector2(_percentWidth , (float)_v_index));
					}
					si.RoadVertexIndex += 1;
				}
			}
			else
			{
				for(int i = 0; i < WidthSegments + 1; i++)
				{
					float _percentWidth = (float)i/(float)WidthSegments;
					si.RoadVertices.Add(ProperV3(trans.TransformPoint(sideVector * (-0.5f * roadWidth + _percentWidth * roadWidth))));
					if(ShareRoadMaterial)
					{
						si.RoadUVs.Add(new Vector2(SidewalkEnd + ((1f - 2f*SidewalkEnd) * _percentWidth), (float)_v_index));
						si.RoadUV2s.Add(new Vector2(SidewalkEnd + ((1f - 2f*SidewalkEnd) * _percentWidth), (float)_v_index));
					}
					else
					{
						si.RoadUVs.Add(new Vector2(_percentWidth , (float)_v_index));
						si.RoadUV2s.Add(new Vector2(_percentWidth , (float)_v_index));
					}
					si.RoadVertexIndex += 1;
				}
			}
		}
		else if(UseMedian)
		{
			// With several quads across and no shared material, U alternates 0.999 and 0.001 per
			// column so every quad shows the full texture width. W = 3 gives 0.999, 0.001, 0.999,
			// 0.001, while UV2 keeps 0, 1/3, 2/3 and 1.
			float _uv = 0.999f;
			for(int i = 0; i < WidthSegments + 1; i++)
			{
				float _percentWidth = (float)(i)/(float)(WidthSegments);
				si.RoadVertices.Add(ProperV3(trans.TransformPoint(sideVector * (-roadWidth + _percentWidth * roadWidth + -0.5f*medianWidth))));
				si.RoadUVs.Add(new Vector2(_uv , (float)_v_index));
				si.RoadUV2s.Add(new Vector2(_percentWidth , (float)_v_index));
				si.RoadVertexIndex += 1;
				if(_uv == 0.999f)
					_uv = 0.001f;
				else
					_uv = 0.999f;
			}
			_uv = 0.999f;
			for(int i = 0; i < WidthSegments + 1; i++)
			{
				float _percentWidth = (float)(i)/(float)(WidthSegments);
				si.RoadVertices.Add(ProperV3(trans.TransformPoint(sideVector * (_percentWidth*roadWidth + 0.5f * medianWidth))));
				si.RoadUVs.Add(new Vector2(_uv , (float)_v_index));
				si.RoadUV2s.Add(new Vector2(_percentWidth , (float)_v_index));
				si.RoadVertexIndex += 1;
				if(_uv == 0.999f)
					_uv = 0.001f;
				else
					_uv = 0.999f;
			}
		}
		else
		{
			float _uv = 0.999f;
			for(int i = 0; i < WidthSegments + 1; i++)
			{
				float _percentWidth = (float)(i)/(float)(WidthSegments);
				si.RoadVertices.Add(ProperV3(trans.TransformPoint(sideVector * (-0.5f * roadWidth + _percentWidth * roadWidth))));
				si.RoadUVs.Add(new Vector2(_uv , (float)_v_index));
				si.RoadUV2s.Add(new Vector2(_percentWidth , (float)_v_index));
				si.RoadVertexIndex++;
				if(_uv == 0.999f)
					_uv = 0.001f;
				else
					_uv = 0.999f;
			}
		}
		// Sidewalks start at the outermost road vertices: ±(roadWidth + medianWidth/2) with a
		// median and ±roadWidth/2 without.
		Vector3 _left = UseMedian ? ProperV3(trans.TransformPoint(sideVector * (-roadWidth + -0.5f * medianWidth))) : ProperV3(trans.TransformPoint(sideVector * -0.5f * roadWidth));
		Vector3 _right = UseMedian ? ProperV3(trans.TransformPoint(sideVector * (roadWidth + 0.5f * medianWidth))) : ProperV3(trans.TransformPoint(sideVector * 0.5f * roadWidth));
		CreateSidewalks(trans, _left, _right, sideVector, ref si);
		si.LengthSegments++;
		_v_index++;
	}
	/// <summary>
	/// Writes the four median vertices of one row. The bottom-left and top-left vertices sit at
	/// -medianWidth/2 and the top-right and bottom-right at +medianWidth/2, with the tops raised by
	/// medianHeight along world Y.
	/// </summary>
	private void CreateMedianSegment(Transform trans, Vector3 sideVector, ref SegmentInformation si)
	{
		// The four points
		Vector3 _v1 = trans.TransformPoint(sideVector * (-0.5f * medianWidth));
		Vector3 _v2 = trans.TransformPoint(sideVector * (-0.5f * medianWidth) + new Vector3(0f, medianHeight, 0f));
		Vector3 _v3 = trans.TransformPoint(sideVector * (+0.5f * medianWidth) + new Vector3(0f, medianHeight, 0f));
		Vector3 _v4 = trans.TransformPoint(sideVector * (0.5f * medianWidth));
		si.MedianVertices.Add(_v1);
		si.MedianVertices.Add(_v2);
		si.MedianVertices.Add(_v3);
		si.MedianVertices.Add(_v4);
		si.MedianUVs.Add(new Vector2(MedianTextureUVOffsetLeft, (float)_v_index));
		si.MedianUV2s.Add(new Vector2(MedianTextureUVOffsetLeft, (float)_v_index));
		si.MedianUVs.Add(new Vector2(MedianTextureUVOffsetLeftMeetsTop, (float)_v_index));
		si.MedianUV2s.Add(new Vector2(MedianTextureUVOffsetLeftMeetsTop, (float)_v_index));
		si.MedianUVs.Add(new Vector2(MedianTextureUVOffsetRightMeetsTop, (float)_v_index));
		si.MedianUV2s.Add(new Vector2(MedianTextureUVOffsetRightMeetsTop, (float)_v_index));
		si.MedianUVs.Add(new Vector2(MedianTextureUVOffsetRight, (float)_v_index));
		si.MedianUV2s.Add(new Vector2(MedianTextureUVOffsetRight, (float)_v_index));
		si.MedianVertexIndex += 4;
	}
	/// <summary>
	/// Split-mesh sidewalks, with the same vertex order as the single-mesh version. It writes UVs
	/// for the chosen material layout with UV2s alongside, then continues into the terrain
	/// shoulders from the sidewalk outer tops.
	/// </summary>
	private void CreateSidewalks(Transform trans, Vector3 leftPoint, Vector3 rightPoint, Vector3 sideVector, ref SegmentInformation si)
	{
		if(!UseSidewalks)
		{
			CreateTerrain(trans, leftPoint, rightPoint, sideVector, ref si);
			return;
		}
		Transform _leftTrans = trans;
		Transform _rightTrans = trans;
		si.SidewalkVerticesLeft.Add(ProperV3(leftPoint - (sideVector * sidewalkWidthLeft)) + trans.up * sidewalkHeightLeft);
		
        si.SidewalkVertexIndexLeft++;
		if(ShareRoadMaterial)
		{
			si.SidewalkUVsLeft.Add(new Vector2(0.01f, (float)_v_index));
			si.SidewalkUV2sLeft.Add(new Vector2(0.01f, (float)_v_index));
		}
		else
		{
			si.SidewalkUVsLeft.Add(new Vector2(0.01f, (float)_v_index));
			si.SidewalkUV2sLeft.Add(new Vector2(0.01f, (float)_v_index));
		}
		
        si.SidewalkVerticesLeft.Add(ProperV3(leftPoint) + trans.up * sidewalkHeightLeft);
        si.SidewalkVertexIndexLeft++;
		if(ShareRoadMaterial)
		{
			si.SidewalkUVsLeft.Add(new Vector2(SidewalkStart, (float)_v_index));
			si.SidewalkUV2sLeft.Add(new Vector2(SidewalkStart, (float)_v_index));
		}
		else
		{
			si.SidewalkUVsLeft.Add(new Vector2(SidewalkTextureUVOffsetLeft * SidewalkTextureScalingULeft , (float)_v_index));
			si.SidewalkUV2sLeft.Add(new Vector2(SidewalkTextureUVOffsetLeft , (float)_v_index));
		}
		
        si.SidewalkVerticesLeft.Add(ProperV3(leftPoint));
        si.SidewalkVertexIndexLeft++;
		if(ShareRoadMaterial)
		{
			si.SidewalkUVsLeft.Add(new Vector2(SidewalkEnd, (float)_v_index));
			si.SidewalkUV2sLeft.Add(new Vector2(SidewalkEnd, (float)_v_index));
		}
		else
		{
			si.SidewalkUVsLeft.Add(new Vector2(SidewalkTextureScalingULeft - 0.001f, (float)_v_index));
			si.SidewalkUV2sLeft.Add(new Vector2( 0.999f, (float)_v_index));
		}
		
        si.SidewalkVerticesRight.Add(ProperV3(rightPoint));
        si.SidewalkVertexIndexRight++;
		if(ShareRoadMaterial)
		{
			si.SidewalkUVsRight.Add(new Vector2(1f - SidewalkEnd, (float)_v_index));
			si.SidewalkUV2sRight.Add(new Vector2(1f - SidewalkEnd, (float)_v_index));
		}
		else
		{
			si.SidewalkUVsRight.Add(new Vector2(SidewalkTextureScalingURight - 0.001f, (float)_v_index));
			si.SidewalkUV2sRight.Add(new Vector2( 0.999f, (float)_v_index));
		}
		
        si.SidewalkVerticesRight.Add(ProperV3(rightPoint) + trans.up * sidewalkHeightRight);
        si.SidewalkVertexIndexRight++;
		if(ShareRoadMaterial)
		{
			si.SidewalkUVsRight.Add(new Vector2((1f - SidewalkStart), (float)_v_index));
			si.SidewalkUV2sRight.Add(new Vector2((1f - SidewalkStart), (float)_v_index));
		}
		else
		{
			si.SidewalkUVsRight.Add(new Vector2(SidewalkTextureUVOffsetRight * SidewalkTextureScalingURight, (float)_v_index));
			si.SidewalkUV2sRight.Add(new Vector2(SidewalkTextureUVOffsetRight, (float)_v_index));
		}
		
        si.SidewalkVerticesRight.Add(ProperV3(rightPoint + (sideVector * (sidewalkWidthRight))) + trans.up * sidewalkHeightRight);
        si.SidewalkVertexIndexRight++;
		if(ShareRoadMaterial)
		{
			si.SidewalkUVsRight.Add(new Vector2((0.999f), (float)_v_index));
			si.SidewalkUV2sRight.Add(new Vector2((0.999f), (float)_v_index));
		}
		else
		{
			si.SidewalkUVsRight.Add(new Vector2(0.001f, (float)_v_index));
			si.SidewalkUV2sRight.Add(new Vector2(0.001f, (float)_v_index));
		}
		leftPoint = ProperV3(leftPoint - (sideVector * sidewalkWidthLeft)) + trans.up * sidewalkHeightLeft;
		rightPoint = ProperV3(rightPoint + (sideVector * (sidewalkWidthRight))) + trans.up * sidewalkHeightRight;
		CreateTerrain(_leftTrans, _rightTrans, leftPoint, rightPoint, sideVector, ref si);
	}
	/// <summary>
	/// Terrain that starts at the road edges when there are no sidewalks; both sides use the same
	/// transform.
	/// </summary>
	private void CreateTerrain(Transform trans, Vector3 leftPoint, Vector3 rightPoint, Vector3 sideVector, ref SegmentInformation si)
	{
		Transform _leftTrans = trans;
		Transform _rightTrans = trans;
		CreateTerrain(_leftTrans, _rightTrans, leftPoint, rightPoint, sideVector, ref si);
	}
	/// <summary>
	/// Three terrain vertices per side, as in the single-mesh version. The UV2s keep unscaled U
	/// values: 0.999, the offset and 0.001 on the left, and 0.001, the offset and 0.999 on the
	/// right.
	/// </summary>
	private void CreateTerrain(Transform leftTrans, Transform rightTrans, Vector3 leftPoint, Vector3 rightPoint, Vector3 sideVector, ref SegmentInformation si)
	{
		if(!UseTerrain)
		{
			return;
		}
		si.TerrainVerticesLeft.Add(ProperV3(leftPoint - (sideVector * terrainWidthLeft)) + leftTrans.up * terrainHeightLeft);
        si.TerrainVertexIndexLeft++;
		if(TerrainCopiesSidewalk)
		{
			si.TerrainUVsLeft.Add(new Vector2(0f, (float)_v_index));
		}
		else
			si.TerrainUVsLeft.Add(new Vector2(TerrainTextureScalingULeft - 0.001f, (float)_v_index));
		si.TerrainUV2sLeft.Add(new Vector2(0.999f, (float)_v_index));
        si.TerrainVerticesLeft.Add(ProperV3(leftPoint) + leftTrans.up * terrainHeightLeft);
        si.TerrainVertexIndexLeft++;
		if(TerrainCopiesSidewalk)
		{
			si.TerrainUVsLeft.Add(new Vector2(TerrainStart, (float)_v_index));
		}
		else
			si.TerrainUVsLeft.Add(new Vector2(TerrainTextureUVOffsetLeft * TerrainTextureScalingULeft, (float)_v_index));
		si.TerrainUV2sLeft.Add(new Vector2(TerrainTextureUVOffsetLeft, (float)_v_index));
        si.TerrainVerticesLeft.Add(ProperV3(leftPoint));
        si.TerrainVertexIndexLeft++;
		if(TerrainCopiesSidewalk)
		{
			si.TerrainUVsLeft.Add(new Vector2(TerrainStart, (float)_v_index));
		}
		else
			si.TerrainUVsLeft.Add(new Vector2(0.001f, (float)_v_index));
		si.TerrainUV2sLeft.Add(new Vector2(0.001f, (float)_v_index));
        si.TerrainVerticesRight.Add(ProperV3(rightPoint));
        si.TerrainVertexIndexRight++;
		if(TerrainCopiesSidewalk)
		{
			si.TerrainUVsRight.Add(new Vector2(1f - TerrainStart, (float)_v_index));
		}
		else
			si.TerrainUVsRight.Add(new Vector2(0.001f, (float)_v_index));
		si.TerrainUV2sRight.Add(new Vector2(0.001f, (float)_v_index));
        si.TerrainVerticesRight.Add(ProperV3(rightPoint) + rightTrans.up * terrainHeightRight);
        si.TerrainVertexIndexRight++;
		if(TerrainCopiesSidewalk)
		{
			si.TerrainUVsRight.Add(new Vector2(1f - TerrainStart, (float)_v_index));
		}
		else
			si.TerrainUVsRight.Add(new Vector2(TerrainTextureUVOffsetRight * TerrainTextureScalingURight, (float)_v_index));
		si.TerrainUV2sRight.Add(new Vector2(TerrainTextureUVOffsetRight, (float)_v_index));
        si.TerrainVerticesRight.Add(ProperV3(rightPoint + (sideVector * (terrainWidthRight))) + rightTrans.up * terrainHeightRight);
        si.TerrainVertexIndexRight++;
		if(TerrainCopiesSidewalk)
		{
			si.TerrainUVsRight.Add(new Vector2((1f), (float)_v_index));
		}
		else
			si.TerrainUVsRight.Add(new Vector2(TerrainTextureScalingURight - 0.001f, (float)_v_index));
		si.TerrainUV2sRight.Add(new Vector2(0.999f, (float)_v_index));
	}
	/// <summary>
	/// Per-segment road triangles; without a median it follows the single-mesh pattern. With a
	/// median each row holds 2(W + 1) vertices, left strip then right strip, so a vertex links to i
	/// + 2(W + 1) and the next one. The last vertex of each strip, where (i + 1) % (W + 1) == 0,
	/// starts nothing, which keeps quads off the median gap. With W = 1 this gives (0,4,5),
	/// (0,5,1), (2,6,7) and (2,7,3).
	/// </summary>
	private void CalculateRoadTriangles(SegmentInformation si)
	{
		si.RoadTriangles = UseMedian ? new int[6 * 2 * WidthSegments * (si.LengthSegments-1)] : new int[6 * WidthSegments * (si.LengthSegments-1)];
		int _t_number = 0;
		float _totalRoadLength = 0f;
		List<float> _newUVs = new List<float>();
		Vector3 _movingPoint = si.RoadVertices[0];
		for(int i = 0; i < si.RoadVertices.Count; i++)
		{
			if(UseMedian)
			{
				if(i%((WidthSegments+1)*2) == 0 && i != 0)
					_totalRoadLength += Vector3.Magnitude(si.RoadVertices[i]-si.RoadVertices[i-(WidthSegments+1)*2]);
			}
			else if(i%(WidthSegments+1) == 0 && i != 0)
				_totalRoadLength += Vector3.Magnitude(si.RoadVertices[i]-si.RoadVertices[i-(WidthSegments+1)]);
			_newUVs.Add(_totalRoadLength);
		}
		for(int j = 0; j < si.RoadUVs.Count; j++)
		{
			// UV V tiles a whole number of times, as the fraction times (int)(length /
			// RoadTextureScalingV), while UV2 keeps the plain 0..1 fraction.
			si.RoadUVs[j] = new Vector2(si.RoadUVs[j].x, _newUVs[j]/_totalRoadLength * (int)(_totalRoadLength/RoadTextureScalingV));
			si.RoadUV2s[j] = new Vector2(si.RoadUV2s[j].x, _newUVs[j]/_totalRoadLength);
		}
		for (int i = 0; i < si.RoadVertices.Count; i++)
		{
			if(UseMedian)
			{
				if((i+1)%(WidthSegments+1) != 0)
				{
					if(si.RoadTriangleIndex >= si.RoadTriangles.Length)
					{
						continue;
					}
					else
					{
						si.RoadTriangles[si.RoadTriangleIndex] = i;
						si.RoadTriangleIndex++;
						si.RoadTriangles[si.RoadTriangleIndex] = i + (WidthSegments + 1)*2;
						si.RoadTriangleIndex++;
						si.RoadTriangles[si.RoadTriangleIndex] = i + (WidthSegments + 1)*2 + 1;
						si.RoadTriangleIndex++;
						_t_number++;
						si.RoadTriangles[si.RoadTriangleIndex] = i;
						si.RoadTriangleIndex++;
						si.RoadTriangles[si.RoadTriangleIndex] = i + (WidthSegments + 1)*2 + 1;
						si.RoadTriangleIndex++;
						si.RoadTriangles[si.RoadTriangleIndex] = i + 1;
						si.RoadTriangleIndex++;
						_t_number++;
					}
				}
			}
			else if(i%(WidthSegments+1) < WidthSegments)
			{
				if(si.RoadTriangleIndex >= si.RoadTriangles.Length)
				{
					continue;
				}
				else
				{
					si.RoadTriangles[si.RoadTriangleIndex] = i;
					si.RoadTriangleIndex++;
					si.RoadTriangles[si.RoadTriangleIndex] = i + WidthSegments + 1;
					si.RoadTriangleIndex++;
					si.RoadTriangles[si.RoadTriangleIndex] = i + WidthSegments + 2;
					si.RoadTriangleIndex++;
					_t_number++;
					si.RoadTriangles[si.RoadTriangleIndex] = i;
					si.RoadTriangleIndex++;
					si.RoadTriangles[si.RoadTriangleIndex] = i + WidthSegments + 2;
					si.RoadTriangleIndex++;
					si.RoadTriangles[si.RoadTriangleIndex] = i + 1;
					si.RoadTriangleIndex++;
					_t_number++;
				}
			}
		}
	}
	/// <summary>
	/// Median triangles: four vertices per row make three quads (left side, top, right side), and
	/// each vertex except the fourth starts two triangles. For example, (0,4,5) and (0,5,1) form
	/// the left face of the first gap. V tiles by MedianTextureScalingV in the same way as the
	/// road.
	/// </summary>
	private void CalculateMedianTriangles(SegmentInformation si)
	{
		int _segments = 3;
		si.MedianTriangles = new int[6 * _segments * (si.LengthSegments-1)];
		float _totalRoadLength = 0f;
		List<float> _newUVs = new List<float>();
		List<Vector3> _movingPoints = new List<Vector3>();
		_movingPoints.Add(si.MedianVertices[0]);
		for(int i = 0; i < si.MedianUVs.Count; i++)
		{
			if(i%(_segments+1) == 0 && i != 0)
			{
				_totalRoadLength += Vector3.Magnitude(si.MedianVertices[i]-si.MedianVertices[i-_segments-1]);
				_movingPoints.Add(si.MedianVertices[i]);
			}
			_newUVs.Add(_totalRoadLength);
		}
		_movingPoints.Add(si.MedianVertices[si.MedianVertices.Count-3]);
		for(int i = 0; i < si.MedianUVs.Count; i++)
		{
			si.MedianUVs[i] = new Vector2(si.MedianUVs[i].x, _newUVs[i]/_totalRoadLength * (int)(_totalRoadLength/MedianTextureScalingV));
			si.MedianUV2s[i] = new Vector2(si.MedianUVs[i].x, _newUVs[i]/_totalRoadLength);
		}
		for (int i = 0; i < si.MedianVertices.Count; i++)
		{
			if(i%(_segments+1) < _segments)
			{
				if(si.MedianTriangleIndex >= si.MedianTriangles.Length)
				{
					continue;
				}
				else
				{
					si.MedianTriangles[si.MedianTriangleIndex] = i;
					si.MedianTriangleIndex++;
					si.MedianTriangles[si.MedianTriangleIndex] = i + _segments + 1;
					si.MedianTriangleIndex++;
					si.MedianTriangles[si.MedianTriangleIndex] = i + _segments + 2;
					si.MedianTriangleIndex++;
					si.MedianTriangles[si.MedianTriangleIndex] = i;
					si.MedianTriangleIndex++;
					si.MedianTriangles[si.MedianTriangleIndex] = i + _segments + 2;
					si.MedianTriangleIndex++;
					si.MedianTriangles[si.MedianTriangleIndex] = i + 1;
					si.MedianTriangleIndex++;
				}
			}
		}
	}
	/// <summary>
	/// Sidewalk triangles and UVs for one segment: three vertices per row make two quads, the top
	/// and the curb face. It also stores on ParentNode the length and points along each sidewalk's
	/// outer top edge.
	/// </summary>
	private void CalculateSidewalkTriangles(SegmentInformation si)
	{
		int _segmentsLeft = 2;
		//Left
		si.SidewalkTrianglesLeft = new int[6 * _segmentsLeft * (si.LengthSegments-1)];
		float _totalLeftLength = 0f;
		List<float> _newUVs = new List<float>();
		List<Vector3> _movingPoints = new List<Vector3>();
		_movingPoints.Add(si.SidewalkVerticesLeft[0]);
		// The left length is measured between the first vertices of successive rows, which on the
		// left side lie on the outer top edge.
		for(int i = 0; i < si.SidewalkUVsLeft.Count; i++)
		{
			if(i%(_segmentsLeft+1) == 0 && i != 0)
			{
				_totalLeftLength += Vector3.Magnitude(si.SidewalkVerticesLeft[i]-si.SidewalkVerticesLeft[i-_segmentsLeft-1]);
				_movingPoints.Add(si.SidewalkVerticesLeft[i]);
			}
			_newUVs.Add(_totalLeftLength);
		}
		_movingPoints.Add(si.SidewalkVerticesLeft[si.SidewalkVerticesLeft.Count-3]); // The end
		si.ParentNode.leftLength = _totalLeftLength;
		si.ParentNode.leftPoints = _movingPoints;
		for(int j = 0; j < si.SidewalkUVsLeft.Count; j++)
		{
			if(ShareRoadMaterial)
			{
				// With a shared material the sidewalk tiles at the road's rate so both stay in
				// step; otherwise it uses the sidewalk's own V scale.
				si.SidewalkUVsLeft[j] = new Vector2(si.SidewalkUVsLeft[j].x, _newUVs[j]/_totalLeftLength * (int)(_totalLeftLength/RoadTextureScalingV));
				si.SidewalkUV2sLeft[j] = new Vector2(si.SidewalkUVsLeft[j].x, _newUVs[j]/_totalLeftLength);
			}
			else
			{
				si.SidewalkUVsLeft[j] = new Vector2(si.SidewalkUVsLeft[j].x, _newUVs[j]/_totalLeftLength * (int)(_totalLeftLength/SidewalkTextureScalingVLeft));
				si.SidewalkUV2sLeft[j] = new Vector2(si.SidewalkUVsLeft[j].x, _newUVs[j]/_totalLeftLength);
			}
		}
		for(int i = 0; i < si.SidewalkVerticesLeft.Count; i++)
		{
			if(i%(_segmentsLeft+1) < _segmentsLeft)
			{
				if(si.SidewalkTriangleIndexLeft >= si.SidewalkTrianglesLeft.Length)
				{
					continue;
				}
				else
				{
					si.SidewalkTrianglesLeft[si.SidewalkTriangleIndexLeft] = i;
					si.SidewalkTriangleIndexLeft++;
					si.SidewalkTrianglesLeft[si.SidewalkTriangleIndexLeft] = i + (_segmentsLeft + 1);
					si.SidewalkTriangleIndexLeft++;
					si.SidewalkTrianglesLeft[si.SidewalkTriangleIndexLeft] = i + (_segmentsLeft + 2);
					si.SidewalkTriangleIndexLeft++;
					si.SidewalkTrianglesLeft[si.SidewalkTriangleIndexLeft] = i;
					si.SidewalkTriangleIndexLeft++;
					si.SidewalkTrianglesLeft[si.SidewalkTriangleIndexLeft] = i + (_segmentsLeft + 2);
					si.SidewalkTriangleIndexLeft++;
					si.SidewalkTrianglesLeft[si.SidewalkTriangleIndexLeft] = i + 1;
					si.SidewalkTriangleIndexLeft++;
				}
			}
		}
		
		
		int _segmentsRight = 2;
		//Right
		si.SidewalkTrianglesRight = new int[6 * _segmentsRight * (si.LengthSegments-1)];
		_totalLeftLength = 0f;
		float _totalRightLength = 0f;
		_newUVs = new List<float>();
		_movingPoints = new List<Vector3>();
		// On the right, the outer top vertex is third in each row (indices 2, 5, 8 ...), so
		// rightPoints starts at index 2 and rightLength adds steps from index 5 on. The V values
		// instead use distances between each row's road-edge vertex.
		_movingPoints.Add(si.SidewalkVerticesRight[2]);
		for(int i = 0; i < si.SidewalkUVsRight.Count; i++)
		{
			if(i%(_segmentsRight+1) == 0 && i != 0)
			{
				_totalLeftLength += Vector3.Magnitude(si.SidewalkVerticesRight[i]-si.SidewalkVerticesRight[i-_segmentsRight-1]);
			}
			if((i-2)%3 == 0 && i > 3)
			{
				_totalRightLength += Vector3.Magnitude(si.SidewalkVerticesRight[i]-si.SidewalkVerticesRight[i-_segmentsRight-1]);
				_movingPoints.Add(si.SidewalkVerticesRight[i]);
			}
			_newUVs.Add(_totalLeftLength);
		}
		si.ParentNode.rightLength = _totalRightLength;
		si.ParentNode.rightPoints = _movingPoints;
		for(int j = 0; j < si.SidewalkUVsRight.Count; j++)
		{
			if(ShareRoadMaterial)
			{
				si.SidewalkUVsRight[j] = new Vector2(si.SidewalkUVsRight[j].x, _newUVs[j]/_totalLeftLength * (int)(_totalLeftLength/RoadTextureScalingV));
				si.SidewalkUV2sRight[j] = new Vector2(si.SidewalkUVsRight[j].x, _newUVs[j]/_totalLeftLength);
			}
			else
			{
				si.SidewalkUVsRight[j] = new Vector2(si.SidewalkUVsRight[j].x, _newUVs[j]/_totalLeftLength * (int)(_totalLeftLength/SidewalkTextureScalingVRight));
				si.SidewalkUV2sRight[j] = new Vector2(si.SidewalkUVsRight[j].x, _newUVs[j]/_totalLeftLength);
			}
		}
		for(int i = 0; i < si.SidewalkVerticesRight.Count; i++)
		{
			if(i%(_segmentsRight+1) < _segmentsRight)
			{
				if(si.SidewalkTriangleIndexRight >= si.SidewalkTrianglesRight.Length)
				{
					continue;
				}
				else
				{
					si.SidewalkTrianglesRight[si.SidewalkTriangleIndexRight] = i;
					si.SidewalkTriangleIndexRight++;
					si.SidewalkTrianglesRight[si.SidewalkTriangleIndexRight] = i + (_segmentsRight + 1);
					si.SidewalkTriangleIndexRight++;
					si.SidewalkTrianglesRight[si.SidewalkTriangleIndexRight] = i + (_segmentsRight + 2);
					si.SidewalkTriangleIndexRight++;
					si.SidewalkTrianglesRight[si.SidewalkTriangleIndexRight] = i;
					si.SidewalkTriangleIndexRight++;
					si.SidewalkTrianglesRight[si.SidewalkTriangleIndexRight] = i + (_segmentsRight + 2);
					si.SidewalkTriangleIndexRight++;
					si.SidewalkTrianglesRight[si.SidewalkTriangleIndexRight] = i + 1;
					si.SidewalkTriangleIndexRight++;
				}
			}
		}
	}
	/// <summary>
	/// Terrain triangles and UVs for one segment, with the same three-vertex, two-quad rows as the
	/// sidewalks and V tiling by each side's terrain V scale; the right side reuses the count of
	/// two quads.
	/// </summary>
	private void CalculateTerrainTriangles(SegmentInformation si)
	{
		int _segmentsLeft = 2;
		//Left
		si.TerrainTrianglesLeft = new int[6 * _segmentsLeft * (si.LengthSegments-1)];
		float _totalLeftLength = 0f;
		List<float> _newUVs = new List<float>();
		for(int i = 0; i < si.TerrainUVsLeft.Count; i++)
		{
			if(i%(_segmentsLeft+1) == 0 && i != 0)
			{
				_totalLeftLength += Vector3.Magnitude(si.TerrainVerticesLeft[i]-si.TerrainVerticesLeft[i-_segmentsLeft-1]);
			}
			_newUVs.Add(_totalLeftLength);
		}
		for(int i = 0; i < si.TerrainUVsLeft.Count; i++)
		{
			si.TerrainUVsLeft[i] = new Vector2(si.TerrainUVsLeft[i].x, _newUVs[i]/_totalLeftLength * (int)(_totalLeftLength/TerrainTextureScalingVLeft));
			si.TerrainUV2sLeft[i] = new Vector2(si.TerrainUVsLeft[i].x, _newUVs[i]/_totalLeftLength);
		}
		for(int i = 0; i < si.TerrainVerticesLeft.Count; i++)
		{
			if(i%(_segmentsLeft+1) < _segmentsLeft)
			{
				if(si.TerrainTriangleIndexLeft >= si.TerrainTrianglesLeft.Length)
				{
					continue;
				}
				else
				{
					si.TerrainTrianglesLeft[si.TerrainTriangleIndexLeft] = i;
					si.TerrainTriangleIndexLeft++;
					si.TerrainTrianglesLeft[si.TerrainTriangleIndexLeft] = i + (_segmentsLeft + 1);
					si.TerrainTriangleIndexLeft++;
					si.TerrainTrianglesLeft[si.TerrainTriangleIndexLeft] = i + (_segmentsLeft + 2);
					si.TerrainTriangleIndexLeft++;
					si.TerrainTrianglesLeft[si.TerrainTriangleIndexLeft] = i;
					si.TerrainTriangleIndexLeft++;
					si.TerrainTrianglesLeft[si.TerrainTriangleIndexLeft] = i + (_segmentsLeft + 2);
					si.TerrainTriangleIndexLeft++;
					si.TerrainTrianglesLeft[si.TerrainTriangleIndexLeft] = i + 1;
					si.TerrainTriangleIndexLeft++;
				}
			}
		}
		
		// Right
		si.TerrainTrianglesRight = new int[6 * _segmentsLeft * (si.LengthSegments-1)];
		_totalLeftLength = 0f;

		_newUVs = new List<float>();
		for(int i = 0; i < si.TerrainUVsRight.Count; i++)
		{
			if(i%3 == 0 && i > 0)
			{
				_totalLeftLength += Vector3.Magnitude(si.TerrainVerticesRight[i]-si.TerrainVerticesRight[i-_segmentsLeft-1]);
			}
			_newUVs.Add(_totalLeftLength);
		}
		for(int i = 0; i < si.TerrainUVsRight.Count; i++)
		{
			si.TerrainUVsRight[i] = new Vector2(si.TerrainUVsRight[i].x, _newUVs[i]/_totalLeftLength * (int)(_totalLeftLength/TerrainTextureScalingVRight));
			si.TerrainUV2sRight[i] = new Vector2(si.TerrainUVsRight[i].x, _newUVs[i]/_totalLeftLength);
		}
		for(int i = 0; i < si.TerrainVerticesRight.Count; i++)
		{
			if(i%(_segmentsLeft+1) < _segmentsLeft)
			{
				if(si.TerrainTriangleIndexRight >= si.TerrainTrianglesRight.Length)
				{
					continue;
				}
				else
				{
					si.TerrainTrianglesRight[si.TerrainTriangleIndexRight] = i;
					si.TerrainTriangleIndexRight++;
					si.TerrainTrianglesRight[si.TerrainTriangleIndexRight] = i + (_segmentsLeft + 1);
					si.TerrainTriangleIndexRight++;
					si.TerrainTrianglesRight[si.TerrainTriangleIndexRight] = i + (_segmentsLeft + 2);
					si.TerrainTriangleIndexRight++;
					si.TerrainTrianglesRight[si.TerrainTriangleIndexRight] = i;
					si.TerrainTriangleIndexRight++;
					si.TerrainTrianglesRight[si.TerrainTriangleIndexRight] = i + (_segmentsLeft + 2);
					si.TerrainTriangleIndexRight++;
					si.TerrainTrianglesRight[si.TerrainTriangleIndexRight] = i + 1;
					si.TerrainTriangleIndexRight++;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Writes a segment's road buffers, including UV2, into the mesh that SetMaterials created,
	/// then recomputes normals and bounds.
	/// </summary>
	private void AssignTrianglesToRoad(SegmentInformation si)
	{
		MeshFilter _mf = si.Road.GetComponent<MeshFilter>();
		_mf.sharedMesh.vertices = si.RoadVertices.ToArray();
		_mf.sharedMesh.SetIndices(si.RoadTriangles, MeshTopology.Triangles, 0);
		_mf.sharedMesh.uv = si.RoadUVs.ToArray();
		_mf.sharedMesh.uv2 = si.RoadUV2s.ToArray();
		_mf.sharedMesh.RecalculateNormals();
		_mf.sharedMesh.RecalculateBounds();
	}
	private void AssignTrianglesToMedian(SegmentInformation si)
	{
		MeshFilter _mf = si.Median.GetComponent<MeshFilter>();
		_mf.sharedMesh.vertices = si.MedianVertices.ToArray();
		_mf.sharedMesh.SetIndices(si.MedianTriangles, MeshTopology.Triangles, 0);
		_mf.sharedMesh.uv = si.MedianUVs.ToArray();
		_mf.sharedMesh.uv2 = si.MedianUV2s.ToArray();
		_mf.sharedMesh.RecalculateNormals();
		_mf.sharedMesh.RecalculateBounds();
	}
	private void AssignTrianglesToSidewalkLeft(SegmentInformation si)
	{
		if(UseSidewalks)
		{
			MeshFilter _mf = si.SidewalkLeft.GetComponent<MeshFilter>();
			_mf.sharedMesh.vertices = si.SidewalkVerticesLeft.ToArray();
			_mf.sharedMesh.SetIndices(si.SidewalkTrianglesLeft, MeshTopology.Triangles, 0);
			_mf.sharedMesh.uv = si.SidewalkUVsLeft.ToArray();
			_mf.sharedMesh.RecalculateNormals();
			_mf.sharedMesh.RecalculateBounds();
		}
	}
	private void AssignTrianglesToSidewalkRight(SegmentInformation si)
	{
		if(UseSidewalks)
		{
			MeshFilter _mf = si.SidewalkRight.GetComponent<MeshFilter>();
			_mf.sharedMesh.vertices = si.SidewalkVerticesRight.ToArray();
			_mf.sharedMesh.SetIndices(si.SidewalkTrianglesRight, MeshTopology.Triangles, 0);
			_mf.sharedMesh.uv = si.SidewalkUVsRight.ToArray();
			_mf.sharedMesh.RecalculateNormals();
			_mf.sharedMesh.RecalculateBounds();
		}
	}
	private void AssignTrianglesToTerrainLeft(SegmentInformation si)
	{
		if(UseTerrain)
		{
			MeshFilter _mf = si.TerrainLeft.GetComponent<MeshFilter>();
			_mf.sharedMesh.vertices = si.TerrainVerticesLeft.ToArray();
			_mf.sharedMesh.SetIndices(si.TerrainTrianglesLeft, MeshTopology.Triangles, 0);
			_mf.sharedMesh.uv = si.TerrainUVsLeft.ToArray();
			_mf.sharedMesh.RecalculateNormals();
			_mf.sharedMesh.RecalculateBounds();
		}
	}
	private void AssignTrianglesToTerrainRight(SegmentInformation si)
	{
		if(UseTerrain)
		{
			MeshFilter _mf = si.TerrainRight.GetComponent<MeshFilter>();
			_mf.sharedMesh.vertices = si.TerrainVerticesRight.ToArray();
			_mf.sharedMesh.SetIndices(si.TerrainTrianglesRight, MeshTopology.Triangles, 0);
			_mf.sharedMesh.uv = si.TerrainUVsRight.ToArray();
			_mf.sharedMesh.RecalculateNormals();
			_mf.sharedMesh.RecalculateBounds();
		}
	}
	
	/// <summary>
	/// Depth-first search below parent for a child named childName. Each child is tested and then
	/// searched before the next sibling, and once a match is found the remaining iterations do
	/// nothing. parent itself is not tested, and the method returns null if nothing matches.
	/// </summary>
	public GameObject FindGameObjectExactMatch(GameObject parent, string childName)
    {
		GameObject _ret = null;
		for (int i = 0; i < parent.transform.childCount; i ++)
		{
			if (_ret != null)
				continue;
			if(parent.transform.GetChild(i).name == childName)
	           	_ret = parent.transform.GetChild(i).gameObject;
			else
				_ret = FindGameObjectExactMatch(parent.transform.GetChild(i).gameObject, childName);
		}
		return (_ret);
    }

	/// <summary>
	/// In play mode the road is stripped down. In the editor, _currentRoadId is raised to one past
	/// the highest node id, so ids 0, 3 and 7 with a stored 5 give 8, and new nodes do not reuse a
	/// loaded id.
	/// </summary>
	void Awake()
	{
		if(Application.isPlaying)
		{
			StripAll();
		}
		else
		{
			if(_nodes != null)
			{
				foreach(RoadNode n in _nodes)
				{
					if(n != null)
					{
						if(n.id >= _currentRoadId)
							_currentRoadId = n.id+1;
					}
				}
			}
		}
	}
	/// <summary>
	/// Outside play mode, each Update call removes parentless objects tagged "Segments".
	/// </summary>
	void Update()
	{
		if(!Application.isPlaying)
			DestroyRogueSegments();
	}
	
	public void UpdateRoad()
	{
		if(SplitMeshes)
			CreateMeshes();
		else
			UpdateMesh();
	}
	
	/// <summary>
	/// Sum of segmentLength over all nodes, as CreateMeshes last measured them, and 0 for fewer
	/// than two nodes. Each value is as current as the last split-mesh build of that node.
	/// </summary>
	public float GetRoadLength()
	{
		if(_nodes == null)
			return 0f;
		if(_nodes.Length < 2)
		{
			return 0;
		}
		else
		{
			float _ret = 0f;
			foreach(RoadNode rn in _nodes)
				_ret += rn.segmentLength;
			return _ret;
		}
	}
	
	/// <summary>
	/// Copies the default sizes and feature switches into the RoadGeneralSettings component;
	/// SidewalkStart and SidewalkEnd are saved as SidewalkUStart and SidewalkUEnd.
	/// </summary>
	public void SaveGeneralSettings()
	{
		if(_generalSettings != null)
		{
			RoadGeneralSettings _rgs = _generalSettings.GetComponent<RoadGeneralSettings>();
			if(_rgs != null)
			{
				_rgs.DefaultRoadWidth = DefaultRoadWidth;
				
				_rgs.UseMedian = UseMedian;
				_rgs.DefaultMedianWidth = DefaultMedianWidth;
				_rgs.DefaultMedianHeight = DefaultMedianHeight;
				
				_rgs.UseSidewalks = UseSidewalks;
				_rgs.DefaultSidewalkWidth = DefaultSidewalkWidth;
				_rgs.DefaultSidewalkHeight = DefaultSidewalkHeight;
				_rgs.DefaultSidewalkAngle = DefaultSidewalkAngle;
				
				_rgs.UseTerrain = UseTerrain;
				_rgs.ShareRoadMaterial = ShareRoadMaterial;
				_rgs.SidewalkUStart = SidewalkStart;
				_rgs.SidewalkUEnd = SidewalkEnd;
				_rgs.DefaultTerrainWidth = DefaultTerrainWidth;
				_rgs.DefaultTerrainHeight = DefaultTerrainHeight;
				_rgs.DefaultTerrainAngle = DefaultTerrainAngle;
				
			}
		}
	}
	/// <summary>
	/// Loads the defaults back, then overwrites every node's median, sidewalk and terrain sizes and
	/// angles with them, leaving road width and tangents as they are. It then marks all nodes dirty
	/// and rebuilds.
	/// </summary>
	public void LoadGeneralSettings()
	{
		if(_generalSettings != null)
		{
			RoadGeneralSettings _rgs = _generalSettings.GetComponent<RoadGeneralSettings>();
			if(_rgs != null)
			{
				DefaultRoadWidth = _rgs.DefaultRoadWidth;
				
				UseMedian = _rgs.UseMedian;
				DefaultMedianWidth = _rgs.DefaultMedianWidth;
				DefaultMedianHeight = _rgs.DefaultMedianHeight;
				
				UseSidewalks = _rgs.UseSidewalks;
				DefaultSidewalkWidth = _rgs.DefaultSidewalkWidth;
				DefaultSidewalkHeight = _rgs.DefaultSidewalkHeight;
				DefaultSidewalkAngle = _rgs.DefaultSidewalkAngle;
				
				UseTerrain = _rgs.UseTerrain;
				DefaultTerrainWidth = _rgs.DefaultTerrainWidth;
				DefaultTerrainHeight = _rgs.DefaultTerrainHeight;
				DefaultTerrainAngle = _rgs.DefaultTerrainAngle;
				
				ShareRoadMaterial = _rgs.ShareRoadMaterial;
				SidewalkStart = _rgs.SidewalkUStart;
				SidewalkEnd = _rgs.SidewalkUEnd;
				
				if(_nodes == null)
					return;
				if(_nodes.Length == 0)
					return;
				foreach(RoadNode r in _nodes)
				{
					r.IsDirty = true;
					r.MedianWidth = DefaultMedianWidth;
					r.MedianHeight = DefaultMedianHeight;
					r.SidewalkWidthLeft = DefaultSidewalkWidth;
					r.SidewalkHeightLeft = DefaultSidewalkHeight;
					r.SidewalkAngleLeft = DefaultSidewalkAngle;
					r.TerrainWidthLeft = DefaultTerrainWidth;
					r.TerrainHeightLeft = DefaultTerrainHeight;
					r.TerrainAngleLeft = DefaultTerrainAngle;
					r.SidewalkWidthRight = DefaultSidewalkWidth;
					r.SidewalkHeightRight = DefaultSidewalkHeight;
					r.SidewalkAngleRight = DefaultSidewalkAngle;
					r.TerrainWidthRight = DefaultTerrainWidth;
					r.TerrainHeightRight = DefaultTerrainHeight;
					r.TerrainAngleRight = DefaultTerrainAngle;
				}
				CreateMeshes();
			}
		}
	}
	/// <summary>
	/// Copies texture scaling, material references and physic material references into the
	/// RoadArtSettings component.
	/// </summary>
	public void SaveArtSettings()
	{
		if(_artSettings != null)
		{
			RoadArtSettings _ras = _artSettings.GetComponent<RoadArtSettings>();
			if(_ras != null)
			{
				_ras.RoadTextureScalingU = RoadTextureScalingU;
				_ras.RoadTextureScalingV = RoadTextureScalingV;
				
				_ras.MedianTextureScalingU = MedianTextureScalingU;
				_ras.MedianTextureScalingV = MedianTextureScalingV;
				
				_ras.SidewalkTextureScalingULeft = SidewalkTextureScalingULeft;
				_ras.SidewalkTextureScalingVLeft = SidewalkTextureScalingVLeft;
				_ras.SidewalkTextureUVOffsetLeft = SidewalkTextureUVOffsetLeft;
				_ras.SidewalkTextureScalingURight = SidewalkTextureScalingURight;
				_ras.SidewalkTextureScalingVRight = SidewalkTextureScalingVRight;
				_ras.SidewalkTextureUVOffsetRight = SidewalkTextureUVOffsetRight;
				
				_ras.TerrainTextureScalingULeft = TerrainTextureScalingULeft;
				_ras.TerrainTextureScalingVLeft = TerrainTextureScalingVLeft;
				_ras.TerrainTextureUVOffsetLeft = TerrainTextureUVOffsetLeft;
				_ras.TerrainTextureScalingURight = TerrainTextureScalingURight;
				_ras.TerrainTextureScalingVRight = TerrainTextureScalingVRight;
				_ras.TerrainTextureUVOffsetRight = TerrainTextureUVOffsetRight;
				
				// Materials
				_ras._roadMaterial = _roadMaterial;
				_ras._sidewalkMaterialLeft = _sidewalkMaterialLeft;
				_ras._sidewalkMaterialRight = _sidewalkMaterialRight;
				_ras._terrainMaterialLeft = _terrainMaterialLeft;
				_ras._terrainMaterialRight = _terrainMaterialRight;
	
				_ras._roadPhysicMaterial = _roadPhysicMaterial;
				_ras._sidewalkPhysicMaterialLeft = _sidewalkPhysicMaterialLeft;
				_ras._sidewalkPhysicMaterialRight = _sidewalkPhysicMaterialRight;
				_ras._terrainPhysicMaterialLeft = _terrainPhysicMaterialLeft;
				_ras._terrainPhysicMaterialRight = _terrainPhysicMaterialRight;
			}
		}
	}
	/// <summary>
	/// Loads the art settings back and rebuilds every node through UpdateAll, so the new tiling and
	/// materials reach the meshes.
	/// </summary>
	public void LoadArtSettings()
	{
		if(_artSettings != null)
		{
			RoadArtSettings _ras = _artSettings.GetComponent<RoadArtSettings>();
			if(_ras != null)
			{
				RoadTextureScalingU = _ras.RoadTextureScalingU;
				RoadTextureScalingV = _ras.RoadTextureScalingV;
		
				MedianTextureScalingU = _ras.MedianTextureScalingU;
				MedianTextureScalingV = _ras.MedianTextureScalingV;
		
				SidewalkTextureScalingULeft = _ras.SidewalkTextureScalingULeft;
				SidewalkTextureScalingVLeft = _ras.SidewalkTextureScalingVLeft;
				SidewalkTextureUVOffsetLeft = _ras.SidewalkTextureUVOffsetLeft;
				SidewalkTextureScalingURight = _ras.SidewalkTextureScalingURight;
				SidewalkTextureScalingVRight = _ras.SidewalkTextureScalingVRight;
				SidewalkTextureUVOffsetRight = _ras.SidewalkTextureUVOffsetRight;
	
				TerrainTextureScalingULeft = _ras.TerrainTextureScalingULeft;
				TerrainTextureScalingVLeft = _ras.TerrainTextureScalingVLeft;
				TerrainTextureUVOffsetLeft = _ras.TerrainTextureUVOffsetLeft;
				TerrainTextureScalingURight = _ras.TerrainTextureScalingURight;
				TerrainTextureScalingVRight = _ras.TerrainTextureScalingVRight;
				TerrainTextureUVOffsetRight = _ras.TerrainTextureUVOffsetRight;
				
				// Materials
				_roadMaterial = _ras._roadMaterial;
				_sidewalkMaterialLeft = _ras._sidewalkMaterialLeft;
				_sidewalkMaterialRight = _ras._sidewalkMaterialRight;
				_terrainMaterialLeft = _ras._terrainMaterialLeft;
				_terrainMaterialRight = _ras._terrainMaterialRight;
				
				// Physic Materials
				_roadPhysicMaterial = _ras._roadPhysicMaterial;
				_sidewalkPhysicMaterialLeft = _ras._sidewalkPhysicMaterialLeft;
				_sidewalkPhysicMaterialRight = _ras._sidewalkPhysicMaterialRight;
				_terrainPhysicMaterialLeft = _ras._terrainPhysicMaterialLeft;
				_terrainPhysicMaterialRight = _ras._terrainPhysicMaterialRight;
				
				UpdateAll();
			}
		}
	}
}
