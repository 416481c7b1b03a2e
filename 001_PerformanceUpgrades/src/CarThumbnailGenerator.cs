/*
 * Renders car preview images: a camera prefab is parented to a car, moved until the car's collider
 * and contact-shadow vertices are centred and fit a 2:1 frame, captured with alpha, and halved by
 * bilinear blits. The offline build spawns the recipe car at an ORIGIN locator through the nested
 * spawner and hides the player car meanwhile. It then writes each size down to 64 pixels wide as
 * PNGs after a Perforce checkout. Runtime builds photograph an owned car prefab or the car already
 * in the scene and pass the result to CarThumbnailManager. All paths share the static Config and
 * timing fields and report progress through StatusUpdated.
 */
using UnityEngine;
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

public class CarThumbnailGenerator : MonoBehaviour
{
	/// <summary>
	/// Settings read by every build path through the static Config instance. ThumbFilePath is
	/// joined to file names with no separator added, so it needs its trailing slash.
	/// </summary>
	public class CarThumbnailConfig {
		/// <summary>
		/// A Resources path, loaded with Resources.Load rather than the EB asset loader used for
		/// car prefabs.
		/// </summary>
		public string DefaultCameraPrefabPath = "Misc/CarThumbnailGenerator/CarThumbnailCam";
		public string ThumbFilePath = "Assets/Bundles/UITextures/Thumbnails/";
		/// <summary>
		/// Target size for runtime thumbnails; GetRuntimeInitialImageSize derives the capture width
		/// from it.
		/// </summary>
		public VehicleScreenShot.eSIZE RuntimeThumbnailFinalImageSize = VehicleScreenShot.eSIZE._512;
		/// <summary>
		/// Number of halvings applied after a runtime capture. GetRuntimeInitialImageSize doubles
		/// the capture width the same number of times, so the downsampled result comes back to the
		/// configured size. Zero skips downsampling entirely.
		/// </summary>
		public int RuntimeThumbnailDownsizes = 1;
		/// <summary>
		/// When true, each build path waits on an unused-asset unload after teardown, which costs
		/// extra frames before onComplete runs.
		/// </summary>
		public bool UnloadUnusedAssetsAfterGeneration = true;
	}
	
	/// <summary>
	/// Receives progress strings from UpdateStatus; with no subscriber, status updates are dropped.
	/// </summary>
	public EB.Action<string> StatusUpdated;

	/// <summary>
	/// Static, so every CarThumbnailGenerator reads the same settings and a change applies to all
	/// later builds.
	/// </summary>
	public static CarThumbnailConfig Config = new CarThumbnailConfig();
	
	#region Timing
	/// <summary>
	/// Real-time durations in seconds of the most recent run of each step, overwritten on every
	/// call and shared across instances. AdjustCameraPosition sets the camera time,
	/// InitializeSpawnedCarForThumbnail the assembly times, and WriteToFile the write time.
	/// </summary>
	public static float _lastCameraMoveTime = 0f; 
	public static float _carCreatorInitializeTime = 0f;
	public static float _carAssembleTime = 0f;
	public static float _carBuildVUTime = 0f;
	public static float _takeAlphaScreenshotTime = 0f;
	public static float _writeAllBytesTime = 0f;
	public static float _downsampleTime = 0f;
	#endregion
	
	/// <summary>
	/// Does the things.
	/// </summary>
	/// <param name="carMD">The metadata of the car to build a thumbnail for.</param>
	/// <param name="onComplete">The resulting thumbnail.</param>
	public void BuildOfflineCarThumbnail(CarDB.CarMetaData carMD, EB.Action<Texture2D> onComplete)
	{
		// The coroutine runs on this MonoBehaviour, so deactivating or destroying its GameObject
		// stops the build partway.
		StartCoroutine(DoBuildOfflineCarThumbnail(carMD, onComplete));
	}
	
	public void BuildCustomCarThumbnail(string carId, EB.Action<Texture2D> onComplete)
	{
		// The id selects the car in OwnedCarsManager and is also the key under which the thumbnail
		// is saved.
		StartCoroutine(DoBuildCustomCarThumbnail(carId, onComplete));
	}
	
	public void BuildCustomCarThumbnailForActiveCar(string overrideCarId, GameObject targetCar, EB.Action<Texture2D> onComplete = null)
	{
		// onComplete is optional here; unlike the other entry points, this path reports each early
		// failure by calling it with null.
		StartCoroutine(DoBuildCustomCarThumbnailForActiveCar(overrideCarId, targetCar, onComplete));	
	}
	
