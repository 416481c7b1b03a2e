/*
 * Renders soft shadow textures for up to two target objects, a player slot and an AI slot held in
 * the static Targets array, and publishes them as global shader properties. Instance creates the
 * single manager and caches shader property IDs. Init allocates the shadow map and the blur
 * textures for the chosen quality and reads light positions from ShadowManagerData, and
 * SceneLoaded then builds a quadtree from those positions, so it must follow Init. Each Render
 * call gathers lights near each target, fades tracked light slots in and out, and renders every
 * shadow slot from either a key light or a tracked light. Each result is blurred twice through a
 * scratch texture and exposed with its view-projection matrix and strength.
 */
using System.Collections.Generic;
using UnityEngine;


namespace SOLTALIX.Rendering
{
	[ExecuteInEditMode]
	public class ShadowManager : MonoBehaviour
	{
		/// <summary>
		/// The values are cast to int to index _TextureSizes and _ShadowTextureSizes, so Low picks
		/// the first entry and High the second. Init skips allocation for Off, so -1 is never used
		/// as an index.
		/// </summary>
		public enum eSHADOW_QUALITY
		{
			Off = -1,
			Low = 0,
			High = 1,
		}

		/// <summary>
		/// These are bit flags: PLAYER_AND_AI equals PLAYER | AI, and Render tests each bit
		/// separately with &amp;.
		/// </summary>
		public enum eSHADOW_TARGETS
		{
			PLAYER = 1,
			AI = 2,
			PLAYER_AND_AI = 3,
		}

		/// <summary>
		/// Requested settings for Init, which compares them against the current Quality and
		/// NumShadows to decide whether to rebuild textures.
		/// </summary>
		public class Config
		{
			public eSHADOW_QUALITY Quality = eSHADOW_QUALITY.High;
			public int NumShadows = 1;
		}

		/// <summary>
		/// A per-target shadow slot: a null position marks the slot as free, and amount is its
		/// current fade weight.
		/// </summary>
		private class TrackingLight
		{
			public Vector3? position;
			public float amount;
		}

		private class ShadowLightsPartition
		{
			/// <summary>
			/// Partitions light positions on x and z only; subdividing keeps the full y size. A
			/// node stores up to MAX_CAPACITY points, and once it has children all of its points
			/// live in the children.
			/// </summary>
			public class QuadTree
			{
				private static int MAX_CAPACITY = 5;

				private QuadTree _NorthWest;
				private QuadTree _NorthEast;
				private QuadTree _SouthWest;
				private QuadTree _SouthEast;
				private int _NumLights;
				private Bounds boundary;
				private Vector3[] _LightPositions = new Vector3[MAX_CAPACITY];

				public QuadTree(Bounds bounds)
				{
					boundary = bounds;
				}

				private QuadTree()
				{
				}

				/// <summary>
				/// Prunes nodes whose bounds miss the range, then adds this node's qualifying
				/// points and recurses into all four children. Points are not tested against the
				/// range itself, so callers get every raised light from intersecting nodes.
				/// </summary>
				public void Query(Vector3 position, Bounds range, ref List<Vector3> queryList)
				{
					if(!boundary.Intersects(range))
					{
						return;
					}
					for(int i = 0; i < _NumLights; ++i)
					{
						// Only lights strictly above the query point are returned; for example, a
						// light at y=5 passes for a target at y=3, but one at y=3 does not.
						if(_LightPositions[i].y - position.y > 0f)
						{
							queryList.Add(_LightPositions[i]);
						}
					}
					if(_NorthWest == null)
					{
						return;
					}
					_NorthWest.Query(position, range, ref queryList);
					_NorthEast.Query(position, range, ref queryList);
					_SouthWest.Query(position, range, ref queryList);
					_SouthEast.Query(position, range, ref queryList);
				}

