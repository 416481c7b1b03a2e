/*
 * Builds a four-vertex quad mesh for a car's headlight effect and reshapes it every frame from the
 * positions of the four wheels. Initialize finds or creates a "Headlight" child under "Model" and
 * gives it a new mesh and a HeadLight-shader material. It marks the component ready only outside
 * play mode, or when all four wheel objects are found. From then on, while Show is true,
 * LateUpdate calls UpdateHeadLight. UpdateHeadLight takes four ground points, derives the quad
 * corners from them, fades the material alpha by height above the road and writes local-space
 * vertices. A cleared mesh raises _RequiresRebuild, so the next valid frame restores uv, colors
 * and triangles.
 */
using UnityEngine;

[ExecuteInEditMode]
public class HeadLight : MonoBehaviour {

	#region Private Variables

	/// <summary>
	/// The texture applied to the headlight material
	/// </summary>
	private Texture		_texture;
	/// <summary>
	/// Color of the Light Emitted
	/// </summary>
	private Color		_color;
	/// <summary>
	/// A Dynamically created gameobject which houses the Mesh, matrix and materials
	/// </summary>
	private GameObject _gameObject;
	/// <summary>
	/// A reference to the actual Mesh holding the actual quad geometry
	/// </summary>
	private Mesh		_mesh;
	/// <summary>
	/// A reference to the Mesh Renderer
	/// </summary>
	private Renderer	_renderer;
	/// <summary>
	/// A reference to the MeshFilter
	/// </summary>
	private MeshFilter	_meshFilter;
	/// <summary>
	/// Field to enable or disable the Effect
	/// </summary>
	private bool		_show;
	/// <summary>
	/// A Flag to indicate whether the mesh needs to be rebuilt or not
	/// </summary>
	private bool		_RequiresRebuild = false;
    /// <summary>
	/// A Flag to indicate whether the headlight has been initialized
	/// </summary>
	private bool		_initialized = false;
    //minimum running height, beneath which the headlights are deactivated and hence switched off
    public float _minY;
    //maximum running hight, above which the headlights are fully activated and thus visible
    public float _maxY = 4.0f;
    private bool _enabled;
    /// <summary>
    /// Size limits blended by scaleFactor in UpdateHeadLight: the minimums apply at or below _minY,
    /// the maximums at or above _maxY.
    /// </summary>
    public float _minSizeX = 0.91f;
    public float _maxSizeX = 2.2f;
    public float _minSizeZ = 4.0f;
    public float _maxSizeZ = 10.0f;
    /// <summary>
    /// Vertical lift added to every vertex; it is overwritten from ShaderGlobals.headLightHeight
    /// whenever those render settings are present.
    /// </summary>
    private float _yOffset = 0.01f;
    //the actual height offset, which the highest vetex of the mesh is displaced by
    private float _tipOffset = 0.01f;
    /// <summary>
    /// Multiple of rightVector added to all four corners, so 1.2 shifts the whole quad by 1.2 times
    /// the rear-right-to-front-right wheel distance.
    /// </summary>
    public float _centerOffset = 1.2f;
    /// <summary>
    /// Lerp weight for smoothing hit-point heights; Mathf.Lerp clamps it to 0..1, so 1 takes each
    /// new height at once, and 0.5 moves halfway per frame (0 → 0.5 → 0.75 toward 1).
    /// </summary>
    public float _dampFactor = 1.0f;
    // debugging
    public bool _showWheelGizmos = false;
    private int _groundLayer;
    /// <summary>
    /// World-space quad corners, kept in fields so OnDrawGizmos can draw the last computed values.
    /// </summary>
    private Vector3 _frontLeft = Vector3.zero;
    private Vector3 _frontRight = Vector3.zero;
    private Vector3 _rearLeft = Vector3.zero;
    private Vector3 _rearRight = Vector3.zero;
    private CarEngine _carEngine;
    private float _currentCenterOffset = 0f;
    // smoothing of headlight angle
    private float rlhpSmoothY;
    private float rrhpSmoothY;
    private float flhpSmoothY;
    private float frhpSmoothY;