	/// <summary>
	/// Builds a fresh instance of an owned car's prefab, applies its recipe's upgrades, captures
	/// and downsamples it, saves it under carId, then destroys the temporary car and camera. Each
	/// failed lookup logs and ends the coroutine without calling onComplete.
	/// </summary>
	private IEnumerator DoBuildCustomCarThumbnail(string carId, EB.Action<Texture2D> onComplete)
	{
		// Initialize car thumb camera prefab.
		GameObject camPrefab = Resources.Load(Config.DefaultCameraPrefabPath, typeof(GameObject)) as GameObject;
		if(camPrefab == null) {
			EB.Debug.LogError("Missing camera prefab - '{0}'", Config.DefaultCameraPrefabPath);
			yield break;
		}
		
		// The record must carry a recipe: its hash selects the metadata, and it drives the visual
		// upgrades below.
		OwnedCarsManager.CarRecord carRecord = OwnedCarsManager.Instance.GetCar(carId);
		if(carRecord == null || carRecord.recipe == null) {
			EB.Debug.LogError("Could not find car by carId - '{0}'", carId);
			yield break;
		}

		CarDB.CarMetaData carMD = CarDB.GetCarMetaData(carRecord.recipe.hash);
		if(carMD == null) {
			EB.Debug.LogError("Could not find car metadata!");
			yield break;
		}
		
		GameObject carPrefab = EB.Assets.Load<GameObject>(carMD.carPrefabPath);
		if(carPrefab == null) {
			EB.Debug.LogError("Missing car prefab - '{0}'", carPrefab);
			yield break;
		}
		
		GameObject carInstance = Instantiate(carPrefab) as GameObject;
		GameObject camInstance = Instantiate(camPrefab) as GameObject;
		
		Vector3		localPos = camInstance.transform.localPosition;
		Vector3		localScale = camInstance.transform.localScale;
		Quaternion	localRot = camInstance.transform.localRotation;
		
		// Resetting the local position and the local rotation of the preview camera before parenting it.
		// Otherwise it overrides the localPosition and localRotation values.
		camInstance.transform.parent = carInstance.transform;
		camInstance.transform.localPosition = localPos;
		camInstance.transform.localScale = localScale;
		camInstance.transform.localRotation = localRot;
		
		// Waits for assembly, visual upgrades and the contact shadow; framing must come after this
		// because AdjustCameraPosition reads the finished collider and shadow meshes.
		yield return StartCoroutine(InitializeSpawnedCarForThumbnail(carInstance, carMD, carRecord.recipe));
		
		// Move the camera so it is centered on the car.
		Camera thumbnailCam = EB.Util.FindComponent<Camera>(camInstance);
		AdjustCameraPosition(thumbnailCam, carInstance);
		
		// Some devices are too weak to handle the full rendering pipeline at load time.
		VehicleScreenShot.eSIZE generatedWidth = GetRuntimeInitialImageSize();
		
		// Take the screenshot.
		Texture2D fullSizeImage = TakeThumbnail(thumbnailCam, generatedWidth);
		
		// Downsample if need be.
		Texture2D downsampled = fullSizeImage;
		// Each pass halves both dimensions; with the default single downsize and a capture of
		// twice the target width, one pass lands on the configured width.
		for(int i = 0; i < Config.RuntimeThumbnailDownsizes; i++) {
			downsampled = Downsample (downsampled);
		}
		fullSizeImage = null;

		// The texture is not a component of the car, so destroying the car and camera below leaves
		// it usable.
		CarThumbnailManager.Instance.SaveThumbnail(carId, downsampled);

		// Teardown
		Destroy (camInstance);
		Destroy (carInstance);

		// Destroy takes effect at the end of the frame, so this yield lets the objects go before
		// unused assets are unloaded.
		yield return null;

		if(Config.UnloadUnusedAssetsAfterGeneration) {
			yield return EB.Assets.UnloadUnusedAssets();
			yield return null;
		}
		
		if(onComplete != null) {
			onComplete(downsampled);
		}
	}
	
	/// <summary>
	/// Photographs a car already in the scene instead of spawning one. The camera is parented to
	/// targetCar, while framing measures the car returned by GetActivePlayerCar. Only the camera is
	/// destroyed afterwards.
	/// </summary>
	private IEnumerator DoBuildCustomCarThumbnailForActiveCar(string overrideCarId, GameObject targetCar, EB.Action<Texture2D> onComplete)
	{
		// ------------------------------------------------------------------------
		// Dependency check.
		// ------------------------------------------------------------------------
		if(targetCar == null) {
			EB.Debug.LogError("Missing target car.");
			if(onComplete != null) {
				onComplete(null);
			}
			yield break;
		}
		
		UpdateStatus("DoBuildCustomCarThumbnailForActiveCar");
		
		// Initialize car thumb camera prefab.
		GameObject camPrefab = Resources.Load(Config.DefaultCameraPrefabPath, typeof(GameObject)) as GameObject;
		
		// An empty override falls back to the profile's active car id; the id is only used as the
		// save key.
		string carId = overrideCarId;
		if(string.IsNullOrEmpty(carId) && Profile.Instance != null) {
			carId = Profile.Instance.ActiveCarId;
		}
		
		if(camPrefab == null) {
			EB.Debug.LogError("Missing camera prefab - '{0}'", Config.DefaultCameraPrefabPath);
			if(onComplete != null) {
				onComplete(null);
			}
			yield break;
		}
		
		GameObject carInstance = GetActivePlayerCar();
		if(carInstance == null) {
			EB.Debug.LogError("Could not find player car instance.");
			if(onComplete != null) {
				onComplete(null);
			}
			yield break;
		}
		
		Vector3 offset = carInstance.transform.position;
		UpdateStatus("Got dependencies ...");
		
		GameObject camInstance = Instantiate(camPrefab) as GameObject;
		
		Vector3		localPos = camInstance.transform.localPosition;
		Vector3		localScale = camInstance.transform.localScale;
		Quaternion	localRot = camInstance.transform.localRotation;
		
		// Resetting the local position and the local rotation of the preview camera before parenting it.
		// Otherwise it overrides the localPosition and localRotation values.
		camInstance.transform.parent = targetCar.transform;
		camInstance.transform.localPosition = localPos;
		camInstance.transform.localScale = localScale;
		camInstance.transform.localRotation = localRot;
		
		
		// Move the camera so it is centered on the car.
		Camera thumbnailCam = EB.Util.FindComponent<Camera>(camInstance);
		AdjustCameraPosition(thumbnailCam, carInstance);
		UpdateStatus("Adjusted camera ...");

		// Some devices are too weak to handle the full rendering pipeline at load time.
		VehicleScreenShot.eSIZE generatedWidth = GetRuntimeInitialImageSize();
		
		// Take the screenshot.
		Texture2D fullSizeImage = TakeThumbnail(thumbnailCam, generatedWidth);
		
		
		// Downsample if need be.
		Texture2D downsampled = fullSizeImage;
		float startTime = EB.Time.realtimeSinceStartup;
		for(int i = 0; i < Config.RuntimeThumbnailDownsizes; i++) {
			downsampled = Downsample(downsampled);
		}
		fullSizeImage = null;
		// Only this path records _downsampleTime, and it covers all downsampling passes together.
		_downsampleTime = EB.Time.realtimeSinceStartup - startTime;
		
		// Teardown
		Destroy (camInstance);

		// Lets the camera's Destroy complete before the optional unload.
		yield return null;

		if(Config.UnloadUnusedAssetsAfterGeneration) {
			yield return EB.Assets.UnloadUnusedAssets();
			yield return null;
		}
		
		// Saving happens after the optional unload here, whereas the custom path saves before
		// teardown.
		CarThumbnailManager.Instance.SaveThumbnail(carId, downsampled);
		
		if(onComplete != null) {
			onComplete(downsampled);
		}
	}

