/*
 * Shows a car performance upgrade stage that is ready to buy, and runs its purchase. SetupWindow
 * reads the init info passed in by the opener and resolves the owned car record. It then caches
 * the stat rows and the points display, and fills both from the upgrade part data; that order is
 * needed because both setup steps read the cached fields. A click starts a soft-currency purchase
 * through the upgrade manager. On success the callback closes with a refresh request; otherwise
 * the transaction's failure reason picks a popup, and missing soft currency or upgrade points
 * offers a retry with a hard-currency top-up.
 */
using UnityEngine;

using System.Collections.Generic;

namespace PerformanceUpgrades
{
	public class PerformanceUpgradeStage_ReadyToUpgrade_Overlay : Window, IPerformanceUpgradeOverlay
	{
		/// <summary>
		/// Set from the window's init data in SetupWindow. It carries the car upgrade state,
		/// category and part data that every later step reads.
		/// </summary>
		public PerformanceUpgradeBase_Overlay.InitInfo initInfo;
		public OwnedCarsManager.CarRecord CarRecord;
		public CarDB.CarMetaData CarMetaData;
		public UpgradeAttributeData UpgradeAttributeData;

		/// <summary>
		/// Filled by CacheReferences in the order GetSortedChildren returns, so row i shows the
		/// i-th display stat delta.
		/// </summary>
		List<UpgradeStatItem> _upgradeStatItems;
		UpgradePointsDisplay _upgradePointsDisplay;

		// IPerformanceUpgradeOverlay
		public void HandleActionClick()
		{
			// A click always starts with soft currency; the hard-currency top-up is only tried
			// after the player confirms the insufficient-funds prompt.
			DoPurchase( PerformanceUpgradeManager.PURCHASE_TYPE.SOFT_CURRENCY );
		}

		protected override void SetupWindow()
		{
			base.SetupWindow();

			// The `as` cast leaves initInfo null when the data is of another type, and the check
			// below then closes the window at once.
			if( windowInfo.initData != null && windowInfo.initData.data != null )
				initInfo = windowInfo.initData.data as PerformanceUpgradeBase_Overlay.InitInfo;

			if( initInfo == null )
			{
				EB.Debug.LogError( "{0} > No valid data passed in to open this popup! Closing ...", this.GetType().Name );
				CloseWindow();
				return;
			}

			// The car id from the upgrade state must name an owned car, because CarRecord is
			// dereferenced on the next line without a check.
			CarRecord = OwnedCarsManager.Instance.GetCar( initInfo.CarUpgradeState.CarId );
			CarMetaData = CarDB.GetCarMetaData( CarRecord.recipe.hash );
			UpgradeAttributeData = CarRecord.recipe.PerformanceUpgradeAttributeData;

			CacheReferences();
			SetupUpgradeStats();
			SetupUpgradePoints();
		}

		/// <summary>
		/// Closes with a CloseInfo of type RefreshData as close data, and this window's name as the
		/// source, so whatever receives it can tell which window closed and that a data refresh was
		/// asked for.
		/// </summary>
		void CloseAndRefreshParent()
		{
			WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
			initInfo.sourceName = this.windowInfo.name;

			PerformanceUpgradeBase_Overlay.CloseInfo closeInfo = new PerformanceUpgradeBase_Overlay.CloseInfo();
			closeInfo.CloseType = PerformanceUpgradeBase_Overlay.CloseType.RefreshData;
			initInfo.data = closeInfo;

			CloseWindow( initInfo );
		}