				/// <summary>
				/// Returns false for points outside this node. A leaf with room stores the point; a
				/// full leaf first subdivides and pushes its points down. Children are then tried
				/// in NW, NE, SW, SE order, so a point on a shared edge goes to the first child
				/// whose bounds contain it.
				/// </summary>
				public bool Insert(Vector3 position)
				{
					if(!boundary.Contains(position))
					{
						return false;
					}
					// The child check matters because _Subdivide resets _NumLights to 0; without
					// it, a split node would start storing points again.
					if(_NumLights < MAX_CAPACITY && _NorthWest == null)
					{
						_LightPositions[_NumLights++] = position;
						return true;
					}
					if(_NorthWest == null)
					{
						_Subdivide();
					}
					if(_NorthWest.Insert(position))
					{
						return true;
					}
					if(_NorthEast.Insert(position))
					{
						return true;
					}
					if(_SouthWest.Insert(position))
					{
						return true;
					}
					if(_SouthEast.Insert(position))
					{
						return true;
					}
					EB.Debug.LogWarning("ShadowLight (" + position.ToString() + ") unable to add to partition");
					return false;
				}

				/// <summary>
				/// Halves x and z and offsets each child center by a quarter of the parent size.
				/// For example, center (0,0,0) and size (100,10,100) give children of size
				/// (50,10,50), with the NE child centered at (25,0,25).
				/// </summary>
				private void _Subdivide()
				{
					Vector3 center = boundary.center;
					Vector3 halfSize = boundary.size;
					halfSize.x *= 0.5f;
					halfSize.z *= 0.5f;
					Vector3 northEastCenter = new Vector3(center.x + halfSize.x * 0.5f, center.y, center.z + halfSize.z * 0.5f);
					Vector3 northWestCenter = new Vector3(center.x - halfSize.x * 0.5f, center.y, center.z + halfSize.z * 0.5f);
					Vector3 southEastCenter = new Vector3(center.x + halfSize.x * 0.5f, center.y, center.z - halfSize.z * 0.5f);
					Vector3 southWestCenter = new Vector3(center.x - halfSize.x * 0.5f, center.y, center.z - halfSize.z * 0.5f);
					_NorthWest = new QuadTree(new Bounds(northWestCenter, halfSize));
					_NorthEast = new QuadTree(new Bounds(northEastCenter, halfSize));
					_SouthWest = new QuadTree(new Bounds(southWestCenter, halfSize));
					_SouthEast = new QuadTree(new Bounds(southEastCenter, halfSize));
					// Moves the stored points into the new children, and then empties this node.
					for(int i = 0; i < _NumLights; ++i)
					{
						Vector3 lightPosition = _LightPositions[i];
						if(_NorthWest.Insert(lightPosition))
						{
							continue;
						}
						if(_NorthEast.Insert(lightPosition))
						{
							continue;
						}
						if(_SouthWest.Insert(lightPosition))
						{
							continue;
						}
						_SouthEast.Insert(lightPosition);
					}
					_NumLights = 0;
				}
			}

			private QuadTree _Root;
			private List<Vector3> _QueryList;

			/// <summary>
			/// A null light array leaves an empty tree. The query list is reused on every gather to
			/// avoid reallocating it.
			/// </summary>
			public ShadowLightsPartition(Bounds sceneBounds, Vector3[] shadowLights)
			{
				_Root = new QuadTree(sceneBounds);
				_QueryList = new List<Vector3>(100);
				if(shadowLights != null)
				{
					for(int i = 0; i < shadowLights.Length; ++i)
					{
						_Root.Insert(shadowLights[i]);
					}
				}
			}

			private ShadowLightsPartition()
			{
			}

			/// <summary>
			/// Bounds takes a full size, so the search box is size wide in x and z, which is size/2
			/// on each side, and zero tall. Each call writes a new array into lights, sorted
			/// nearest first.
			/// </summary>
			public void GatherClosestLights(Vector3 position, float size, out Vector3[] lights)
			{
				Vector3 extents;
				extents.x = extents.z = size;
				extents.y = 0f;
				Bounds range = new Bounds(position, extents);
				_QueryList.Clear();
				_Root.Query(position, range, ref _QueryList);
				lights = _QueryList.ToArray();
				if(lights != null)
				{
					System.Array.Sort<Vector3>(lights, (x, y) =>
					{
						// Compares squared distances, which keeps the same order as real distances
						// without computing square roots.
						float difference = (x - position).sqrMagnitude - (y - position).sqrMagnitude;
						return difference < 0f ? -1 : (difference == 0f ? 0 : 1);
					});
				}
			}

			public void Insert(Vector3 light_position)
			{
				_Root.Insert(light_position);
			}
		}

		/// <summary>
		/// Slot 0 holds the player and slot 1 holds the AI, as SetTargetObject assigns them. The
		/// array is static and shared by every caller.
		/// </summary>
		public static GameObject[] Targets = new GameObject[2];