	/// <summary>
	/// Chooses the capture size so that after Config.RuntimeThumbnailDownsizes halvings the image
	/// returns to the configured size. HD resolution, a low-memory device or an absent
	/// UIResolutionManager start from half. For a configured value of 512 and one downsize: on HD
	/// 512/2 = 256 doubles to 512, so the final image is 256; otherwise 512 doubles to 1024, which
	/// downsamples back to 512.
	/// </summary>
	private VehicleScreenShot.eSIZE GetRuntimeInitialImageSize()
	{
		int dx = (int)Config.RuntimeThumbnailFinalImageSize;
		
		// Make an initial smaller thumbnail if we are on HD or we have limited memory.
		if(UIResolutionManager.Instance == null ||
			UIResolutionManager.Instance.CurrentResolution == UIResolutionRatio.HD || 
			PerformanceManager.Instance.IsLowMemoryDevice()) {
			dx /= 2;
		}

		// Doubling once per configured downsize cancels the halvings done in the build loops; with
		// zero downsizes the value is used unchanged.
		for(int i = 0; i < Config.RuntimeThumbnailDownsizes; i++) {
			dx *= 2;
		}
		
		VehicleScreenShot.eSIZE eSize = (VehicleScreenShot.eSIZE)dx;
		return eSize;
	}

	/// <summary>
	/// Spawns carMD's default recipe through SpawnCarFromPrefab at an ORIGIN locator, with the
	/// scene's player car deactivated meanwhile. It captures at the largest size and writes every
	/// size from a quarter of the capture width down to 64 into ThumbFilePath. onComplete receives
	/// the largest written texture.
	/// </summary>
	private IEnumerator DoBuildOfflineCarThumbnail(CarDB.CarMetaData carMD, EB.Action<Texture2D> onComplete)
	{
		// ------------------------------------------------------------------------
		// Dependency setup/spawning
		// ------------------------------------------------------------------------
		
		// Initialize car thumb camera prefab.
		GameObject camPrefab = Resources.Load(Config.DefaultCameraPrefabPath, typeof(GameObject)) as GameObject;
		if(camPrefab == null) {
			EB.Debug.LogError("Missing default cam prefab - '{0}'", Config.DefaultCameraPrefabPath);
			yield break;
		}

		// Fetch car metadata = prefab, shadowprefab, recipe.
		string correctedPath = carMD.carPrefabPath;

		GameObject carPrefab = EB.Assets.Load<GameObject>(correctedPath);
		if( carPrefab == null ) {
			EB.Debug.LogError("carMD: '{0}' is missing car prefab - '{1}'", carMD.name, carPrefab);
			yield break;
		}
		
		// The spawner loads the car from this recipe's PrefabPath; carPrefab above is only checked
		// for null.
		CarDB.Recipe carRecipe = CarDB.GetRecipe(carMD);
		if(carRecipe  == null) {
			EB.Debug.LogError("Missing default recipe - '{0}'", carRecipe);
			yield break;
		}

		// Spawn from car recipe.
		// Using a spawner to work around incompatibility between coroutines and callbacks.
		GameObject playerCar = GetActivePlayerCar();
		// Hidden so it does not appear in the capture; it is reactivated after teardown.
		if(playerCar != null) {
			playerCar.SetActive(false);
		}
		
		// The polling loop below waits until the spawner's spawnComplete callback clears this
		// flag; the callback is wrapped by EB.SafeAction together with this generator.
		WaitingForOfflineCarSpawn = true;
		SpawnCarFromPrefab spawner = new SpawnCarFromPrefab();
		{
			spawner.Parent = this;
			spawner.CarRecipe = carRecipe;
			// The spawner finds a GameObject with this name or creates one and parents the car
			// under it; the same name is looked up again after spawning.
			spawner.locatorTarget = "ORIGIN";
			spawner.Spawn ();
			spawner.spawnComplete = EB.SafeAction.Wrap(this, delegate() { WaitingForOfflineCarSpawn = false;});
		}
		
		UpdateStatus("Waiting for Offline Car Spawn");
		// Polls once per frame; the spawner clears the flag both after a full spawn and when its
		// prefab failed to load.
		while(WaitingForOfflineCarSpawn == true)  {
			yield return null;
		}
		
		// Spawner logs an error for us.
		GameObject origin = GameObject.Find("ORIGIN");
		if (origin == null) {
			EB.Debug.LogError("Could not find car locator");
			yield break;
		}
		
		// Get the spawned car instance.
		GameObject carInstance = EB.Util.FindComponent<CarCreator>(origin).gameObject;
		// The spawned car is identified as the object holding the CarCreator under the locator.
		if (carInstance == null) {
			EB.Debug.LogError("Could not find car instance");
			yield break;
		}
		
		// Waits frame by frame for the ContactShadow mesh with vertices, which
		// AdjustCameraPosition uses for framing; there is no frame limit, so the build waits as
		// long as the mesh is absent.
		bool foundShadow = false;
		while(!foundShadow) {
			MeshFilter shadowMesh = EB.Util.FindComponentUnder<MeshFilter>(carInstance, "ContactShadow");
			if (shadowMesh == null || shadowMesh.sharedMesh == null || shadowMesh.sharedMesh.vertices == null) {
				yield return null;
				continue;
			} else {
				foundShadow = true;
			}
		}
		
		GameObject camInstance = Instantiate(camPrefab) as GameObject;
		
		Vector3		localPos = camInstance.transform.localPosition;
		Vector3		localScale = camInstance.transform.localScale;
		Quaternion	localRot = camInstance.transform.localRotation;
		
		// Resetting the local position and the local rotation of the preview camera before parenting it.
		// Otherwise it overrides the localPosition and localRotation values.
		camInstance.transform.parent = carInstance.transform;
		camInstance.transform.localPosition = localPos;
		camInstance.transform.localScale = localScale;
		camInstance.transform.localRotation = localRot;
		
		UpdateStatus("Waiting For Physics");
		// Gives the rigidbody, whose gravity the spawner re-enabled with X and Z frozen, time to
		// settle before the car is framed.
		yield return new WaitForSeconds(1.5f);
		UpdateStatus("Adjusting Camera");
		
		// Move the camera so it is centered on the car.
		Camera thumbnailCam = EB.Util.FindComponent<Camera>(camInstance);
		AdjustCameraPosition(thumbnailCam, carInstance);
		
		// Take the screenshot.
		Texture2D fullSizeImage = TakeThumbnail(thumbnailCam, VehicleScreenShot.eSIZE._4096);
		
		// Downsample
		Texture2D downsampled = Downsample(fullSizeImage);
		// Two halvings in total, so the first written size is a quarter of the capture width;
		// TakeThumbnail made the height half the width.
		downsampled = Downsample(downsampled);

		// result keeps the first written texture; the loop below reassigns downsampled, so this is
		// what onComplete receives.
		Texture2D result = downsampled;

		// Loop through resizes
		do
		{
			// Writes the current size, then halves while the width exceeds 64. For a 4096-wide
			// capture the two halvings above give 1024, and files are written at 1024, 512, 256,
			// 128 and 64 pixels wide; the width becomes part of each file name.
			WriteToFile(carMD.name, downsampled);
			if(downsampled.width > 64)
			{
				downsampled = Downsample(downsampled);
			}
			else
			{
				downsampled = null;
			}
		
		}while(downsampled != null);

		// Teardown
		Destroy (camInstance);

		// Destroying the locator also destroys the spawned car parented under it.
		Destroy (origin);
		yield return null;

		if(Config.UnloadUnusedAssetsAfterGeneration) {
			yield return EB.Assets.UnloadUnusedAssets();
			yield return null;
		}
		
		// Turn the active player car back on.
		if(playerCar != null) {
			playerCar.SetActive(true);
		}
		
		if(onComplete != null) {
			onComplete(result);
		}
	}
	
