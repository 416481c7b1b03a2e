/*
 * Lets the player edit an alliance emblem recipe in a popup and returns the result to the window
 * that opened it. SetupWindow initializes the preview emblem from the init data and loads the
 * shape atlas. It then wires the Cancel, Scrim, Done and Randomize buttons and builds the scroll
 * view, color palette and tabs in that order. Both tabs share one DynamicScrollView: switching tab
 * swaps its item list and assignment handler and rebuilds it, and _selectedTabType decides whether
 * a palette click recolors the shape or the design. Each edit reads _emblem.Recipe, changes one
 * field and re-initializes _emblem, so the preview holds the working recipe until Done copies it
 * into _initData.
 */
using UnityEngine;
using EB;
using System.Collections.Generic;


public class AllianceEmblemEdit_Popup : Window
{
    /// <summary>
    /// Payload exchanged with the opening window: it arrives through windowInfo.initData.data and,
    /// on Done, goes back with Recipe replaced by the edited one.
    /// </summary>
    public class InitData
    {
        public AllianceEmblemHelper.Recipe Recipe;
        public int Division;
    }

    private const string EmblemShapeAtlasPath = "Atlases/RefCrewEmblemShapeAtlasPrefab";
    /// <summary>
    /// Fixed count of design sprites. Design list entries and random design picks both run from 1
    /// to this value, while the shape count comes from the atlas.
    /// </summary>
    public const int NUM_EMBLEM_DESIGNS = 12;

    private InitData _initData;
    AllianceEmblem _emblem;

    UIPanel _memberListScrollViewPanel;
    DynamicScrollView _dynamicScrollView;

    UIAtlas _emblemShapeAtlas;

    List<AllianceEmblemColor> _colors = new List<AllianceEmblemColor>();

    /// <summary>
    /// Active tab; OnColorClicked uses it to choose which recipe color to change. InitializeTabs
    /// starts it at SHAPE.
    /// </summary>
    AllianceEmblemHelper.ElementType _selectedTabType;

    AllianceEmblemTypeTab _shapeTab;
    AllianceEmblemTypeTab _designTab;

    protected override void SetupWindow()
    {
        // The as cast yields null when the payload is not an InitData.
        _initData = windowInfo.initData.data as InitData;

        // reference up the emblem
        _emblem = Util.FindComponent<AllianceEmblem>(gameObject, "Emblem");
        _emblem.Initialize(_initData.Recipe, _initData.Division);

        // Stays null when the atlas manager tracks nothing at this path, which leaves
        // GetNumSprites at zero and the shape list empty.
        _emblemShapeAtlas = null;
        var atlas = UIAtlasManager.Instance.GetTrackedAtlas (EmblemShapeAtlasPath);

        if (atlas != null) {
            _emblemShapeAtlas = atlas.Atlas;
        }

        if (_emblemShapeAtlas == null)
        {
            EB.Debug.LogError("Emblem Shape Atlas not found! Closing {0} ...", windowInfo.name);
            CloseWindow();
        }

        GameObject cancelButton = Util.GetObjectExactMatch(this.gameObject, "CancelButton");
        GameObject b = Util.FindComponent<BoxCollider>(cancelButton).gameObject;
        // Cancel and the scrim close without a WindowInitInfo, whereas Done returns _initData
        // through SaveEmblemAndClose.
        UIEventListener.Get(b).onClick += delegate(GameObject go) {
            CloseWindow();
        };

        GameObject scrimButton = Util.GetObjectExactMatch(this.gameObject, "Scrim");
        GameObject b2 = Util.FindComponent<BoxCollider>(scrimButton).gameObject;
        UIEventListener.Get(b2).onClick += delegate(GameObject go) {
            CloseWindow();
        };

        GameObject doneButton = Util.GetObjectExactMatch(this.gameObject, "DoneButton");
        GameObject c = Util.FindComponent<BoxCollider>(doneButton).gameObject;
        UIEventListener.Get(c).onClick += delegate(GameObject go) {
            SaveEmblemAndClose();
        };

        // The Done button's shared input handler is optional; when present it is switched on.
        var d = Util.FindComponent<SharedComponentButtonInputHandler>(doneButton);
        if (d != null)
        {
            d.SetEnabled(true);
        }

        GameObject randomizeBtn = Util.GetObjectExactMatch(this.gameObject, "RandomizeBtn");
        GameObject e = Util.FindComponent<BoxCollider>(randomizeBtn).gameObject;
        UIEventListener.Get(e).onClick += delegate(GameObject obj) {
            RandomizeRecipe();
        };

        // The scroll view starts with shape data to match the SHAPE tab that InitializeTabs
        // selects next. The tab handlers rebuild the list only when the tab changes, so the
        // initial list and the initial tab must agree.
        InitializeScrollView();

        InitializeColorPalette();

        InitializeTabs();

        ValidateSprites();
    }