		private Config _Config;
		private Shader _ProxyAIDepthShader;
		private Shader _ProxyPlayerDepthShader;
		public string ReplacementTag;
		public int CullingMask;
		private bool _IsOrthoGraphic;
		public float _ShadowKeyLightAmount;
		private bool _Setup;
		private RenderTexture _ScratchTexture;
		public RenderTexture[] _ShadowTextures;
		public EBShadowMap _ShadowMap;
		private Vector3[] _ShadowLights;
		private ShadowLightsPartition _ShadowLightsPartition;
		private static ShadowManager _this;
		private string[] _TextureNames = new string[] { "_ShadowMap0", "_ShadowMap1" };
		private string[] _VPMatrixNames = new string[] { "_ShadowMapVP0", "_ShadowMapVP1" };
		private string[] _ExponentialFactorNames = new string[] { "_ExponentialFactor0", "_ExponentialFactor1" };
		private string _ShadowColorName = "_ShadowColor";
		private string _ShadowZBufferParams = "_ShadowNearFar";
		/// <summary>
		/// Cached IDs for the shader property names; they stay -1 until InitBase runs, which
		/// Instance does when it creates the manager.
		/// </summary>
		private int[] _TextureProperties = new int[] { -1, -1 };
		private int[] _VPMatrixProperties = new int[] { -1, -1 };
		private int[] _ExponentialFactorProperty = new int[] { -1, -1 };
		private int _ShadowColorProperty = -1;
		private int _ShadowZBufferProperty = -1;
		private string _ProxyAIDepthName = "Hidden/Vehicle/ProxyAIDepthReplacement";
		private string _ProxyPlayerDepthName = "Hidden/Vehicle/ProxyPlayerDepthReplacement";
		private Shader[] _DepthShaders = new Shader[2];
		/// <summary>
		/// The nearest-first candidate lights from the latest gather, one array per Targets slot.
		/// </summary>
		private Vector3[][] _TargetLights = new Vector3[2][];
		/// <summary>
		/// Fade slots per Targets index, each NumShadows long, allocated by Init.
		/// </summary>
		private TrackingLight[][] _ActiveLights = new TrackingLight[2][];
		private float _ExponentialFactor = 50f;
		private float _DistanceFallOffStart = 15f;
		private float _DistanceFallOffEnd = 20f;
		private float _AngleFallOff = 0.3f;
		private float _NearClipPlane = 2.5f;
		private float _FarClipPlane = 40f;
		private float _OrthographicSize = 4f;
		private float _FieldOfView = 35f;
		private eSHADOW_TARGETS _ShadowTargets = eSHADOW_TARGETS.PLAYER;
		/// <summary>
		/// Maps a shadow slot (taken modulo 2) to a Targets index. SetShadowParams fills it, and
		/// the default {0,0} makes both slots use the player.
		/// </summary>
		private int[] _ShadowTargetIndices = new int[2];
		public Color _ShadowColor = new Color(0f, 0f, 0f, 0.5f);
		public Vector3 _ShadowLightOffset = new Vector3(0f, 0f, 0f);
		public Vector3 _ShadowKeyLightDirection = Vector3.zero;
		public float _ShadowKeyLightSoftness = 0.85f;
		private float _ShadowFadeThreshold = 0.05f;
		public float _ShadowFOVScalar = 90f;
		/// <summary>
		/// Shadow map render sizes, indexed by quality.
		/// </summary>
		private int[][] _TextureSizes = new int[][] { new int[] { 128, 128 }, new int[] { 256, 256 } };
		/// <summary>
		/// Sizes of the blurred output textures, indexed by quality and half the render size.
		/// </summary>
		private int[][] _ShadowTextureSizes = new int[][] { new int[] { 64, 64 }, new int[] { 128, 128 } };

		public eSHADOW_QUALITY Quality { get; private set; }

		public int NumShadows { get; private set; }

		/// <summary>
		/// On first access, this destroys any object already named "ShadowManager", creates a fresh
		/// one with this component, caches the property IDs, and keeps the object across scene
		/// loads.
		/// </summary>
		public static ShadowManager Instance
		{
			get
			{
				if(_this == null)
				{
					GameObject managerObject = GameObject.Find("ShadowManager");
					if(managerObject != null)
					{
						Object.Destroy(managerObject);
					}
					managerObject = new GameObject("ShadowManager");
					_this = managerObject.AddComponent<ShadowManager>();
					_this.InitBase();
					Object.DontDestroyOnLoad(managerObject);
				}
				return _this;
			}
		}