	// Returns the midpoint (x,y) of the screenspace the object occupies accounting for off-screenspace mouse util projection.
	private Vector2 CalculateScreenspaceCenterPoint(Camera cam, List<Vector3> screenspacePoints)
	{
		// The frame is treated as twice as wide as the camera is tall, matching the 2:1 capture
		// made by TakeThumbnail.
		float screenWidth = cam.pixelWidth;
		float screenHeight = cam.pixelHeight*2;

		// centerdiff shifts screen x into that virtual frame so a point centred on the camera's
		// screen stays at its middle. For a 1920x1080 camera the virtual width is 2160, xdiff is
		// 240 and centerdiff is 120, so screen x 960 maps to 1080, half of 2160.
		float xdiff = screenHeight - screenWidth;
		float centerdiff = xdiff / 2;
		
		// Seeded with extremes so the first point sets the bounds; the result is the centre of the
		// bounding rectangle, not an average of points. An empty list gives (0, 0), but
		// AdjustCameraPosition only calls this with at least one point.
		float left = float.MaxValue;
		float right = float.MinValue;
		
		float bottom = float.MaxValue;
		float top = float.MinValue;

		foreach(Vector3 vertex in screenspacePoints) {
			// Convert world space mesh point to screen space point.
			Vector3 point =  cam.WorldToScreenPoint(vertex);
		
			// Calculate relative screenspace point accounting for the screen space below the camera.
			point.x += centerdiff;

			left = Mathf.Min(point.x, left);
			right = Mathf.Max(point.x, right);
			
			bottom = Mathf.Min(point.y, bottom);
			top = Mathf.Max(point.y, top);
		}

		float centerX = (right + left) / 2;
		float centerY = (top + bottom) / 2;
		return new Vector2 (centerX, centerY);
	}
	