		/// <summary>
		/// Sends the purchase for the car id and category to the manager. The result callback is
		/// wrapped by BlockingUiAction with this window and the ServerTransaction blocker flag.
		/// </summary>
		void DoPurchase( PerformanceUpgradeManager.PURCHASE_TYPE purchaseType )
		{
			EB.Debug.Log( "{0} > DoPurchase > PurchaseType: '{1}' ", this.GetType().Name, purchaseType );

			if( initInfo == null || initInfo.UpgradePartData == null )
			{
				EB.Debug.LogError( "{0} > DoPurchase > Invalid data. Close and refresh ...");
				CloseAndRefreshParent();
				return;
			}

			string carId = initInfo.UpgradePartData.CarId;
			PerformanceUpgradeManager.Instance.PurchaseStageUpgrade(
				carId
				, initInfo.UpgradeCategory
				, purchaseType
				, false
				, false
				, BlockingUiAction.Wrap<string, CarUpgradeTransaction>(
					this
					, FastBlockerFlag.ServerTransaction
					, (string err
					, CarUpgradeTransaction transaction) =>
					{
						// A non-empty error string takes precedence, and the transaction object is
						// not read on that path.
						if( !string.IsNullOrEmpty( err ) )
						{
							WindowManager.Instance.ShowError( err );
							CloseAndRefreshParent();
						}
						else
						{
							// The transaction came back but did not complete, so FailReason picks
							// the popup. Only some branches close the window.
							if( !transaction.TransactionComplete )
							{
								EB.Debug.LogWarning( "{0} > DoPurchase > TransactionFailureReason: '{1}'", this.GetType().Name, transaction.FailReason );

								switch( transaction.FailReason )
								{
									case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_HARD_CURRENCY:
									{
										Generic_Popup.Open(
											"ID_UI_PURCHASE_INSUFFICIENT_FUNDS_TITLE"
											, "ID_UI_PURCHASE_INSUFFICIENT_FUNDS_BODY"
											, true
											, new string[] { "ID_UI_OK" }
											, EB.SafeAction.Wrap<int>(this, (int buttonIdx) =>
											{
												// Only one button (OK, index 0) exists; pressing it
												// closes this window and then opens the currency
												// store.
												if( buttonIdx == 0 )
												{
													CloseWindow();
													HandleGotoStore();
												}
											})
										);
									}
									break;

									case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_NON_HARD_CURRENCY:
									case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_UPGRADE_POINTS:
									{
										// HCReplacement is cast to int and formatted into the
										// yes/no prompt text.
										int hcCost = (int)transaction.HCReplacement;

										string textId = EB.Localizer.Format( "ID_UI_PURCHASE_CURRENCY_REPLACEMENT_BOTH", hcCost );

										Generic_Popup.Open(
											"ID_UI_PURCHASE_INSUFFICIENT_FUNDS_TITLE"
											, textId
											, true
											, new string[] {
												"ID_UI_YES",
												"ID_UI_NO"
											}
											, EB.SafeAction.Wrap<int>(this, (int buttonIndex) =>
											{
												EB.Debug.Log( "{0} > DoPurchase > '{1}' > buttonIndex: {2} ", this.GetType().Name, transaction.FailReason, buttonIndex );
												// Yes re-enters DoPurchase with
												// SOFT_WITH_HARD_TOP_UP, so a further failure comes
												// back through this same switch. No leaves the
												// window open.
												if( buttonIndex == 0 ) // Yes, buy with hard currency
												{
													DoPurchase( PerformanceUpgradeManager.PURCHASE_TYPE.SOFT_WITH_HARD_TOP_UP );
												}
											})
										);
									}
									break;

									case CarUpgradeTransaction.TransactionFailureReason.INSUFFICIENT_USER_LEVEL:
									{
										// NOTE: According to the design, only stage upgrades are supposed to be level capped.
										EB.Debug.LogError( "Error: According to the design, only stage upgrades are supposed to be level capped." );

										// The message shows the level needed for the next stage,
										// taken from the part data, and the window stays open.
										string textId = EB.Localizer.Format( "ID_UI_PERF_UPGRADE_LEVEL_LOCKED", initInfo.UpgradePartData.NextStageLevelNeeded );

										Generic_Popup.Open(
											"ID_UI_ERROR_TITLE",
											textId,
											true,
											new string[] {
												"ID_UI_OK"
											},
											null
										);
									}
									break;

									case CarUpgradeTransaction.TransactionFailureReason.UPGRADE_NOT_FOUND:
									{
										Generic_Popup.Open(
											"ID_UI_ERROR_TITLE",
											"ID_UI_PERF_UPGRADE_NOT_FOUND",
											true,
											new string[] {
												"ID_UI_OK"
											},
											null
										);
										// The popup opens first and then this window closes; no
										// refresh request is sent on this path.
										CloseWindow();
									}
									break;

									case CarUpgradeTransaction.TransactionFailureReason.NEEDS_MECHANIC:
									{
										// The busy popup is built from the current init info, and
										// this window stays open behind it.
										ShowMechanicsBusyPopup();
									}
									break;

									case CarUpgradeTransaction.TransactionFailureReason.OVER_MAX_UPGRADE_STAGES:
									{
										// Full only when the current stage count equals the max.
										// Any other case, such as current 3 with max 5 while the
										// purchase would go past it, picks the over-capacity text.
										bool isFull = ( initInfo.CarUpgradeState.CurrentUpgradeStages == initInfo.CarUpgradeState.MaxUpgradeStages );
										string labelText = isFull ? "ID_UI_UPGRADE_CAPACITY_FULL" : "ID_UI_UPGRADE_OVER_CAPACITY";
										WindowManager.Instance.ShowError( "ID_UI_UPGRADE_CAPACITY", labelText );
										CloseAndRefreshParent();
									}
									break;

									// UNKNOWN and every unlisted reason share the generic error
									// popup, and close without a refresh.
									case CarUpgradeTransaction.TransactionFailureReason.UNKNOWN:
									default:
									{
										Generic_Popup.Open(
										"ID_UI_ERROR_TITLE",
										"ID_UI_PERF_UPGRADE_UNKNOWN_ERROR",
										true,
										new string[] {
												"ID_UI_OK"
											},
										null
										);
										CloseWindow();
									}
									break;
								}
							}
							else
							{
								// Success plays the purchase sound and closes with a RefreshData
								// request.
								UIAudioManager.Instance.PlayAudio( "ff7_ui_buy_soft_currency", AudioEmitter.PlayMode.Restart );
								CloseAndRefreshParent();
							}
						}
					}
				)
			);
		}