    // wheel hitpoints
    private Vector3 flhp = Vector3.zero;
    private Vector3 frhp = Vector3.zero;
    private Vector3 rlhp = Vector3.zero;
    private Vector3 rrhp = Vector3.zero;
    //how the material is accessed
    private string _HeadLightAlphaName = "_Alpha";
    // the ID of the shader alpha parameter how we need to access it
    private int _HeadLightAlphaProperty = -1;
    //vertices for defining the headlight mesh in the construction phase
    private Vector3[] _Vertices = new Vector3[4];
    /// <summary>
    /// Found by exact name in Initialize; the kinematic path in UpdateHeadLight reads their
    /// transforms without null checks.
    /// </summary>
    private GameObject _wheelFR, _wheelFL, _wheelRR, _wheelRL;
	#endregion
	
    void Start()
    {
        // Caches the ID once, so the per-frame SetFloat avoids a string lookup.
        _HeadLightAlphaProperty = Shader.PropertyToID(_HeadLightAlphaName);
    }
	/// <summary>
	/// Must run before LateUpdate does anything, since _initialized is set only here. Each call
	/// makes a new Mesh and a new Material.
	/// </summary>
	public void Initialize(Texture texture, Color color)
	{
		_texture = texture;
		_color = color;
        
		// The `as` cast yields null when the current settings are not ShaderGlobals, and the field
		// defaults are then kept.
		ShaderGlobals shaderGlobals = SOLTALIX.Rendering.EBRenderSettingsManager.Instance.GetCurrentRenderSettings() as ShaderGlobals;
        if (shaderGlobals)
        {
            _yOffset = shaderGlobals.headLightHeight;
            _tipOffset = shaderGlobals.headLightTipHeight;
        }

		// Reuses an existing "Headlight" object when one is found, so calling Initialize again
		// does not add a second quad object.
		GameObject headLightObj = EB.Util.GetObject(this.gameObject, "Headlight");
			if (headLightObj){
			_gameObject = headLightObj;
		}
		else{
			_gameObject = new GameObject("Headlight", typeof(MeshFilter), typeof(MeshRenderer));
		}
		
		// Placing the quad at the origin of "Model" with no rotation makes the Model's
		// worldToLocalMatrix map world points straight into mesh space.
		_gameObject.transform.parent = EB.Util.GetObjectExactMatch(this.gameObject,"Model").transform;
		_gameObject.transform.localPosition = Vector3.zero;
		_gameObject.transform.localRotation = Quaternion.identity;
        
		_meshFilter = (MeshFilter)_gameObject.GetComponent<MeshFilter>();
        _carEngine = gameObject.GetComponent<CarEngine>();
		_meshFilter.sharedMesh = new Mesh();
		_mesh = _meshFilter.sharedMesh;
		_renderer = (Renderer)_meshFilter.GetComponent<Renderer>();


        _wheelFL = EB.Util.GetObjectExactMatch(this.gameObject, "Wheel_FL");
		_wheelFR = EB.Util.GetObjectExactMatch(this.gameObject, "Wheel_FR");
		_wheelRL = EB.Util.GetObjectExactMatch(this.gameObject, "Wheel_RL");
		_wheelRR = EB.Util.GetObjectExactMatch(this.gameObject, "Wheel_RR");
		// Each Initialize creates its own material instance, so the alpha set each frame affects
		// only renderers holding this instance.
		_renderer.sharedMaterial = new Material(Shader.Find("EBG/Vehicle/HeadLight"));
		if (_texture)
		{
			_renderer.sharedMaterial.SetTexture("_MainTex", _texture);
			_renderer.sharedMaterial.SetColor("_Color", _color);
		}
		
		Vector4 scale = new Vector4(_minSizeX,1f,_minSizeZ, 1f);		
		_renderer.sharedMaterial.SetVector("_Scale", scale);


		// All four vertices start at the origin, so the quad stays degenerate until
		// UpdateHeadLight writes real positions.
		Vector3[] vertices = new Vector3[]
		{
			new Vector3(0f,0f,0f),
			new Vector3(0f,0f,0f),
			new Vector3(0f,0f,0f),
			new Vector3(0f,0f,0f),
		};
		
		Vector2[] uv = new Vector2[]
		{
			new Vector2(0,0),
			new Vector2(0,1),
			new Vector2(1,0),
			new Vector2(1,1),
		};
		// Vertex order is rear-left, front-left, rear-right, front-right, matching _Vertices in
		// UpdateHeadLight. Each corner gets a distinct vertex color.
		Color[] colors = new Color[]
		{
			new Color(1f,0f,0f, 0f),
			new Color(0f,1f,0f, 0f),
			new Color(0f,0f,1f, 0f),
			new Color(0f,0f,0f,1f),
		};
		// Two triangles sharing the edge between vertices 1 and 2 cover the quad.
		int[] triangles = new int[] {
			0, 1, 2,
			2, 1, 3,
		};
		
		_mesh.vertices = vertices;
		_mesh.uv = uv;
		_mesh.triangles = triangles;
		_mesh.colors = colors;
		// Marks the mesh as dynamic because its vertices are rewritten every frame.
		_mesh.MarkDynamic();
		
		// && binds tighter than ||, so edit mode always initializes, while play mode requires all
		// four wheels.
		if(!Application.isPlaying || _wheelFL != null && _wheelFR != null && _wheelRL != null && _wheelRR != null)
		{
			_initialized = true;
		}
	}