	/// <summary>
	/// Moves cam along its own local axes until the car's collider and contact-shadow vertices are
	/// centred in the 2:1 virtual frame, then pushes it forward or back until they just fit. Only
	/// position changes, never orientation. It logs and returns early on a null camera or car, when
	/// no vertices are found, or on a zero-height camera.
	/// </summary>
	public void AdjustCameraPosition(Camera cam, GameObject carInstance)
	{
		if(cam == null) {
			EB.Debug.LogError("{0} > AdjustCameraPosition > cam is null!", GetType().Name);
			return;
		}
		
		if(carInstance == null) {
			EB.Debug.LogError("{0} > AdjustCameraPosition > carInstance is null!", GetType().Name);
			return;
		}
		
		float starttime = Time.realtimeSinceStartup;

		// Only the first MeshCollider and the ContactShadow mesh are sampled, so framing follows
		// the collision mesh rather than every rendered part.
		MeshCollider carMesh = EB.Util.FindComponent<MeshCollider>(carInstance);
		MeshFilter shadowMesh = EB.Util.FindComponentUnder<MeshFilter>(carInstance, "ContactShadow");
		
		// Test Points
		List <Vector3> sharedMeshPoints = new List<Vector3>(); // store as world-space points
		List <Vector3> pointList = new List<Vector3>();// test against existing points; different meshes may share the same points to reduce overlap.
		if(carMesh != null && carMesh.sharedMesh != null) {
			// A vertex within about 0.32 units (squared distance under 0.1) of an already kept
			// local-space vertex is skipped, thinning the test set. Each vertex is compared
			// against every kept point, so the cost grows with vertices times kept points.
			foreach(Vector3 point in carMesh.sharedMesh.vertices) {
				bool add = true;
				foreach(Vector3 testPoint in pointList) {
					if((testPoint-point).sqrMagnitude < 0.1f) {
						add = false;
						break;
					}
				}
				
				if (add) {
					// Stored in world space because WorldToScreenPoint in the framing steps
					// expects world positions.
					sharedMeshPoints.Add (carInstance.transform.TransformPoint(point));
					pointList.Add(point);
				}
			}
		}
		
		if(shadowMesh != null && shadowMesh.sharedMesh != null) {
			// Shadow vertices are also compared against the collider's kept points, so shared
			// positions are tested once.
			foreach(Vector3 point in shadowMesh.sharedMesh.vertices) {
				bool add = true;
				foreach(Vector3 testPoint in pointList) {
					if((testPoint-point).sqrMagnitude < 0.1f) {
						add = false;
						break;
					}
				}
				
				if (add) {
					sharedMeshPoints.Add (carInstance.transform.TransformPoint(point));
					pointList.Add(point);
				}
			}
		}
		
		// With no points there is nothing to frame, so the camera is left where it was.
		if(sharedMeshPoints.Count < 1) {
			EB.Debug.LogError("{0} > AdjustCameraPosition > no shared mesh points found!", GetType().Name);
			return;
		}
		
		Vector3 originCamPos = cam.transform.position;

		float screenWidth = cam.pixelWidth;
		float screenHeight = cam.pixelHeight*2;
		
		float xdiff = screenHeight - screenWidth;
		float centerdiff = xdiff / 2;
		
		float screenHalfHeight = cam.pixelHeight;
		
		// Both tests amount to pixelHeight being zero, which would make the normalised coordinates
		// below divide by zero.
		if(screenHeight == 0 || screenHalfHeight == 0) {
			EB.Debug.LogError("{0} > AdjustCameraPosition > invalid camera dimensions! ({1}x{2})", GetType().Name, screenHeight, screenHalfHeight);
			return;
		}
		
		Vector2 centerPoint = CalculateScreenspaceCenterPoint(cam, sharedMeshPoints);
		// Step sizes in world units along the camera's local x and y; each is halved when the
		// centre crosses the middle, bisecting around 0.5.
		float screenCoordTransX = 0.5f;
		float screenCoordTransY = 0.5f;
		// Runs a fixed 15 passes with no early exit. Each pass moves the camera one step toward
		// whichever side of the middle the car's centre lies on, then re-measures. With steps of
		// 0.5, 0.5 and then a crossing, x halves to 0.25, narrowing in on the centre; with no
		// crossing the camera moves at most 7.5 units per axis.
		const int orientationTestMaxAttempts = 15;
		
		// TEST ORIENTATION sort of...
		for(int i=0; i < orientationTestMaxAttempts; ++i) {
			float screenCoordX = centerPoint.x / screenHeight; // x value as a fraction of the screen width including the off-screen part.
			
			if(screenCoordX > 0.5f) {
				cam.transform.Translate(screenCoordTransX, 0, 0);
			} else {
				cam.transform.Translate(-screenCoordTransX, 0, 0);
			}
			
			float screenCoordY = centerPoint.y / screenHalfHeight; // y value as a fraction of the camera view. Off screen is fine.
			
			if(screenCoordY > 0.5f) {
				cam.transform.Translate (0, screenCoordTransY, 0);
			} else {
				cam.transform.Translate (0, -screenCoordTransY, 0);
			}
			
			centerPoint = CalculateScreenspaceCenterPoint(cam, sharedMeshPoints);
			float testScreenCoordX = centerPoint.x / screenHeight;
			
			// Oscillation detected; we are centered.
			if(screenCoordX > 0.5f && testScreenCoordX < 0.5f
			    || screenCoordX < 0.5f && testScreenCoordX > 0.5f) {
				screenCoordTransX /= 2;
			}
			
			float testScreenCoordY = centerPoint.y / screenHalfHeight;
			if(screenCoordY > 0.5f && testScreenCoordY < 0.5f
			  || screenCoordY < 0.5f && testScreenCoordY > 0.5f) {
				screenCoordTransY /= 2;
			}
		}
		
		// ZoomOut
		const int screenFitMaxAttempts = 15;
		// The fit check uses the same virtual frame: x must lie within 0 to twice pixelHeight
		// after the centerdiff shift, and y within the camera's height.
		float screenCoordTransZ = 1.0f;
		for(int i=0; i < screenFitMaxAttempts; ++i) {
			bool screenFit = true;
			foreach(Vector3 vertex in sharedMeshPoints) {
				Vector3 worldPoint = cam.WorldToScreenPoint(vertex);
				
				// Calculate relative screenspace point accounting for the screen space below the camera.
				worldPoint.x += centerdiff;
				
				if (worldPoint.x < 0 || worldPoint.x > screenHeight) {
					screenFit = false;
				}
				
				if(worldPoint.y < 0 || worldPoint.y > screenHalfHeight) {
					screenFit = false;
				}
			}
			
			// While every point fits, the camera moves forward by the current step; a miss halves
			// the step and backs off by that half. With a step of 1, fit, fit, miss gives +1, +1,
			// -0.5, and later steps shrink only on misses, so the position approaches the closest
			// fitting distance.
			if (screenFit) {
				cam.transform.Translate(0, 0, screenCoordTransZ);
			} else {
				screenCoordTransZ /= 2;
				cam.transform.Translate(0, 0, -screenCoordTransZ);
			}
		}
		
		float now = Time.realtimeSinceStartup;
		float diff = now - starttime;
		_lastCameraMoveTime = diff;
	}
	