		void ShowMechanicsBusyPopup()
		{
			PerformanceUpgradePart_Popup.InitInfo popUpInitInfo = new PerformanceUpgradePart_Popup.InitInfo();
			popUpInitInfo.UpgradeCategory = initInfo.UpgradeCategory;
			popUpInitInfo.CarUpgradeState = initInfo.CarUpgradeState;
			// The part data is looked up again from the upgrade state by category, rather than
			// reused from initInfo.UpgradePartData.
			popUpInitInfo.UpgradePartData = initInfo.CarUpgradeState.GetUpgradeData( initInfo.UpgradeCategory );

			List<MechanicsManager.MechanicInfo> mechanics = PerformanceUpgradeManager.Instance.MechanicsManager.GetSortedMechanics();
			MechanicsManager.MechanicInfo mechanicInfo = null;
			// The first mechanic of the sorted list is passed on; an empty list gives the popup a
			// null Mechanic.
			if( mechanics.Count > 0 )
			{
				mechanicInfo = mechanics[ 0 ];
			}

			popUpInitInfo.Mechanic = mechanicInfo;

			WindowManager.WindowInitInfo info = new WindowManager.WindowInitInfo();
			info.sourceName = this.GetType().Name;
			info.data = popUpInitInfo;
			WindowManager.Instance.Open( FastWindowLayer.Popup, "PerformanceUpgradeMechanicsBusy_Popup", info, null, false );
		}

		void HandleGotoStore()
		{
			WindowManager.Instance.Open( FastWindowLayer.Popup, "CurrencyStore_Screen", (WindowManager.WindowInitInfo)null, null, false );
		}

		void CacheReferences()
		{
			// Rows are the children named "UpgradeStat" under the object named exactly "Stats". A
			// child without an UpgradeStatItem adds a null entry, which SetupUpgradeStats logs and
			// skips.
			List<GameObject> children = EB.Util.GetSortedChildren( EB.Util.GetObjectExactMatch( gameObject, "Stats" ), "UpgradeStat" );
			_upgradeStatItems = new List<UpgradeStatItem>();

			_upgradePointsDisplay = EB.Util.FindComponentUnder<UpgradePointsDisplay>( gameObject, "UpgradePointsDisplay" );

			foreach( GameObject child in children )
			{
				_upgradeStatItems.Add( EB.Util.FindComponent<UpgradeStatItem>( child ) );
			}
		}