    /// <summary>
    /// Stops the per-frame updates and leaves the mesh and material as they are.
    /// </summary>
    public void Uninitialize()
    {
        _initialized = false;
    }
	private void OnDestroy()
	{
		_texture = null;
		_mesh = null;
		_meshFilter = null;
		_gameObject = null;
	}

    void OnDrawGizmos()
    {
        if (_showWheelGizmos)
        {
            Gizmos.color = Color.red;
            // Red marks three hit points and white the rear-right one; blue and yellow mark the
            // rear-left and front-left corners, and white the right-hand corners.
            Gizmos.DrawSphere(flhp, 0.1f);
            Gizmos.DrawSphere(frhp, 0.1f);
            Gizmos.DrawSphere(rlhp, 0.1f);
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(rrhp, 0.1f);

            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(_rearLeft, 0.1f);
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(_rearRight, 0.1f);

            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(_frontLeft, 0.1f);
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(_frontRight, 0.1f);
        }

    }
    /// <summary>
    /// The component updates only when Initialize has run, Show is true and the component is
    /// enabled; a stopped quad keeps its last shape.
    /// </summary>
    void LateUpdate() 
    {
        if (!_initialized)
            return;
        if (!_show)
            return;
        if (!enabled)
            return;

        UpdateHeadLight();
    }

	/// <summary>
	/// Passing null switches UpdateHeadLight to the fallback that reads wheel transforms at height
	/// 0.
	/// </summary>
	public void UpdateCarEngine( CarEngine engine )
	{
		_carEngine = engine;
	}