	/// <summary>
	/// Cleared by the spawner's completion callback and polled each frame by
	/// DoBuildOfflineCarThumbnail.
	/// </summary>
	public bool			WaitingForOfflineCarSpawn = false;
	
	/// <summary>
	/// Assembles an instantiated car prefab for capture: initialises its CarCreator from the
	/// metadata, waits on assembly and on garage visual upgrades, then on the contact shadow, adds
	/// lighting visuals and hides anamorph objects. Each timed step writes its shared timing field.
	/// Without a CarCreator or a recipe it logs and does nothing else.
	/// </summary>
	private IEnumerator InitializeSpawnedCarForThumbnail(GameObject carInstance, CarDB.CarMetaData carMD, CarDB.Recipe carRecipe)
	{
		// CarCreator
		CarCreator carCreator = EB.Util.FindComponent<CarCreator>(carInstance);
		if (carCreator != null && carRecipe != null)
		{
			float time = Time.realtimeSinceStartup;
			carCreator.Initialize(carMD);
			_carCreatorInitializeTime = Time.realtimeSinceStartup - time;
			
			time = Time.realtimeSinceStartup;
			yield return carCreator.AssembleCarFromDB(false, "plCar");
			_carAssembleTime = Time.realtimeSinceStartup - time;

	
			time = Time.realtimeSinceStartup;
			yield return carCreator.BuildVisualUpgrades(carRecipe, CarDB.ENVIRONMENT_TYPE.GARAGE, false, null);
			_carBuildVUTime = Time.realtimeSinceStartup - time;
			
			time = Time.realtimeSinceStartup;

			yield return null;		// wait one frame for other scripts to set back to local position

			bool foundShadow = false;
			while(!foundShadow) {
				// The same per-frame wait with no frame limit as the offline path; framing later
				// needs these shadow vertices.
				MeshFilter shadowMesh = EB.Util.FindComponentUnder<MeshFilter>(carInstance, "ContactShadow");
				if (shadowMesh == null || shadowMesh.sharedMesh == null || shadowMesh.sharedMesh.vertices == null) {
					yield return null;
					continue;
				} else {
					foundShadow = true;
				}
			}
			
			AddCarVisuals(carInstance);
	
			RemoveAnamorphs(carInstance);
		}
		else
		{
			EB.Debug.LogError("InitializeSpawnedCarForThumbnail > Missing recipe or component.");
		}
	}
	
	private void AddCarVisuals(GameObject carInstance)
	{
		// Adds a new CarVisuals component, anchors its light probe and activates it; the spawner
		// instead reaches the visuals through CarEngine.
		CarVisuals carVisuals = carInstance.AddComponent<CarVisuals>();
		carVisuals.SetupLightProbeAnchor();
		carVisuals.Active = true;
	}
	
	private void RemoveAnamorphs(GameObject carInstance)
	{
		// Matching objects are deactivated rather than destroyed, so they stay in the instance but
		// are left out of the capture.
		GameObject[] anamorphTargets = EB.Util.GetObjects(carInstance, "anamorph");
		foreach(GameObject go in anamorphTargets)
		{
			go.SetActive(false);
		}
	}
	
	private Texture2D TakeThumbnail(Camera cam, VehicleScreenShot.eSIZE width)
	{
		// Height is half the width, giving the 2:1 image that the framing code's virtual frame
		// assumes; a width value of 1024 gives 512.
		VehicleScreenShot.eSIZE height = (VehicleScreenShot.eSIZE)((int)width / 2);
		
		UpdateStatus(string.Format("{0} > TakeThumbnail - {1}x{2}", GetType().Name, width, height));
		float time = Time.realtimeSinceStartup;
		// Renders cam into a texture of the requested size with alpha; the time around this call
		// goes to _takeAlphaScreenshotTime.
		Texture2D image = VehicleScreenShot.TakeAlphaScreenShot(cam, width, height);

		_takeAlphaScreenshotTime = Time.realtimeSinceStartup - time;
		
		return image;
	}
	
	private Texture2D Downsample(Texture2D texture)
	{
		UpdateStatus(string.Format("Downsampling tex from {0}x{1}", texture.width, texture.height));
		
		// Bilinear Filtering with the modification made to EBImage.Blit creates pretty nice
		// downsamples that are free of type of problems found that occured when using the
		// typical midpoint pixel grab of -> Texture2D.GetPixels() -> Texture2D.SetPixels()
		RenderTexture target = new RenderTexture(texture.width/2, texture.height/2, 0);
		// The half-size target above uses integer division, so odd sizes round down; a 65-wide
		// texture becomes 32.
		target.Create ();
		SOLTALIX.Rendering.EBImage.Blit(texture, target, null);
		Texture2D result = EB.TextureUtils.FromRenderTexture(target, false, true);
		// The render texture is released and destroyed once read back, leaving only the returned
		// Texture2D; the input texture is left as it was.
		target.Release();
		Destroy (target);
		
		return result;
	}
	