		/// <summary>
		/// Uses the positions that the last FindShadowLights call (from Init) stored. If those
		/// positions are null, Render skips light gathering entirely.
		/// </summary>
		public void SceneLoaded(Bounds sceneBounds)
		{
			_ShadowLightsPartition = new ShadowLightsPartition(sceneBounds, _ShadowLights);
		}

		public static void ClearTargetObjects()
		{
			for(int i = 0; i < Targets.Length; ++i)
			{
				Targets[i] = null;
			}
		}

		public static void SetTargetObject(bool isAI, GameObject target)
		{
			if(isAI)
			{
				Targets[1] = target;
			}
			else
			{
				Targets[0] = target;
			}
		}

		public void SetShadowColor(Color shadowColor)
		{
			_ShadowColor = shadowColor;
			Shader.SetGlobalColor(_ShadowColorProperty, _ShadowColor);
		}

		public void SetShadowOffset(Vector3 shadowOffset)
		{
			_ShadowLightOffset = shadowOffset;
		}

		public void SetKeyLightStrength(float keyLightAmount)
		{
			_ShadowKeyLightAmount = keyLightAmount;
		}

		public void SetKeyLightDirection(Vector3 keyLightDirection)
		{
			_ShadowKeyLightDirection = keyLightDirection;
		}

		/// <summary>
		/// Chooses which targets get shadows and which depth shader each shadow slot uses. With
		/// PLAYER_AND_AI, slot 0 uses the player and the player shader, and slot 1 uses the AI and
		/// the AI shader. The shaders come from InitBase.
		/// </summary>
		public void SetShadowParams(eSHADOW_TARGETS shadowTargets, float exponentialFactor)
		{
			_ExponentialFactor = exponentialFactor;
			_ShadowTargets = shadowTargets;
			switch(_ShadowTargets)
			{
				case eSHADOW_TARGETS.AI:
					_ShadowTargetIndices[0] = _ShadowTargetIndices[1] = 1;
					_DepthShaders[0] = _DepthShaders[1] = _ProxyAIDepthShader;
					break;
				case eSHADOW_TARGETS.PLAYER_AND_AI:
					_ShadowTargetIndices[0] = 0;
					_ShadowTargetIndices[1] = 1;
					_DepthShaders[0] = _ProxyPlayerDepthShader;
					_DepthShaders[1] = _ProxyAIDepthShader;
					break;
				case eSHADOW_TARGETS.PLAYER:
				default:
					_ShadowTargetIndices[0] = _ShadowTargetIndices[1] = 0;
					_DepthShaders[0] = _DepthShaders[1] = _ProxyPlayerDepthShader;
					break;
			}
		}

		public void SetShadowFadeParams(float distanceFallOffStart, float distanceFallOffEnd)
		{
			_DistanceFallOffStart = distanceFallOffStart;
			_DistanceFallOffEnd = distanceFallOffEnd;
		}

		/// <summary>
		/// The z-buffer vector is pushed only when near or far differs from the camera's current
		/// values. For near 2.5 and far 40, the values are x=-15, y=16, z=-0.375 and w=0.4.
		/// orthoSize goes only to the camera; _OrthographicSize, which the key light and Init use,
		/// keeps its value.
		/// </summary>
		public void SetShadowCameraParams(float nearClipPlane, float farClipPlane, float fov, float orthoSize, bool isOrthoGraphic)
		{
			_NearClipPlane = nearClipPlane;
			_FarClipPlane = farClipPlane;
			_FieldOfView = fov;
			_IsOrthoGraphic = isOrthoGraphic;
			if(_ShadowMap && _ShadowMap.ShadowCamera)
			{
				if(_ShadowMap.ShadowCamera.nearClipPlane != nearClipPlane || _ShadowMap.ShadowCamera.farClipPlane != farClipPlane)
				{
					float x = 1f - farClipPlane / nearClipPlane;
					float y = farClipPlane / nearClipPlane;
					Shader.SetGlobalVector(_ShadowZBufferProperty, new Vector4(x, y, x / farClipPlane, y / farClipPlane));
				}
				_ShadowMap.ShadowCamera.nearClipPlane = nearClipPlane;
				_ShadowMap.ShadowCamera.farClipPlane = farClipPlane;
				_ShadowMap.ShadowCamera.fieldOfView = fov;
				_ShadowMap.ShadowCamera.orthographicSize = orthoSize;
				_ShadowMap.ShadowCamera.orthographic = isOrthoGraphic;
			}
		}

