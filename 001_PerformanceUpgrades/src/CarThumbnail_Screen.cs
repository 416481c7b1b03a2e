/*
 * Runs a tool screen that renders car thumbnails through a CarThumbnailGenerator found on the same
 * object. Two pairs of arrows step through two indices, one into the CarDB metadata list and one
 * into the player's owned cars, and UpdateCar shows the friendly name for each. The generate
 * buttons start coroutines that call the generator, poll a local done flag once per frame until
 * its callback delivers a texture, and then show that texture on the CarInfo UITexture. The
 * progress label is written both by the generator's StatusUpdated event and by the coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarThumbnail_Screen : Window
{
    /// <summary>
    /// Index into CarDB.GetCarMetaDataList(). The arrows keep it between 0 and totalCarDBCars - 1.
    /// </summary>
    public int toggleDefaultRecipeIndex;

    /// <summary>
    /// Index into OwnedCarsManager.Instance.OwnedCars. It is clamped to the current owned count
    /// before every use.
    /// </summary>
    public int toggleOwnedCarIndex;

    public int totalCarDBCars;

    public int totalOwnedCars;

    private UILabel errorsLabel;

    private CarThumbnailGenerator _carThumbnailGenerator;

    /// <summary>
    /// Stays negative until SetupWindow records the label's printed height, so that height is
    /// captured only once per instance, while the label still holds its initial text.
    /// </summary>
    private float errorsLabelOriginalHeight = -1f;

    protected override void SetupWindow()
    {
        base.SetupWindow();
        errorsLabel = EB.Util.FindComponentUnder<UILabel>(gameObject, "ErrorsLabel");
        _carThumbnailGenerator = EB.Util.FindComponent<CarThumbnailGenerator>(gameObject);
        // Generator status messages go straight to ProgressLabel, so they can overwrite the
        // coroutines' own progress text.
        _carThumbnailGenerator.StatusUpdated += delegate (string status)
        {
            EB.UIUtils.SetLabelContents(gameObject, "ProgressLabel", status, true);
        };
        if (errorsLabelOriginalHeight < 0f)
        {
            errorsLabelOriginalHeight = errorsLabel.printedSize.y;
            errorsLabel.text = string.Empty;
        }
        // The CarDB count is read once here and bounds the default-recipe right arrow. The owned
        // count, by contrast, is read again each time it is clamped.
        totalCarDBCars = CarDB.GetCarMetaDataList().Count;
        totalOwnedCars = OwnedCarsManager.Instance.OwnedCars.Count;
        SetupCarInfos();
    }

    protected override void WindowReady()
    {
        // The alignment pass is deferred one frame. Reposition and base.WindowReady then run
        // inside a SafeAction bound to this window.
        EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, delegate
        {
            AlignUIElements alignUIElements = EB.Util.FindComponent<AlignUIElements>(gameObject);
            if (alignUIElements != null)
            {
                alignUIElements.Reposition();
                base.WindowReady();
            }
        }));
    }

    private void SetupCarInfos()
    {
        GameObject objectExactMatch = EB.Util.GetObjectExactMatch(gameObject, "CarInfo");
        GameObject objectExactMatch2 = EB.Util.GetObjectExactMatch(objectExactMatch, "DefaultRecipeContainer");
        GameObject objectExactMatch3 = EB.Util.GetObjectExactMatch(objectExactMatch2, "LeftArrow");
        UIEventListener.Get(objectExactMatch3).onClick += delegate
        {
            // The default arrows stop at the ends instead of clamping. With 10 CarDB cars, index 9
            // ignores a right click and index 0 ignores a left click, and UpdateCar runs only when
            // the index actually moves.
            if (toggleDefaultRecipeIndex > 0)
            {
                toggleDefaultRecipeIndex--;
                UpdateCar();
            }
        };
        GameObject objectExactMatch4 = EB.Util.GetObjectExactMatch(objectExactMatch2, "RightArrow");
        UIEventListener.Get(objectExactMatch4).onClick += delegate
        {
            if (toggleDefaultRecipeIndex < totalCarDBCars - 1)
            {
                toggleDefaultRecipeIndex++;
                UpdateCar();
            }
        };
        GameObject objectExactMatch5 = EB.Util.GetObjectExactMatch(objectExactMatch, "OwnedRecipeContainer");
        GameObject objectExactMatch6 = EB.Util.GetObjectExactMatch(objectExactMatch5, "LeftArrow");
        UIEventListener.Get(objectExactMatch6).onClick += delegate
        {
            // The owned arrows always move the index and then clamp it, so UpdateCar runs even at
            // the ends. With 3 owned cars, index 2 plus a right click gives 3, which clamps back
            // to 2.
            toggleOwnedCarIndex--;
            toggleOwnedCarIndex = Mathf.Clamp(toggleOwnedCarIndex, 0, OwnedCarsManager.Instance.OwnedCars.Count - 1);
            UpdateCar();
        };
        GameObject objectExactMatch7 = EB.Util.GetObjectExactMatch(objectExactMatch5, "RightArrow");
        UIEventListener.Get(objectExactMatch7).onClick += delegate
        {
            toggleOwnedCarIndex++;
            toggleOwnedCarIndex = Mathf.Clamp(toggleOwnedCarIndex, 0, OwnedCarsManager.Instance.OwnedCars.Count - 1);
            UpdateCar();
        };
        // This fills both name labels once, so they show the starting indices before any arrow is
        // pressed.
        UpdateCar();
        GameObject objectExactMatch8 = EB.Util.GetObjectExactMatch(gameObject, "GenerateThumbsButton");
        SharedComponentButtonInputHandler sharedComponentButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(objectExactMatch8);
        SharedComponentButtonInputHandler sharedComponentButtonInputHandler2 = sharedComponentButtonInputHandler;
        // Delegate.Combine adds this handler to any onClick handlers already present rather than
        // replacing them. Each click starts a new coroutine, so repeated clicks can run several
        // builds at once.
        sharedComponentButtonInputHandler2.onClick = (EB.Action<GameObject>)Delegate.Combine(sharedComponentButtonInputHandler2.onClick, (EB.Action<GameObject>)delegate
        {
            StartCoroutine(BuildDefaultRecipeThumb());
        });
        GameObject objectExactMatch9 = EB.Util.GetObjectExactMatch(gameObject, "GenerateOwnedThumbButton");
        sharedComponentButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(objectExactMatch9);
        SharedComponentButtonInputHandler sharedComponentButtonInputHandler3 = sharedComponentButtonInputHandler;
        sharedComponentButtonInputHandler3.onClick = (EB.Action<GameObject>)Delegate.Combine(sharedComponentButtonInputHandler3.onClick, (EB.Action<GameObject>)delegate
        {
            StartCoroutine(BuildOwnedRecipeThumb());
        });
        GameObject objectExactMatch10 = EB.Util.GetObjectExactMatch(gameObject, "GenerateAllThumbsButton");
        sharedComponentButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(objectExactMatch10);
        SharedComponentButtonInputHandler sharedComponentButtonInputHandler4 = sharedComponentButtonInputHandler;
        sharedComponentButtonInputHandler4.onClick = (EB.Action<GameObject>)Delegate.Combine(sharedComponentButtonInputHandler4.onClick, (EB.Action<GameObject>)delegate
        {
            StartCoroutine(BuildAllThumbs());
        });
        GameObject objectExactMatch11 = EB.Util.GetObjectExactMatch(gameObject, "GenerateActiveThumbButton");
        sharedComponentButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(objectExactMatch11);
        SharedComponentButtonInputHandler sharedComponentButtonInputHandler5 = sharedComponentButtonInputHandler;
        sharedComponentButtonInputHandler5.onClick = (EB.Action<GameObject>)Delegate.Combine(sharedComponentButtonInputHandler5.onClick, (EB.Action<GameObject>)delegate
        {
            StartCoroutine(BuildActiveThumb());
        });
        GameObject objectExactMatch12 = EB.Util.GetObjectExactMatch(gameObject, "CloseScreenButton");
        sharedComponentButtonInputHandler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(objectExactMatch12);
        SharedComponentButtonInputHandler sharedComponentButtonInputHandler6 = sharedComponentButtonInputHandler;
        sharedComponentButtonInputHandler6.onClick = (EB.Action<GameObject>)Delegate.Combine(sharedComponentButtonInputHandler6.onClick, (EB.Action<GameObject>)delegate
        {
            CloseWindow();
        });
        // The progress label is cleared after UpdateCar, so the screen starts with no status text.
        EB.UIUtils.SetLabelContents(gameObject, "ProgressLabel", string.Empty, true);
    }

    private void UpdateCar()
    {
        GameObject objectExactMatch = EB.Util.GetObjectExactMatch(gameObject, "CarInfo");
        GameObject objectExactMatch2 = EB.Util.GetObjectExactMatch(gameObject, "DefaultRecipeContainer");
        GameObject objectExactMatch3 = EB.Util.GetObjectExactMatch(gameObject, "OwnedRecipeContainer");
        // UpdateCar reads the default recipe by index and the owned car's metadata through its
        // recipe hash, then writes each friendly name into the Label under its container.
        CarDB.CarMetaData carMetaData = CarDB.GetCarMetaDataList()[toggleDefaultRecipeIndex];
        // The index is clamped again here because the owned list can change size while the screen
        // is open.
        toggleOwnedCarIndex = Mathf.Clamp(toggleOwnedCarIndex, 0, OwnedCarsManager.Instance.OwnedCars.Count - 1);
        int hash = OwnedCarsManager.Instance.OwnedCars[toggleOwnedCarIndex].recipe.hash;
        CarDB.CarMetaData carMetaData2 = CarDB.GetCarMetaData(hash);
        EB.UIUtils.SetLabelContents(objectExactMatch2, "Label", carMetaData.friendlyName, true);
        EB.UIUtils.SetLabelContents(objectExactMatch3, "Label", carMetaData2.friendlyName, true);
    }

    private IEnumerator BuildAllThumbs()
    {
        GameObject carInfo = EB.Util.GetObjectExactMatch(gameObject, "CarInfo");
        UITexture carTex = EB.Util.FindComponent<UITexture>(carInfo);
        List<CarDB.CarMetaData> carMDList = CarDB.GetCarMetaDataList();
        // Builds one thumbnail per CarDB entry, strictly one after another: the next build starts
        // only after the previous callback has set done. Each result replaces the texture shown on
        // CarInfo.
        for (int i = 0; i < carMDList.Count; i++)
        {
            EB.UIUtils.SetLabelContents(gameObject, "ProgressLabel", $"Generate thumbnail {i + 1}/{carMDList.Count}", true);
            CarDB.CarMetaData carMD = carMDList[i];
            bool done = false;
            // Only this batch path wraps the callback in BlockingUiAction with the UiAnimation
            // flag; the single-build coroutines add and remove that blocker around the whole wait.
            _carThumbnailGenerator.BuildOfflineCarThumbnail(carMD, BlockingUiAction.Wrap(this, FastBlockerFlag.UiAnimation, delegate (Texture2D tex)
            {
                carTex.mainTexture = tex;
                done = true;
            }));
            while (!done)
            {
                yield return null;
            }
            // One extra frame passes after each texture arrives before the next car starts.
            yield return null;
        }
    }

    private void AddCarVisuals(GameObject carInstance)
    {
        CarVisuals carVisuals = carInstance.AddComponent<CarVisuals>();
        carVisuals.SetupLightProbeAnchor();
    }

    private bool TryRemoveAnamorphs(GameObject carInstance)
    {
        GameObject[] objects = EB.Util.GetObjects(carInstance, "anamorph");
        int num = 0;
        GameObject[] array = objects;
        foreach (GameObject gameObject in array)
        {
            gameObject.SetActive(false);
            num++;
        }
        return num > 0;
    }

    private IEnumerator BuildActiveThumb()
    {
        // The UiAnimation blocker is removed only after the callback has set done, so it stays in
        // place for the whole capture.
        BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation);
        GameObject carInfo = EB.Util.GetObjectExactMatch(gameObject, "CarInfo");
        UITexture carTex = EB.Util.FindComponent<UITexture>(carInfo);
        bool done = false;
        EB.UIUtils.SetLabelContents(gameObject, "ProgressLabel", "Take Screenshot ...", true);
        // The target is whatever object carries the "Player" tag, and null is passed as the
        // generator's first argument.
        GameObject targetCar = GameObject.FindGameObjectWithTag("Player");
        _carThumbnailGenerator.BuildCustomCarThumbnailForActiveCar(null, targetCar, delegate (Texture2D tex)
        {
            carTex.mainTexture = tex;
            done = true;
        });
        while (!done)
        {
            yield return null;
        }
        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation);
        EB.UIUtils.SetLabelContents(gameObject, "ProgressLabel", "Done", true);
    }

    private IEnumerator BuildDefaultRecipeThumb()
    {
        BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation);
        // The recipe is read at the index current when the click starts; later arrow presses do
        // not change a build that is already running.
        CarDB.CarMetaData carMD = CarDB.GetCarMetaDataList()[toggleDefaultRecipeIndex];
        GameObject carInfo = EB.Util.GetObjectExactMatch(gameObject, "CarInfo");
        UITexture carTex = EB.Util.FindComponent<UITexture>(carInfo);
        bool done = false;
        EB.UIUtils.SetLabelContents(gameObject, "ProgressLabel", "Take Screenshot ...", true);
        _carThumbnailGenerator.BuildOfflineCarThumbnail(carMD, delegate (Texture2D tex)
        {
            carTex.mainTexture = tex;
            done = true;
        });
        while (!done)
        {
            yield return null;
        }
        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation);
        EB.UIUtils.SetLabelContents(gameObject, "ProgressLabel", "Done", true);
    }

    private IEnumerator BuildOwnedRecipeThumb()
    {
        BusyBlockerManager.Instance.AddBlocker(FastBlockerFlag.UiAnimation);
        // The clamp uses OwnedCars.Count but indexes OwnedCarIds, so the two lists must have
        // matching length and order.
        toggleOwnedCarIndex = Mathf.Clamp(toggleOwnedCarIndex, 0, OwnedCarsManager.Instance.OwnedCars.Count - 1);
        string carId = OwnedCarsManager.Instance.OwnedCarIds[toggleOwnedCarIndex];
        GameObject carInfo = EB.Util.GetObjectExactMatch(gameObject, "CarInfo");
        UITexture carTex = EB.Util.FindComponent<UITexture>(carInfo);
        bool done = false;
        EB.UIUtils.SetLabelContents(gameObject, "ProgressLabel", "Take Screenshot ...", true);
        // The generator receives the car id rather than metadata, so this thumbnail reflects that
        // owned car's own recipe.
        _carThumbnailGenerator.BuildCustomCarThumbnail(carId, delegate (Texture2D tex)
        {
            carTex.mainTexture = tex;
            done = true;
        });
        while (!done)
        {
            yield return null;
        }
        BusyBlockerManager.Instance.RemoveBlocker(FastBlockerFlag.UiAnimation);
        EB.UIUtils.SetLabelContents(gameObject, "ProgressLabel", "Done", true);
    }

    private void ReportError(string s)
    {
        string text = errorsLabel.text;
        text += s;
        errorsLabel.text = text;
        while (errorsLabel.printedSize.y > errorsLabelOriginalHeight)
        {
            text = text.Substring(1);
            errorsLabel.text = text;
        }
    }
}