	private void WriteToFile(string filename, Texture2D texture)
	{
		// A name car_attribute_abc and a 256-wide texture give
		// Assets/Bundles/UITextures/Thumbnails/abc_256.png. Replace removes that prefix wherever
		// it occurs, and an existing file with the same name is overwritten.
		string path = string.Format("{0}{1}_{2}.png",
		                            Config.ThumbFilePath,
		                            filename.Replace("car_attribute_", string.Empty),
		                            texture.width);
		
		byte[] testImg = EB.TextureUtils.ToPNG(texture);

		// The file is checked out before writing; when the output reports an exclusive file that
		// can't be edited, the write is skipped and that output is logged.
		EB.Perforce.Perforce.P4Result p4Result = EB.Perforce.Perforce.P4Checkout(path, -1);
		if(p4Result.stdout.Contains("can't edit exclusive file"))
		{
			EB.Debug.LogError(p4Result.stdout);
		}
		else
		{
			// Only access-denied errors are caught and logged; other IO exceptions leave this
			// method and end the calling coroutine.
			try
			{
				float time = Time.realtimeSinceStartup;
				File.WriteAllBytes(path, testImg);
				_writeAllBytesTime = EB.Time.realtimeSinceStartup - time;
			}
			catch(UnauthorizedAccessException e)
			{
				string strErr = "You do not have access to write to this file! Maybe it needs to be checked out for edit? (" + e.Message + ")";
				EB.Debug.LogError(strErr);
			}
		}
	}
	