		/// <summary>
		/// Builds the culling mask from the "proxy" layer, loads both depth shaders by name, and
		/// caches every shader property ID.
		/// </summary>
		private void InitBase()
		{
			CullingMask = 1 << LayerMask.NameToLayer("proxy");
			ReplacementTag = "FENNEBEXType";
			_ProxyAIDepthShader = Shader.Find(_ProxyAIDepthName);
			_ProxyPlayerDepthShader = Shader.Find(_ProxyPlayerDepthName);
			for(int i = 0; i < _TextureProperties.Length; ++i)
			{
				_TextureProperties[i] = Shader.PropertyToID(_TextureNames[i]);
			}
			for(int i = 0; i < _VPMatrixProperties.Length; ++i)
			{
				_VPMatrixProperties[i] = Shader.PropertyToID(_VPMatrixNames[i]);
			}
			for(int i = 0; i < _ExponentialFactorProperty.Length; ++i)
			{
				_ExponentialFactorProperty[i] = Shader.PropertyToID(_ExponentialFactorNames[i]);
			}
			_ShadowColorProperty = Shader.PropertyToID(_ShadowColorName);
			_ShadowZBufferProperty = Shader.PropertyToID(_ShadowZBufferParams);
		}

		/// <summary>
		/// Finds the data object by name and creates it only when gathering. With gathering off and
		/// no data object, _ShadowLights stays null.
		/// </summary>
		private void FindShadowLights(bool gatherShadowLights)
		{
			_ShadowLights = null;
			GameObject dataObject = GameObject.Find("ShadowManagerData");
			ShadowManagerData data = null;
			if(!dataObject)
			{
				if(gatherShadowLights)
				{
					data = new GameObject("ShadowManagerData", typeof(ShadowManagerData)).GetComponent<ShadowManagerData>();
				}
			}
			else
			{
				data = dataObject.GetComponent<ShadowManagerData>();
			}
			if(data)
			{
				if(gatherShadowLights)
				{
					data.GatherShadowLights();
				}
				_ShadowLights = data.ShadowLights;
			}
		}

		/// <summary>
		/// Runs only once. It starts at Off with zero shadows, so the first Init with a non-Off
		/// config always allocates. The shadow map object is hidden and survives scene loads.
		/// </summary>
		private void Setup()
		{
			if(_Setup)
			{
				return;
			}
			Quality = eSHADOW_QUALITY.Off;
			NumShadows = 0;
			GameObject shadowMapObject = new GameObject("Shadow Map");
			_ShadowMap = shadowMapObject.AddComponent<EBShadowMap>();
			shadowMapObject.hideFlags = HideFlags.HideAndDontSave;
			Object.DontDestroyOnLoad(shadowMapObject);
			_Setup = true;
		}

