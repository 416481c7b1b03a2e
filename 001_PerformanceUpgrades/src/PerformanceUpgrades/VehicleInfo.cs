/*
 * Fills a vehicle panel with a car's name, manufacturer icon, class and potential-upgrade figure,
 * and reports its readiness through the UIDependency callbacks. Start finds the enclosing panel
 * and the icon, then flags ready. SetBaseCarData and SetData both go through ShowForMetaData and
 * then mark the panel for a single-frame update. Both expect Start to have run first, because that
 * is where those references are set.
 */
using UnityEngine;
using System;
using EB;

namespace PerformanceUpgrades {
	/// <summary>
	/// this class provides the panel with information about the current car
	/// </summary>
	public class VehicleInfo : MonoBehaviour, UIDependency {
		UIPanel mainPanel;
		CarManufacturerIcon carManufacturerIcon;

		#region UIDependency
		EB.Action _onReadyCallback, _onDeactivateCallback;
		public EB.Action onReadyCallback { get { return _onReadyCallback; } set { _onReadyCallback = value; } }
		public EB.Action onDeactivateCallback { get { return _onDeactivateCallback; } set { _onDeactivateCallback = value; } }
		bool _isReady;
		public bool IsReady() {
			return isReady;
		}
		private bool isReady {
			get {
				return _isReady;
			}
			// Assigning true fires the ready callback every time, even if the panel was already
			// ready.
			set {
				_isReady = value;
				//fire ready callback
				if (value && onReadyCallback != null) {
					onReadyCallback();
				}
			}
		}
		void OnDisable() {
			//fire deactivate callback
			if (onDeactivateCallback != null) {
				onDeactivateCallback();
			}
		}
		/// <summary>
		/// Destroying an enabled object runs OnDisable before OnDestroy, so the deactivate callback
		/// can fire twice.
		/// </summary>
		void OnDestroy() {
			//fire deactivate callback
			if (onDeactivateCallback != null) {
				onDeactivateCallback();
			}
		}
		#endregion

		void Start() {
			mainPanel = EB.Util.FindComponentUpwards<UIPanel>(gameObject);
			carManufacturerIcon = EB.Util.FindComponentUnder<CarManufacturerIcon>(gameObject,"CarManufacturerIcon");

			//Set Ready when the controller is done initialization
			isReady = true;
		}

		public void SetBaseCarData(string carId) {
			if (carId != null) {
				gameObject.SetActive(true);
				CarDB.CarMetaData metadata = CarDB.GetCarMetaData(carId);
				ShowForMetaData(metadata);
			} else {
				// A null id hides the object, but the panel is still flagged for an update below.
				gameObject.SetActive(false);
			}

			mainPanel.singleFrameUpdate = true;
		}

		public void SetData(UpgradePartData data, string carId) {
			//grab the base car stock data
			OwnedCarsManager.CarRecord ownedCar = null;
			// A null or empty id leaves ownedCar null, so the placeholder branch shows "-" as the
			// class.
			if (!string.IsNullOrEmpty(carId)) {
				ownedCar = OwnedCarsManager.Instance.GetCar(carId);
			}

			CarDB.CarMetaData carMetaData = null;
			if (ownedCar != null) {
				// Metadata comes from the owned car's recipe hash, not from carId itself.
				carMetaData = CarDB.GetCarMetaData(ownedCar.recipe.hash);
			}

			if (carMetaData != null) {
				ShowForMetaData(carMetaData);
				string className = CarDB.GetCarClassName(ownedCar.recipe.CarClass);
				EB.UIUtils.SetLabelContents(this.gameObject, "VehicleClassValueLabel", className, true);
			} else {
				ShowForMetaData(null);
				EB.UIUtils.SetLabelContents(this.gameObject, "VehicleClassValueLabel", "-", true);
			}

			mainPanel.singleFrameUpdate = true;
		}

		void ShowForMetaData(CarDB.CarMetaData displayedCarMetadata) {
			//construct the string
			string displayedModelNameAndManufacturer = "ID_UI_TOPBAR_DEFAULT_RECIPE";

			// Without metadata, staticData stays null and the potential figure falls back to the
			// same placeholder key as the name.
			PerformanceUpgradeManager.StaticCarData staticData = null;
			if (displayedCarMetadata != null) {
				displayedModelNameAndManufacturer = displayedCarMetadata.friendlyName;

				//get static data for max pis
				string trimedCarName = CarDB.TrimCarNamePrefix(displayedCarMetadata.name);
				// The static data lookup uses the car name with its prefix trimmed.
				staticData = PerformanceUpgradeManager.Instance.GetStaticCarData(trimedCarName);
			}
			string potentialUps = Localizer.Format("ID_UI_PERF_POTENTIAL_UPGRADES", new object[] { staticData != null ? staticData.maxPI.ToString() : "ID_UI_TOPBAR_DEFAULT_RECIPE" });

			//emulate it the way a label would work
			EB.UIUtils.SetLabelContents(this.gameObject, "PotentialUpgradesLabel", potentialUps, true);
			EB.UIUtils.SetLabelContents(this.gameObject, "VehicleNameLabel", displayedModelNameAndManufacturer, true);

			//set the icons
			carManufacturerIcon.SetCarMetadata(displayedCarMetadata);
		}
	}
}