    /// <summary>
    /// Builds the quad corners from the wheel ground points, fades the alpha by height above the
    /// road and writes the vertices.
    /// </summary>
    private void UpdateHeadLight()
    {
        //this is really important to avoid updates on pauses
        if (Time.timeScale == 0f)
            return;
        
        // Re-reads the offsets every frame, so a change in render settings applies at once.
        ShaderGlobals shaderGlobals = SOLTALIX.Rendering.EBRenderSettingsManager.Instance.GetCurrentRenderSettings() as ShaderGlobals;
		if (shaderGlobals)
		{
			_yOffset = shaderGlobals.headLightHeight;
			_tipOffset = shaderGlobals.headLightTipHeight;
		}
		
        // In edit mode or without an engine, wheels are looked up by name each frame and projected
        // to y = 0. The cached wheel fields are not used here.
        if (!Application.isPlaying || !_carEngine)
        {
            GameObject wheelObjFL = EB.Util.GetObjectExactMatch(this.gameObject, "Wheel_FL");
            GameObject wheelObjFR = EB.Util.GetObjectExactMatch(this.gameObject, "Wheel_FR");
            GameObject wheelObjRL = EB.Util.GetObjectExactMatch(this.gameObject, "Wheel_RL");
            GameObject wheelObjRR = EB.Util.GetObjectExactMatch(this.gameObject, "Wheel_RR");


            flhp = new Vector3(wheelObjFL.transform.position.x, 0, wheelObjFL.transform.position.z);
            frhp = new Vector3(wheelObjFR.transform.position.x, 0, wheelObjFR.transform.position.z);
            rlhp = new Vector3(wheelObjRL.transform.position.x, 0, wheelObjRL.transform.position.z);
            rrhp = new Vector3(wheelObjRR.transform.position.x, 0, wheelObjRR.transform.position.z);
        }
        else
        {
            //kinemetic bodies have no wheel forces, hence fallback to the old solution
            if (_carEngine.GetComponent<Rigidbody>().isKinematic)
            {
                // Wheel centre minus collider radius stands in for the contact point.
                flhp = new Vector3(_wheelFL.transform.position.x, _wheelFL.transform.position.y - _carEngine.CarWheelColliderFL.UnityWheelCollider.radius, _wheelFL.transform.position.z);
                frhp = new Vector3(_wheelFR.transform.position.x, _wheelFR.transform.position.y - _carEngine.CarWheelColliderFR.UnityWheelCollider.radius, _wheelFR.transform.position.z);
                rlhp = new Vector3(_wheelRL.transform.position.x, _wheelRL.transform.position.y - _carEngine.CarWheelColliderRL.UnityWheelCollider.radius, _wheelRL.transform.position.z);
                rrhp = new Vector3(_wheelRR.transform.position.x, _wheelRR.transform.position.y - _carEngine.CarWheelColliderRR.UnityWheelCollider.radius, _wheelRR.transform.position.z);
            }
            else
            {
                // Only the height is smoothed; x and z come straight from the current hit point.
                rlhpSmoothY = Mathf.Lerp(rlhpSmoothY, _carEngine.CarWheelColliderRL.HitPoint.y, _dampFactor);
                rrhpSmoothY = Mathf.Lerp(rrhpSmoothY, _carEngine.CarWheelColliderRR.HitPoint.y, _dampFactor);
                flhpSmoothY = Mathf.Lerp(flhpSmoothY, _carEngine.CarWheelColliderFL.HitPoint.y, _dampFactor);
                frhpSmoothY = Mathf.Lerp(frhpSmoothY, _carEngine.CarWheelColliderFR.HitPoint.y, _dampFactor);

                rlhp = new Vector3(_carEngine.CarWheelColliderRL.HitPoint.x, rlhpSmoothY, _carEngine.CarWheelColliderRL.HitPoint.z);
                rrhp = new Vector3(_carEngine.CarWheelColliderRR.HitPoint.x, rrhpSmoothY, _carEngine.CarWheelColliderRR.HitPoint.z);
                flhp = new Vector3(_carEngine.CarWheelColliderFL.HitPoint.x, flhpSmoothY, _carEngine.CarWheelColliderFL.HitPoint.z);
                frhp = new Vector3(_carEngine.CarWheelColliderFR.HitPoint.x, frhpSmoothY, _carEngine.CarWheelColliderFR.HitPoint.z);
                
            }
        }
        // switch for minimum and maximum height
        float heightOverTheGround = transform.position.y - PerformanceManager.Instance.CurrentRoadHeight;
        // With _minY 0, _maxY 4 and a height of 1, scaleFactor is 0.25 and alpha is 0.75. Then
        // sizeX is 0.91 + 0.25 × 1.29 = 1.2325 and sizeZ is 4 + 0.25 × 6 = 5.5.
        float scaleFactor = Mathf.Clamp01((heightOverTheGround - _minY) / (_maxY - _minY));
        float alphaClamp = 1f - scaleFactor;

        _renderer.sharedMaterial.SetFloat(_HeadLightAlphaProperty, alphaClamp);
        
        float sizeX = Mathf.Lerp(_minSizeX, _maxSizeX, scaleFactor);
        float sizeZ = Mathf.Lerp(_minSizeZ, _maxSizeZ, scaleFactor);
        // wheelDistX measures front-right to rear-right and wheelDistZ front-left to front-right;
        // the sizes are divided by these to become multiples of the unnormalised direction
        // vectors.
        float wheelDistX = Vector3.Distance(frhp, rrhp);
        float wheelDistZ = Vector3.Distance(flhp, frhp);
        
        // Coincident wheel points would divide by zero below, so the mesh is emptied and flagged
        // for rebuild instead.
        if (wheelDistX == 0 || wheelDistZ == 0)
		{
			_mesh.Clear();
			_RequiresRebuild = true;
            return;
        }
		
        // With sizeZ 5.5 and wheelDistX 2.5, scaleX is 2.2 lengths of rightVector, that is 5.5
        // world units.
        float scaleX = sizeZ / wheelDistX;
        float scaleZ = sizeX / wheelDistZ;

        Vector3 rightVector = (frhp - rrhp);
        Vector3 forwardVector = (flhp - frhp);
        // Front corners move (scaleX + _centerOffset) along rightVector and rear corners only
        // _centerOffset. Left corners go +scaleZ along forwardVector and right corners −scaleZ,
        // which widens the quad by sizeX on each side.
        _frontLeft = flhp + (scaleX + _centerOffset) * rightVector;
        _frontLeft = _frontLeft + scaleZ * forwardVector;

        _frontRight = frhp + (scaleX + _centerOffset) * rightVector;
        _frontRight = _frontRight + scaleZ * -forwardVector;

        _rearLeft = rlhp + scaleZ * forwardVector;
        _rearLeft = _rearLeft + _centerOffset * rightVector;

        _rearRight = rrhp + scaleZ * -forwardVector;
        _rearRight = _rearRight + _centerOffset * rightVector;
        
        // Kinematic or engine-less play mode maps through the Model transform; other cases use
        // this object's own transform.
        if(Application.isPlaying && (_carEngine == null || _carEngine.GetComponent<Rigidbody>().isKinematic))
        {
			_Vertices[0] = _gameObject.transform.parent.worldToLocalMatrix * new Vector4(_rearLeft.x , _rearLeft.y + _yOffset, _rearLeft.z, 1);
			// Only the two front vertices (1 and 3) get the extra _tipOffset, which tilts the quad
			// up toward its far edge.
			_Vertices[1] = _gameObject.transform.parent.worldToLocalMatrix * new Vector4(_frontLeft.x, _frontLeft.y + _yOffset + _tipOffset, _frontLeft.z, 1);
			_Vertices[2] = _gameObject.transform.parent.worldToLocalMatrix * new Vector4(_rearRight.x, _rearRight.y + _yOffset,  _rearRight.z, 1);
			_Vertices[3] = _gameObject.transform.parent.worldToLocalMatrix * new Vector4(_frontRight.x, _frontRight.y + _yOffset + _tipOffset, _frontRight.z, 1);
        }
        else
        {
			_Vertices[0] = base.transform.worldToLocalMatrix * new Vector4(_rearLeft.x , _rearLeft.y + _yOffset, _rearLeft.z, 1);
			_Vertices[1] = base.transform.worldToLocalMatrix * new Vector4(_frontLeft.x, _frontLeft.y + _yOffset + _tipOffset, _frontLeft.z, 1);
			_Vertices[2] = base.transform.worldToLocalMatrix * new Vector4(_rearRight.x, _rearRight.y + _yOffset,  _rearRight.z, 1);
			_Vertices[3] = base.transform.worldToLocalMatrix * new Vector4(_frontRight.x, _frontRight.y + _yOffset + _tipOffset, _frontRight.z, 1);
        }
		
        //Plane size cannot change every frame. We need to skip the Resizing, but override the mesh
        _mesh.vertices = _Vertices;

		// After a Clear the mesh has no uv, colors or triangles, so they are restored here once new
		// vertices are set.
		if (_RequiresRebuild)
		{
			// Reset first, so the restore runs once per Clear.
			_RequiresRebuild = false;
			
			Vector2[] uv = new Vector2[]
			{
				new Vector2(0,0),
				new Vector2(0,1),
				new Vector2(1,0),
				new Vector2(1,1),
			};
			
			int[] triangles = new int[] {
				0, 1, 2,
				2, 1, 3,
			};
			
			_mesh.uv = uv;
			_mesh.triangles = triangles;
			_mesh.colors = new Color[]
			{
				new Color(1f,0f,0f, 0f),
				new Color(0f,1f,0f, 0f),
				new Color(0f,0f,1f, 0f),
				new Color(0f,0f,0f,1f),
			};
		}
		else
		{
			//RecalculateBounds is called only when needed
			_mesh.RecalculateBounds();
		}
    }


    // GETTER AND SETTER
    public bool Show
    {
        get {return _show;}
        // Setting false freezes the quad at its last shape rather than hiding it.
        set {_show = value;}
    }

    /// <summary>
    /// Stores _enabled only; the LateUpdate gate reads the component's own enabled flag.
    /// </summary>
    public bool Enable
    {
        get { return _enabled; }
        set { _enabled = value; }
    }
}