		/// <summary>
		/// Does nothing beyond refreshing lights when the config matches the current state.
		/// Otherwise it tears down existing textures and allocates new ones for the requested
		/// quality and count.
		/// </summary>
		public void Init(Config config)
		{
			Setup();
			_Config = config;
			if(_Config.Quality == Quality && _Config.NumShadows == NumShadows)
			{
				EB.Debug.Log("ShadowManager: No quality or shadow count change " + Quality + "," + NumShadows);
				// Even without a rebuild, this reloads light positions, for example for a newly
				// loaded scene.
				FindShadowLights(false);
				return;
			}
			if(Quality != eSHADOW_QUALITY.Off)
			{
				EB.Debug.Log("ShadowManager: DeInit " + Quality);
				DeInit();
			}
			if(_Config.Quality != eSHADOW_QUALITY.Off && _Config.NumShadows > 0)
			{
				if(!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32))
				{
					EB.Debug.Log("ShadowManager: DeInit ARGB32 is not supported");
					DeInit();
					return;
				}
				Quality = _Config.Quality;
				NumShadows = _Config.NumShadows;
				EB.Debug.Log("ShadowManager::Init with " + _Config.NumShadows + " shadows");
				FindShadowLights(false);

				EBShadowMap.Config shadowMapConfig = new EBShadowMap.Config();
				// Low renders the shadow map at 128 and High at 256.
				shadowMapConfig.ShadowSize = _TextureSizes[(int)_Config.Quality];
				shadowMapConfig.ShadowFormat = RenderTextureFormat.ARGB32;
				shadowMapConfig.ShadowDepthShader = "FENNEBEX/Effects/DepthReplacement";
				shadowMapConfig.ReplacementTag = ReplacementTag;
				shadowMapConfig.CullingMask = CullingMask;
				shadowMapConfig.NearClipPlane = _NearClipPlane;
				shadowMapConfig.FarClipPlane = _FarClipPlane;
				shadowMapConfig.OrthographicSize = _OrthographicSize;
				shadowMapConfig.IsOrthoGraphic = _IsOrthoGraphic;
				shadowMapConfig.FieldOfView = _FieldOfView;
				_ShadowMap.Init(shadowMapConfig);

				// The blurred targets are half the shadow map size, 64 or 128.
				int[] textureSize = _ShadowTextureSizes[(int)_Config.Quality];
				int width = textureSize[0];
				int height = textureSize[1];
				_ScratchTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
				_ScratchTexture.isPowerOfTwo = true;
				_ScratchTexture.hideFlags = HideFlags.DontSave;
				_ScratchTexture.name = "ShadowManagerScratchTexture";
				_ScratchTexture.Create();

				_ShadowTextures = new RenderTexture[_Config.NumShadows];
				for(int i = 0; i < _Config.NumShadows; ++i)
				{
					_ShadowTextures[i] = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
					_ShadowTextures[i].isPowerOfTwo = true;
					_ShadowTextures[i].hideFlags = HideFlags.DontSave;
					_ShadowTextures[i].name = "ShadowDownSampleTexture" + i;
					Object.DontDestroyOnLoad(_ShadowTextures[i]);
					_ShadowTextures[i].Create();
					// Until the first Render, each slot gets a white texture and a zero factor.
					Shader.SetGlobalTexture(_TextureProperties[i], EBImage.WhiteTexture);
					Shader.SetGlobalVector(_ExponentialFactorProperty[i], new Vector2(0f, 0f));
					// This is the same z-buffer vector that SetShadowCameraParams computes, here
					// read from the camera that _ShadowMap.Init set up.
					float x = 1f - _ShadowMap.ShadowCamera.farClipPlane / _ShadowMap.ShadowCamera.nearClipPlane;
					float y = _ShadowMap.ShadowCamera.farClipPlane / _ShadowMap.ShadowCamera.nearClipPlane;
					Shader.SetGlobalVector(_ShadowZBufferProperty, new Vector4(x, y, x / _ShadowMap.ShadowCamera.farClipPlane, y / _ShadowMap.ShadowCamera.farClipPlane));
					Shader.SetGlobalColor(_ShadowColorProperty, _ShadowColor);
				}

				// One array of free slots per Targets entry, each as long as the shadow count.
				for(int i = 0; i < _ActiveLights.Length; ++i)
				{
					_ActiveLights[i] = new TrackingLight[_Config.NumShadows];
					for(int j = 0; j < _Config.NumShadows; ++j)
					{
						_ActiveLights[i][j] = new TrackingLight();
					}
				}
			}
			else
			{
				EB.Debug.Log("ShadowManager: Off");
				Quality = eSHADOW_QUALITY.Off;
				NumShadows = 0;
			}
		}

		public void Start()
		{
		}

		public void OnDestroy()
		{
			DeInit();
		}

		/// <summary>
		/// Shuts down the shadow map immediately; the textures follow at the end of the frame.
		/// </summary>
		private void DeInit()
		{
			EB.Debug.Log("ShadowManager::DeInit");
			if(_ShadowMap)
			{
				_ShadowMap.DeInit();
			}
			// Textures are released at the end of the frame so any render already queued this
			// frame can still read them. The fields are cleared now, so textures a following Init
			// makes are not the ones released.
			RenderTexture scratchTexture = _ScratchTexture;
			RenderTexture[] shadowTextures = _ShadowTextures;
			_ScratchTexture = null;
			_ShadowTextures = null;
			EB.Coroutines.EndOfFrame(EB.SafeAction.Wrap(this, new EB.Action(() =>
			{
				if(scratchTexture != null)
				{
					scratchTexture.Release();
				}
				if(shadowTextures != null)
				{
					for(int i = 0; i < shadowTextures.Length; ++i)
					{
						if(shadowTextures[i] != null)
						{
							shadowTextures[i].Release();
							shadowTextures[i] = null;
						}
					}
				}
			})));
		}