		/// <summary>
		/// Each cost label and its icon are shown only when that cost is above zero. For example, a
		/// soft cost of 500 with an upgrade point cost of 0 shows only the soft currency pair, and
		/// the aligner then repositions what is visible.
		/// </summary>
		void SetupInstallPriceTagText( GameObject container )
		{
			GameObject label_sc = EB.Util.GetObjectExactMatch( container, "SoftCurrencyLabel" );
			GameObject icon_sc = EB.Util.GetObjectExactMatch( container, "SoftCurrencyIcon" );

			GameObject label_uc = EB.Util.GetObjectExactMatch( container, "UpgradePartsLabel" );
			GameObject icon_uc = EB.Util.GetObjectExactMatch( container, "UpgradePartsIcon" );

			if( label_sc != null )
			{
				label_sc.SetActive( initInfo.UpgradePartData.SoftCurrencyCost > 0 );
				EB.UIUtils.SetLabelContents( label_sc, "SoftCurrencyLabel", initInfo.UpgradePartData.SoftCurrencyCost, true );
			}
			if( icon_sc != null )
			{
				icon_sc.SetActive( initInfo.UpgradePartData.SoftCurrencyCost > 0 );
			}

			if( label_uc != null )
			{
				label_uc.SetActive( initInfo.UpgradePartData.UpgradePointCost > 0 );
				EB.UIUtils.SetLabelContents( container, "UpgradePartsLabel", initInfo.UpgradePartData.UpgradePointCost, true );
			}
			if( icon_uc != null )
			{
				icon_uc.SetActive( initInfo.UpgradePartData.UpgradePointCost > 0 );
			}

			AlignUIElements aligner = EB.Util.FindComponent<AlignUIElements>( container );
			aligner.Reposition();
		}

		void SetupUpgradePoints()
		{
			// Stays 0 when PIIncrease is negative or the part cannot reach the next stage.
			// Otherwise it is the step between the two costs: next 140 minus current 120 gives 20.
			int upgradePointCost = 0;
			// only know how to add onto Projected if it's not a decrease
			if( initInfo.UpgradePartData.PIIncrease >= 0 )
			{
				if( initInfo.UpgradePartData.CanProgressToNextStage )
				{
					upgradePointCost = initInfo.UpgradePartData.NextPerformanceCost - initInfo.UpgradePartData.PerformanceCost;
				}
			}

			_upgradePointsDisplay.SetUpgradePoints( initInfo.CarUpgradeState.CurrentUpgradeStages, initInfo.CarUpgradeState.MaxUpgradeStages, upgradePointCost );
		}

		void SetupUpgradeStats()
		{
			EB.Debug.Log( "{0} > SetupUpgradeStats > {1}", GetType().Name, initInfo.UpgradeCategory.ToString() );

			// Stats compare against the car being upgraded; null metadata is passed on as is.
			CarDB.CarMetaData currentCarMetadata = null;
			if( CarRecord != null
				&& CarRecord.recipe != null )
			{
				currentCarMetadata = CarDB.GetCarMetaData( CarRecord.recipe.Name );
			}

			List<UpgradePartData.DisplayStat> allDisplayStats = initInfo.UpgradePartData.DisplayStats;
			// The deltas come from comparing the display stats against the car's metadata, which
			// may be null, and the summed upgrade attributes.
			List<UpgradePartData.DisplayStatDelta> usedDisplayStatDeltas = UpgradePartData.DisplayStat.CompareToExisting( currentCarMetadata, initInfo.CarUpgradeState.UpgradeAttributeDataTotal, allDisplayStats );

			// Rows past the number of deltas are hidden. With 4 rows and 2 deltas, rows 0 and 1
			// show and rows 2 and 3 are hidden.
			for( int i = 0; i < _upgradeStatItems.Count; i++ )
			{
				UpgradeStatItem item = _upgradeStatItems[i];

				if( item == null )
				{
					EB.Debug.LogError( "{0} > SetupUpgradeStats > _upgradeStatItems[{1}] was null!", GetType().Name, i );
				}
				else if( i < usedDisplayStatDeltas.Count )
				{
					item.SetData( usedDisplayStatDeltas[i] );
					EB.Debug.Log( "{0} > SetupUpgradeStats > display delta: {1}:{2}->{3}", GetType().Name, usedDisplayStatDeltas[i].Name, usedDisplayStatDeltas[i].StartValue, usedDisplayStatDeltas[i].EndValue );
					item.gameObject.SetActive( true );
				}
				else
				{
					item.gameObject.SetActive( false );
				}
			}
		}
	}
}