	private GameObject GetActivePlayerCar()
	{
		// FindGameObjectsWithTag returns only active objects, so a deactivated car is not found;
		// the first tagged object with a CarCreator wins, and null means none.
		GameObject[] cars = GameObject.FindGameObjectsWithTag("Player");
		foreach(GameObject c in cars) {
			if(c.GetComponent<CarCreator>() != null) {
				return c;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Forwards progress text to StatusUpdated subscribers, if any.
	/// </summary>
	private void UpdateStatus(string status)
	{
		if(StatusUpdated != null) {
			StatusUpdated(status);
		}
	}

    /// <summary>
    /// Spawns a car from a recipe in garage setup, running its coroutines on Parent because this
    /// plain class cannot start them itself. Spawn starts LoadAsync, which waits for GetPrefab's
    /// asynchronous load and instantiates the prefab above the locator. It then assembles the car,
    /// installs upgrades and effects, and calls spawnComplete. Parent and CarRecipe must be set
    /// before Spawn.
    /// </summary>
    private class SpawnCarFromPrefab
    {
        private enum PlayerType
        {
            LOCAL_PLAYER,
            AI
        }
        public EB.Action spawnComplete = null;
        public CarDB.Recipe CarRecipe = null;
        public MonoBehaviour Parent = null;
        public string locatorTarget = null;
        private UnityEngine.Object _carObj = null;
        private CarDB.Recipe _carRecipe = null;
        private CarDB.EngineCarPartParameter _engineCarPartParameter = null;
        private CarDB.ENGINE_TYPE _engineType;
        /// <summary>
        /// Added to the locator's position, so the car is instantiated one unit above it.
        /// </summary>
        public Vector3 SpawnPoint = new Vector3(0, 1, 0);
        /// <summary>
        /// Stays AI here, so every LOCAL_PLAYER check below is false: visual upgrades get false,
        /// and the rev sampling type comes from PerformanceManager.
        /// </summary>
        public int _playerType = (int)PlayerType.AI;
        
        private void InvokeFinished()
        {
            if (spawnComplete != null)
            {
                spawnComplete();
            }
        }
        
        public void Spawn()
        {
            Parent.StartCoroutine(LoadAsync());
        }
        
        private IEnumerator LoadAsync()
        {
            // Waits for the asynchronous prefab load; _carRecipe and _carObj are set in its
            // callback.
            yield return Parent.StartCoroutine(GetPrefab());
            
            CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(_carRecipe.hash);

            GameObject spawned = null;
            // A failed load still calls InvokeFinished, so a waiting caller is released with no
            // car spawned.
            if (_carObj == null)
            {
                InvokeFinished();
                yield break;
            }
            
            // ------------------------------------------------------------
            // Position & Construct
            // ------------------------------------------------------------
            GameObject playerLocator = GameObject.Find(locatorTarget);

			// Creates the locator when the scene has none, so the car always has a parent to sit
			// under and be found through.
			if(playerLocator == null)
			{
				playerLocator = new GameObject(locatorTarget);
			}
			
            // Fixed to GARAGE, so the centring branch below always runs and engine sound is always
            // disabled.
            CarDB.ENVIRONMENT_TYPE envType = CarDB.ENVIRONMENT_TYPE.GARAGE;

            spawned = GameObject.Instantiate(_carObj, playerLocator.transform.position + SpawnPoint, playerLocator.transform.rotation) as GameObject;

            // The spawned car is not saved into the scene in the editor.
            spawned.hideFlags = HideFlags.DontSaveInEditor;
            spawned.transform.parent = playerLocator.transform;
            spawned.transform.localRotation = Quaternion.identity;

            CarEngine carEngine = null;
            CarCreator carCreator = null;
            CarData carData = spawned.GetComponent<CarData>();

            if (carData != null)
            {
                // Removes the CarData component from the spawned copy; Destroy completes at the
                // end of the frame.
                Destroy(carData);
            }

            carEngine = spawned.GetComponent<CarEngine>();
            
            MeshCollider meshCollider = spawned.GetComponent<MeshCollider>();
            if (envType == CarDB.ENVIRONMENT_TYPE.GARAGE)
            {
                // Moves the car so its collider's centre sits over the locator in X and Z while
                // keeping Y. A collider centre at local (0.2, 0.5, -0.3) gives an offset of (0.2,
                // 0, -0.3) and a shift of (-0.2, 0, 0.3). X and Z are then frozen, so physics can
                // only move the car vertically.
                Vector3 centerOffset = Vector3.Scale(playerLocator.transform.InverseTransformPoint(meshCollider.bounds.center), new Vector3(1.0f, 0.0f, 1.0f));
                // Snap Local Position to X,Z Coordinate of ColliderCenter (Keep On Origin/Floor Level Y-0)
                spawned.transform.localPosition += -centerOffset;
                spawned.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
            }

            // Turn on Physics to trigger contact shadow placement (need this when spawning into the world at 0,0,0...y matter?)
            spawned.GetComponent<Rigidbody>().isKinematic = false;
            // Gravity stays off until visual upgrades are built, then is turned on so the car can
            // drop from its one-unit offset.
            spawned.GetComponent<Rigidbody>().useGravity = false;
            
            // ------------------------------------------------------------
            // Recipe Setup - Assembly (Wheels, Suspension, Collision Mesh, Mesh)
            // ------------------------------------------------------------
            carCreator = spawned.GetComponent<CarCreator>();
            if (carCreator)
            {
                carCreator.Initialize(carMetaData);

                yield return carCreator.AssembleCarFromDB(false, "plCar");
            }
            else
            {
                EB.Debug.LogError("OOOPS - CarCreator does not exist");
            }

            // ------------------------------------------------------------
            // Visual Upgrade Setup - Replacing part scripts, spoilers, etc
            // ------------------------------------------------------------
            yield return carCreator.BuildVisualUpgrades(_carRecipe, envType, _playerType == (int)PlayerType.LOCAL_PLAYER, null);

            // Enabled only once assembly and visual upgrades have finished.
            spawned.GetComponent<Rigidbody>().useGravity = true;
  
            
            // ------------------------------------------------------------
            // Performance Upgrade Installation
            // ------------------------------------------------------------
            CarPerformanceUpgrade carPerformanceUpgrade = spawned.AddComponent<CarPerformanceUpgrade>();

            bool disablePhysics = false;
            bool fixUpdateCarEngine = false;
            // The engine is initialised in garage mode with physics left enabled, using the same
            // metadata as CarCreator.
            carEngine.Initialize(envType == CarDB.ENVIRONMENT_TYPE.GARAGE, disablePhysics, disablePhysics, fixUpdateCarEngine, carMetaData);
            carEngine.CarVisuals.Active = true;

            // True whenever envType is GARAGE, which it always is here; the && binds tighter than
            // the ||.
            bool disableEngineSound = envType == CarDB.ENVIRONMENT_TYPE.GARAGE || _playerType == (int)PlayerType.LOCAL_PLAYER && PerformanceManager.Instance.SlowDevice;
            CarDB.REV_SAMPLING_TYPE revSamplingType = CarDB.REV_SAMPLING_TYPE.SAMPLING_24;
            if (_playerType != (int)PlayerType.LOCAL_PLAYER)
            {
                revSamplingType = (CarDB.REV_SAMPLING_TYPE)PerformanceManager.Instance.AudioSamplingRate;
            }
            carEngine.SetupPerformanceUpgrades(_carRecipe, _engineType, _engineCarPartParameter, disableEngineSound, revSamplingType);
            carEngine.SetupSuspension(_carRecipe);

            spawned.AddComponent<CarReflection>();

            GameObject model = EB.Util.GetObjectExactMatch(playerLocator, "Model");
            // Model is looked up by exact name anywhere under the locator.
            CarProxy.GenerateCarProxy(model, _playerType == (int)PlayerType.LOCAL_PLAYER);

            // turn wheels
            carEngine.TurnFrontWheels(Tuning.Instance.GarageFLWheelAngle, Tuning.Instance.GarageFRWheelAngle);
            // Steer and roll angles for both front wheels come from Tuning's garage settings.
            carEngine.RollFrontWheels(Tuning.Instance.GarageFLWheelRollAngle, Tuning.Instance.GarageFRWheelRollAngle);

            GameObject rightTailLight = EB.Util.GetObjectExactMatch(model, "brakeflare_r01");
            GameObject rightHeadLight = EB.Util.GetObjectExactMatch(model, "Lensflare_Right");
            int fxLayer = LayerMask.NameToLayer("fx");

            // Light trail effects are added only when the named flare objects exist, parented to
            // the model so they move with it.
            if (rightTailLight != null)
            {
                GameObject rightTailLightTrail = (GameObject)GameObject.Instantiate(Resources.Load("fx/particles/fx_taillight_trail"), rightTailLight.transform.position, rightTailLight.transform.rotation);
                rightTailLightTrail.transform.parent = model.transform;
            }

            if (rightHeadLight != null)
            {
                GameObject rightHeadLightTrail = (GameObject)GameObject.Instantiate(Resources.Load("fx/particles/fx_headlight_trail"), rightHeadLight.transform.position, rightHeadLight.transform.rotation);
                rightHeadLightTrail.transform.parent = model.transform;
            }

            carCreator.SetupForGameplay(_playerType == (int)PlayerType.LOCAL_PLAYER);

            // spawnComplete fires last, after gameplay setup; the offline build starts waiting on
            // the shadow and framing only once this runs.
            InvokeFinished();
		}
        
        /// <summary>
        /// Loads the recipe's prefab asynchronously and fills _carRecipe, _carObj and the engine
        /// fields that LoadAsync needs. A null recipe logs and leaves _carObj null.
        /// </summary>
        private IEnumerator GetPrefab()
        {
            CarDB.Recipe recipe = CarRecipe;
            if (recipe == null)
            {
                EB.Debug.LogError("No recipe given to SpawnCarFromRecipe!");
                yield break;
            }
            
            _engineCarPartParameter = new CarDB.EngineCarPartParameter();
            
            _engineType = CarDB.GetCarMetaData(recipe.hash).EngineType;
            
            UnityEngine.Object loadedObj = null;

            yield return EB.Assets.LoadAsync<UnityEngine.Object>(recipe.PrefabPath, delegate(UnityEngine.Object asset) {
				_carRecipe = recipe;
                _carObj = asset;
                
                EB.Assets.Unload(recipe.PrefabPath);
            }, true);

            // Logged here; LoadAsync then reports completion without spawning.
            if(_carObj == null)
            {
                Debug.LogError("Was not able to load car prefab: " + recipe.PrefabPath);
            }
        }
	}
}