		private void DestroyEntity(Object g)
		{
			Object.Destroy(g);
		}

		/// <summary>
		/// Gathers lights around Targets[target], but fades and fills the slots of the mapped
		/// index, using that index's target position and candidate array. Because candidates come
		/// nearest first, nearer lights claim free slots first.
		/// </summary>
		public void GatherAndTrackClosestLights(int target)
		{
			_ShadowLightsPartition.GatherClosestLights(Targets[target].transform.position, _DistanceFallOffEnd, out _TargetLights[target]);
			int index = _ShadowTargetIndices[target % _ShadowTargetIndices.Length];
			TrackingLight[] activeLights = _ActiveLights[index];

			for(int i = 0; i < activeLights.Length; ++i)
			{
				Vector3? position = activeLights[i].position;
				if(position.HasValue)
				{
					// The distance is clamped to the fade range and mapped linearly to 1 at the
					// start and 0 at the end. For example, with 15 and 20, a distance of 17.5
					// gives 0.5. The value then moves toward that target by deltaTime*10 per call.
					float distance = Mathf.Clamp(Vector3.Distance(position.Value + _ShadowLightOffset, Targets[index].transform.position), _DistanceFallOffStart, _DistanceFallOffEnd);
					float amount = 1f - Mathf.Clamp01((distance - _DistanceFallOffStart) / (_DistanceFallOffEnd - _DistanceFallOffStart));
					amount = Mathf.Lerp(activeLights[i].amount, amount, EB.Time.deltaTime * 10f);
					// A slot is freed only when it is at or below the threshold and not rising, so
					// lights that are still fading in keep their slot.
					if(amount <= _ShadowFadeThreshold && amount <= activeLights[i].amount)
					{
						activeLights[i].position = null;
						activeLights[i].amount = 0f;
					}
					else
					{
						activeLights[i].amount = amount;
					}
				}
			}

			Vector3[] targetLights = _TargetLights[index];
			for(int i = 0; i < targetLights.Length; ++i)
			{
				bool tracked = false;
				int freeSlot = -1;
				// Scanning backwards leaves freeSlot at the lowest free index. tracked becomes
				// true if any slot already holds exactly this position.
				for(int j = activeLights.Length - 1; j >= 0; --j)
				{
					Vector3? position = activeLights[j].position;
					if(position.HasValue)
					{
						tracked |= position.Value == targetLights[i];
					}
					else
					{
						freeSlot = j;
					}
				}
				// A new light starts at 0 and fades in on later calls. Extra candidates are
				// dropped when no slot is free.
				if(!tracked && freeSlot >= 0)
				{
					activeLights[freeSlot].position = targetLights[i];
					activeLights[freeSlot].amount = 0f;
				}
			}
		}

