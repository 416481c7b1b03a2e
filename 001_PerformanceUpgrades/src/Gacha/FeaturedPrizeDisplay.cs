/*
 * Cycles featured prize car thumbnails through two texture slots, switching between them with "IN"
 * and "OUT" transitions. SetFeaturedPrizes collects thumbnail paths, falling back to a mystery
 * image, and the initial-load state fills both slots. Update then waits for the freshly assigned
 * slot to finish loading before showing it. Each display state loads the next path into the other
 * slot, so one image loads while the other is on screen. Switching needs the hold time to have run
 * out, more than one image, a loaded next texture and no transition still playing.
 */
namespace Gacha
{
	using System.Collections.Generic;
	using UnityEngine;

	public class FeaturedPrizeDisplay : MonoBehaviour
	{
		// -------------------------------------------------------------------
		// PUBLIC METHODS
		
		public void Initialize()
		{
			SetState(State.INITIAL_LOAD);
		}
		
		public void SetFeaturedPrizes(List<EB.Sparx.RedeemerItem> featuredPrizes, float initialDelay)
		{
			carImagePaths.Clear();
			
			// pull out the main textures for each car prize if there is any:
			
			foreach (EB.Sparx.RedeemerItem redeemerItem in featuredPrizes) {
				
				string dataStr = redeemerItem.Data;
				// The first comma-separated field of the prize data is taken as the car name, and
				// the database prefix is added before lookup.
				string[] parts = dataStr.Split(',');
				if (parts.Length > 0) {
					string carPrefab = CarDB.AddCarNamePrefix(parts[0]);
					CarDB.CarMetaData carMetaData = CarDB.GetCarMetaData(carPrefab);
					if (carMetaData == null)
					{
						EB.Debug.LogError("FeaturedPrizeDisplay: Could not find car in database: '{0}'", carPrefab);
					}
					else
					{
						string imgPath = carMetaData.thumbnailBasePath;
						carImagePaths.Add(imgPath);
					}
				}
			}
			
			// An empty image list shows a mystery-car image chosen by screen resolution. Prizes
			// whose cars are missing from the database are skipped, which can leave the list
			// empty.
			if (carImagePaths.Count == 0) {
				carImagePaths.Add("Bundles/UITextures/Gacha/mystery_car_" + UIResolutionManager.Instance.CurrentResolution.ToString().ToUpper());
			}
			// The initial delay lengthens only the first image's hold, because Update clears it
			// right after the first display.
			extraHoldTime = initialDelay;
			SetState(State.INITIAL_LOAD);
		}
		
		// -------------------------------------------------------------------
		// PRIVATE METHODS
		
		private void OnEnable() {}
		
		private void OnDisable() {}
		
		public enum State
		{
			UNINITIALIZED,
			INITIAL_LOAD,
			DISPLAYING1,
			DISPLAYING2,
		};

		/// <summary>
		/// Records the slot that received the most recent path, 0 for the first and 1 for the
		/// second, with -1 before any path is assigned. That slot is the one checked for loading
		/// and shown next.
		/// </summary>
		private int activeTextureIndex = -1;
		private State state = State.UNINITIALIZED;
		private int textureIndex = 0;
		private float timeToDisplayTexture;
		private float extraHoldTime = 0.0f;

		private UITransition transition;
		private UIScalingTextureRef scalingTextureRef1;
		private UIScalingTextureRef scalingTextureRef2;
		private List<string> carImagePaths = new List<string>();

		private void SetState(State nextState)
		{
			state = nextState;
			
			switch (state)
			{
			case State.UNINITIALIZED:
				break;
			// Trace with three paths: the first call puts path 0 into slot 1 (index becomes 0),
			// and the second puts path 1 into slot 2 (index becomes 1). With only one path, both
			// slots receive path 0.
			case State.INITIAL_LOAD:
				AssignNextTexture ();
				AssignNextTexture ();
				break;
			case State.DISPLAYING1:
				transition.PlayTransitionByName ("OUT");
				timeToDisplayTexture = UITuning.Instance.GachaFeaturedPrizeDisplayTimeInSeconds + extraHoldTime;
				AssignNextTexture ();
				break;
			// Continuing the trace: once slot 2 is loaded, "IN" plays and path 2 goes into slot 1.
			// The next switch plays "OUT" and wraps back to path 0 in slot 2.
			case State.DISPLAYING2:
				transition.PlayTransitionByName ("IN");
				timeToDisplayTexture = UITuning.Instance.GachaFeaturedPrizeDisplayTimeInSeconds + extraHoldTime;
				AssignNextTexture ();
				break;
			}
		}
		
		private void AssignNextTexture() {
			if (carImagePaths.Count >= 1) {
				
				// The index wraps to the start once it passes the last path, so the images repeat
				// in a loop.
				if (textureIndex >= carImagePaths.Count) {
					textureIndex = 0;
				}

				if(scalingTextureRef1 != null && scalingTextureRef2 != null)
				{
					if(activeTextureIndex == 0)
					{
						scalingTextureRef2.baseTexturePath = carImagePaths[textureIndex];
						activeTextureIndex = 1;
					}
					else
					{
						scalingTextureRef1.baseTexturePath = carImagePaths[textureIndex];
						activeTextureIndex = 0;
					}
				}
				
				textureIndex++;
			}
		}
		
		private void Awake() {
			transition = EB.Util.FindComponent<UITransition>(gameObject);
			scalingTextureRef1 = EB.Util.FindComponent<UIScalingTextureRef>(gameObject, "TopPrizeTexture");
			scalingTextureRef2 = EB.Util.FindComponent<UIScalingTextureRef>(gameObject, "TopPrizeTexture2");
		}

		private bool IsNextTextureLoaded()
		{
			if(scalingTextureRef1 != null && scalingTextureRef2 != null)
			{
				if(activeTextureIndex == 0)
				{
					return scalingTextureRef1.textureLoaded;
				}
				
				return scalingTextureRef2.textureLoaded;
			}

			return false;
		}
		
		private void DisplayNextTexture() {
			
			if(activeTextureIndex == 0)
			{
				SetState(State.DISPLAYING1);
			}
			else
			{
				SetState(State.DISPLAYING2);
			}
		}
		
		private void Update() {
			
			switch (state) {
			case State.INITIAL_LOAD:
				if (IsNextTextureLoaded())
				{
					DisplayNextTexture();
					extraHoldTime = 0.0f;
				}
				break;
			case State.DISPLAYING1:
			case State.DISPLAYING2:
				
				timeToDisplayTexture -= Time.deltaTime;

				// With a single image, the count test keeps it on screen and no further switch
				// happens.
				if(timeToDisplayTexture <= 0 && carImagePaths.Count > 1 && IsNextTextureLoaded() && !transition.IsPlaying)
				{
					DisplayNextTexture();
				}
				
				break;
			}
		}
		/// -------------------------------------------------------------------
		
	}
}