    protected override void OnIntroTransitionComplete()
    {
        // Hides the Background and Screen layers once the popup is fully shown;
        // OnOutroTransitionBegin turns them back on as soon as closing starts.
        WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Background, false, windowInfo.name);
        WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Screen, false, windowInfo.name);
    }

    protected override void OnOutroTransitionBegin()
    {
        WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Background, true, windowInfo.name);
        WindowManager.Instance.SetLayerEnabled(FastWindowLayer.Screen, true, windowInfo.name);
    }

    private void InitializeColorPalette()
    {
        // link the UI
        GameObject colors = Util.GetObjectExactMatch(this.gameObject, "Colors");
        // Every AllianceEmblemColor under Colors becomes a palette entry, and RandomizeRecipe
        // picks its random colors by index from this list.
        var colorElements = colors.GetComponentsInChildren<AllianceEmblemColor>();
        for (int i = 0; i < colorElements.Length; i++)
        {
            AllianceEmblemColor c = colorElements[i];
            c.OnClickCallback = OnColorClicked;
            _colors.Add(c);
        }
    }

    private void OnColorClicked(AllianceEmblemColor color)
    {
        // Only the color belonging to the active tab is changed before the emblem is
        // re-initialized with the recipe.
        AllianceEmblemHelper.Recipe recipe = _emblem.Recipe;

        // if this is the shape tab then set the color for the shape, etc
        if (_selectedTabType == AllianceEmblemHelper.ElementType.SHAPE)
        {
            recipe.shapeColor = color.ItemColor;
        }
        else if (_selectedTabType == AllianceEmblemHelper.ElementType.DESIGN)
        {
            recipe.designColor = color.ItemColor;
        }

        // set which one is selected
        foreach (AllianceEmblemColor c in _colors)
        {
            // Selection is matched by color value, so two palette entries with the same color
            // would both show as selected.
            c.SetSelected(c.ItemColor == color.ItemColor);
        }

        // setup new emblem
        _emblem.Initialize(recipe);
    }

    #region horizontal scroll view
    void InitializeScrollView()
    {
        // setup ref to component and panel
        GameObject gridContent = Util.GetObjectExactMatch(this.gameObject, "DynamicScrollView");
        _dynamicScrollView = Util.FindComponent<DynamicScrollView>(gridContent);
        _memberListScrollViewPanel = Util.FindComponent<UIPanel>(gridContent);

        // initialize settings
        _dynamicScrollView.itemData = GetEmblemShapeData();
        // The scroll view calls HandleShapeDataAssignment for each pooled item it fills with shape
        // data.
        _dynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleShapeDataAssignment);
        _dynamicScrollView.Initialize();

    }

    private int GetNumSprites()
    {
        int numAtlasSprites = 0;
        if (_emblemShapeAtlas != null)
        {
            // 3 sprites per "level"
            numAtlasSprites = _emblemShapeAtlas.spriteList.Count / 3;
        }

        return numAtlasSprites;
    }

    List<AllianceEmblemElementItem.ItemData> GetEmblemShapeData()
    {
        List<AllianceEmblemElementItem.ItemData> itemDataList = new List<AllianceEmblemElementItem.ItemData>();

        int shapeLimit = GetNumSprites();
        for (int i = 0; i < shapeLimit; i++)
        {
            // the index we use is one off
            int spriteIndex = i + 1;

            AllianceEmblemElementItem.ItemData itemData = new AllianceEmblemElementItem.ItemData();

            itemData.itemType = AllianceEmblemHelper.ElementType.SHAPE;

            // The entry is tagged SHAPE but takes its sprite name from the BORDER element type.
            // Its 1-based spriteIndex is what a click writes into recipe.shapeIndex.
            itemData.spriteName = AllianceEmblemHelper.GetEmblemSpriteName(AllianceEmblemHelper.ElementType.BORDER, spriteIndex);
            itemData.spriteIndex = spriteIndex;

            itemDataList.Add(itemData);
        }

        return itemDataList;
    }

    List<AllianceEmblemElementItem.ItemData> GetEmblemDesignData()
    {
        List<AllianceEmblemElementItem.ItemData> itemDataList = new List<AllianceEmblemElementItem.ItemData>();

        for (int i = 0; i < NUM_EMBLEM_DESIGNS; i++)
        {
            // the index we use is one off
            int spriteIndex = i + 1;

            AllianceEmblemElementItem.ItemData itemData = new AllianceEmblemElementItem.ItemData();

            itemData.itemType = AllianceEmblemHelper.ElementType.DESIGN;

            itemData.spriteName = AllianceEmblemHelper.GetEmblemSpriteName(AllianceEmblemHelper.ElementType.DESIGN, spriteIndex);
            itemData.spriteIndex = spriteIndex;

            itemDataList.Add(itemData);
        }

        return itemDataList;
    }

    /// <summary>
    /// Binds a pooled item to its shape data and replaces its click callback. A click writes
    /// data.spriteIndex into shapeIndex, re-initializes the emblem and highlights the pooled object
    /// whose name equals the clicked one. Pooled objects therefore need distinct names for only one
    /// item to be highlighted.
    /// </summary>
    private void HandleShapeDataAssignment(GameObjectItemPool.Item item)
    {
        var custom = Util.FindComponent<AllianceEmblemElementItem>(item.gameObject);
        var data = item.data as AllianceEmblemElementItem.ItemData;
               
        custom.SetData(data);
        custom.OnClickCallback = SafeAction.Wrap(this,() => {
            
            var recipe = _emblem.Recipe;
            recipe.shapeIndex = data.spriteIndex;
            _emblem.Initialize(recipe);

            // set which one is selected
            foreach (var selected in _dynamicScrollView.itemPool.GetResources())
            {
                var isMatch = item.gameObject.name == selected.name;
                var g = Util.FindComponent<AllianceEmblemElementItem>(selected);
                g.SetSelected(isMatch);
            }
        });
    }

    /// <summary>
    /// Mirrors the shape handler but writes designIndex; OnDesignTabPressed installs it in place of
    /// the shape handler.
    /// </summary>
    private void HandleDesignDataAssignment(GameObjectItemPool.Item item)
    {
        var custom = Util.FindComponent<AllianceEmblemElementItem>(item.gameObject);
        var data = item.data as AllianceEmblemElementItem.ItemData;

        custom.SetData(data);
        custom.OnClickCallback = SafeAction.Wrap(this, () => {

            var recipe = _emblem.Recipe;
            recipe.designIndex = data.spriteIndex;
            _emblem.Initialize(recipe);

            // set which one is selected
            foreach (var selected in _dynamicScrollView.itemPool.GetResources())
            {
                var isMatch = item.gameObject.name == selected.name;
                var g = Util.FindComponent<AllianceEmblemElementItem>(selected);
                g.SetSelected(isMatch);
            }
        });
    }

    #endregion

    private void RandomizeRecipe()
    {

        AllianceEmblemHelper.Recipe recipe = _emblem.Recipe;
        // random design/shape
        recipe.designIndex = Random.Range(1, NUM_EMBLEM_DESIGNS + 1);
        recipe.shapeIndex = Random.Range(1, GetNumSprites()+1);
        // random colors
        int colorIndex = Random.Range(0, _colors.Count);
        recipe.designColor = _colors[colorIndex].ItemColor;
        colorIndex = Random.Range(0, _colors.Count);
        recipe.shapeColor = _colors[colorIndex].ItemColor;

        _emblem.Initialize(recipe);

        // set which one is selected
        foreach (var selected in _dynamicScrollView.itemPool.GetResources())
        {
            var g = Util.FindComponent<AllianceEmblemElementItem>(selected);
            g.SetSelected(false);
        }
        foreach (var selected in _colors)
        {
            selected.SetSelected(false);
        }
    }

    private void SaveEmblemAndClose()
    {
        // save off data
        _initData.Recipe = _emblem.Recipe;

        WindowManager.WindowInitInfo info = new WindowManager.WindowInitInfo();
        info.sourceName = this.windowInfo.name;
        info.data = _initData;

        CloseWindow(info);
    }

    /// <summary>
    /// Tabs are found by exact name, and each press callback is hooked only if the tab has an
    /// AllianceEmblemTypeTab component.
    /// </summary>
    private void InitializeTabs()
    {
        GameObject tabs = Util.GetObjectExactMatch(this.gameObject, "Tabs");
        GameObject tabShape = Util.GetObjectExactMatch(tabs, "ShapeTab");
        _shapeTab = tabShape.GetComponent<AllianceEmblemTypeTab>();
        if (_shapeTab != null)
        {
            _shapeTab.OnPressCallback += OnShapeTabPressed;
        }

        GameObject tabDesign = Util.GetObjectExactMatch(tabs, "DesignTab");
        _designTab = tabDesign.GetComponent<AllianceEmblemTypeTab>();
        if (_designTab != null)
        {
            _designTab.OnPressCallback += OnDesignTabPressed;
        }

        _selectedTabType = AllianceEmblemHelper.ElementType.SHAPE;
        RefreshTabs();
    }

    private void RefreshTabs()
    {
        _shapeTab.SetSelected(_selectedTabType == AllianceEmblemHelper.ElementType.SHAPE);
        _designTab.SetSelected(_selectedTabType == AllianceEmblemHelper.ElementType.DESIGN);
    }

    /// <summary>
    /// Rebuilds the list only when switching from the design tab; pressing the active tab just
    /// refreshes the tab highlights. After RecreateScrollView every pooled item is deselected, so
    /// the recipe's current shape is not shown as selected.
    /// </summary>
    private void OnShapeTabPressed()
    {
        if (_selectedTabType != AllianceEmblemHelper.ElementType.SHAPE)
        {
            _selectedTabType = AllianceEmblemHelper.ElementType.SHAPE;

            // setup the scroll view mode
            _dynamicScrollView.itemData = GetEmblemShapeData();
            _dynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleShapeDataAssignment);
            _dynamicScrollView.RecreateScrollView();

            // default deselect
            foreach (var selected in _dynamicScrollView.itemPool.GetResources())
            {
                var g = Util.FindComponent<AllianceEmblemElementItem>(selected);
                g.SetSelected(false);
            }
        }

        RefreshTabs();
    }

    /// <summary>
    /// Same pattern as the shape tab, with the fixed list of NUM_EMBLEM_DESIGNS design entries.
    /// </summary>
    private void OnDesignTabPressed()
    {
        if (_selectedTabType != AllianceEmblemHelper.ElementType.DESIGN)
        {
            _selectedTabType = AllianceEmblemHelper.ElementType.DESIGN;

            // setup the scroll view mode
            _dynamicScrollView.itemData = GetEmblemDesignData();
            _dynamicScrollView.assignItemData = SafeAction.Wrap<GameObjectItemPool.Item>(this, HandleDesignDataAssignment);
            _dynamicScrollView.RecreateScrollView();

            // default deselect
            foreach (var selected in _dynamicScrollView.itemPool.GetResources())
            {
                var g = Util.FindComponent<AllianceEmblemElementItem>(selected);
                g.SetSelected(false);
            }
        }

        RefreshTabs();
    }

    private void ValidateSprites()
    {
    }
}