		/// <summary>
		/// Returns early when a required target is missing or Init has not allocated textures.
		/// Otherwise it fills every shadow slot and restores the camera settings after each render.
		/// </summary>
		public void Render()
		{
			bool renderPlayer = (_ShadowTargets & eSHADOW_TARGETS.PLAYER) != 0;
			bool renderAI = (_ShadowTargets & eSHADOW_TARGETS.AI) != 0;
			if((renderPlayer && Targets[0] == null) || (renderAI && Targets[1] == null) || _ShadowMap == null || _ShadowTextures == null)
			{
				return;
			}

			if(_ShadowLights != null && _ShadowLightsPartition != null)
			{
				if(renderPlayer)
				{
					GatherAndTrackClosestLights(0);
				}
				if(renderAI)
				{
					GatherAndTrackClosestLights(1);
				}
			}

			Matrix4x4 viewProjection = Matrix4x4.identity;
			// Counts, per target, how many tracked slots have been used, so each non-key shadow
			// slot takes that target's next tracked light.
			int[] lightIndices = new int[2];
			for(int i = 0; i < _Config.NumShadows; ++i)
			{
				_ShadowTextures[i].DiscardContents();
				int targetIndex = _ShadowTargetIndices[i % _ShadowTargetIndices.Length];
				// The key light takes slot 0, and also slot 1 when both targets have shadows, but
				// only while its amount is positive.
				bool useKeyLight = _ShadowKeyLightAmount > 0f && (i < 1 || (_ShadowTargets == eSHADOW_TARGETS.PLAYER_AND_AI && i < 2));
				bool useTrackedLight = _ActiveLights[targetIndex] != null && i < _ActiveLights[targetIndex].Length;
				if(useKeyLight || useTrackedLight)
				{
					Vector3 lightPosition = Vector3.zero;
					float amount = 1f;
					float keyLight = 0f;
					float orthographicSize = _ShadowMap.ShadowCamera.orthographicSize;
					float fieldOfView = _ShadowMap.ShadowCamera.fieldOfView;
					bool orthographic = _ShadowMap.ShadowCamera.orthographic;

					if(useKeyLight)
					{
						// Places the key light behind the target, against the key direction. For
						// example, with far 40 and softness 0.85, it sits 34 units back.
						lightPosition = Targets[targetIndex].transform.position - _ShadowKeyLightDirection * _FarClipPlane * _ShadowKeyLightSoftness;
						amount = _ShadowKeyLightAmount;
						keyLight = 1f;
						_ShadowMap.ShadowCamera.orthographic = true;
						_ShadowMap.ShadowCamera.orthographicSize = _OrthographicSize;
					}
					else
					{
						TrackingLight light = _ActiveLights[targetIndex][lightIndices[targetIndex]];
						// A free slot gives the zero vector plus the offset, with amount 0, so its
						// exponential factor becomes 0.
						lightPosition = light.position.GetValueOrDefault(Vector3.zero) + _ShadowLightOffset;
						amount = light.amount;
						if(amount > 0.01f)
						{
							float distance = Vector3.Distance(lightPosition, Targets[targetIndex].transform.position);
							// Widens the FOV for lights close to the target. With the defaults,
							// nearDistance is 9, and at distance 4.5 the FOV grows by 90*4.5/9=45.
							float nearDistance = 2.5f + _NearClipPlane + _OrthographicSize;
							if(distance < nearDistance)
							{
								_ShadowMap.ShadowCamera.fieldOfView += _ShadowFOVScalar * (nearDistance - distance) / nearDistance;
							}
						}
						lightIndices[targetIndex]++;
					}

					float exponentialFactor = _ExponentialFactor * amount;
					RenderTexture shadowTexture = _ShadowMap.Render(Targets[targetIndex].transform.position, lightPosition, ref viewProjection, _DepthShaders[targetIndex]);
					// Restores the camera so the key light and near-light overrides do not carry
					// over to the next slot.
					_ShadowMap.ShadowCamera.fieldOfView = fieldOfView;
					_ShadowMap.ShadowCamera.orthographic = orthographic;
					_ShadowMap.ShadowCamera.orthographicSize = orthographicSize;

					if(shadowTexture)
					{
						// Two Gaussian passes go from the shadow map to scratch and then to the
						// output texture, discarding each source after use.
						EBBlur.Apply(EBBlur.eBLUR_DIRECTION.BOTH, EBBlur.eBLUR_MODE.GAUSSIAN, shadowTexture, _ScratchTexture, 1f, 1f);
						shadowTexture.DiscardContents();
						EBBlur.Apply(EBBlur.eBLUR_DIRECTION.BOTH, EBBlur.eBLUR_MODE.GAUSSIAN, _ScratchTexture, _ShadowTextures[i], 1f, 1f);
						_ScratchTexture.DiscardContents();
						Shader.SetGlobalTexture(_TextureProperties[i], _ShadowTextures[i]);
						Shader.SetGlobalMatrix(_VPMatrixProperties[i], viewProjection);
						// x is the exponential factor scaled by the light's amount, and y is 1 for
						// the key light and 0 otherwise.
						Shader.SetGlobalVector(_ExponentialFactorProperty[i], new Vector2(exponentialFactor, keyLight));
					}
				}
				else
				{
					Shader.SetGlobalTexture(_TextureProperties[i], EBImage.WhiteTexture);
					Shader.SetGlobalVector(_ExponentialFactorProperty[i], new Vector2(0f, 0f));
				}
			}
		}
	}
}
