/*
 * Shows a car class. Assigning CarClass tints every widget in ClassColorTintables with the tuned
 * class color and sets the optional label to the class name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PerformanceUpgrades
{
	public class CarClassInfo : MonoBehaviour
	{
		#region Fields
		public List<UIWidget> ClassColorTintables;

		public UILabel VehicleClassValueLabel;

		/// <summary>
		/// Nothing is drawn for this default. The display updates only when CarClass is assigned.
		/// </summary>
		CarDB.CAR_CLASS _carClass = CarDB.CAR_CLASS.ONE;
		#endregion Fields


		#region Properties
		public CarDB.CAR_CLASS CarClass
		{
			get
			{
				return _carClass;
			}
			set
			{
				_carClass = value;
				UpdateCarClassDisplay();
			}
		}
		#endregion Properties
		

		#region Private Methods
		private void UpdateCarClassDisplay()
		{
			foreach (UIWidget widget in ClassColorTintables)
			{
				widget.color = UITuning.Instance.GetCarClassColor(CarClass);
			}
			if (VehicleClassValueLabel != null)
			{
				VehicleClassValueLabel.text = CarDB.GetCarClassName(CarClass);
			}
		}
		#endregion Private Methods
	}
}
