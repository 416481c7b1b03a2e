/*
 * Shows one two-label tooltip window on the Tooltip layer and keeps it inside the UI root. The
 * static helpers look up the "Generic_ToolTip" window through WindowManager and then close it
 * (Show, Hide), report it (IsShowing), or open a new one with a ToolTipInfo holding the title and
 * then the description. When the window is ready, WindowReady collects the four arrow anchors and
 * calls Init. PositionTooltip then lets the base class place the box, switches on one arrow, and
 * measures how far the box sticks out past the root edges. It shifts the box back on the next
 * frame and only then runs the base WindowReady.
 */
using System.Collections.Generic;
using EB;

public class Generic_ToolTip: ToolTip 
{
	public int ScreenPadding;
	
	private UISprite _background = null;
	private UILabel _titleLabel = null;
	private UILabel _descLabel = null;
	
	private UnityEngine.GameObject _topArrow = null;
	private UnityEngine.GameObject _bottomArrow = null;
	private UnityEngine.GameObject _leftArrow = null;
	private UnityEngine.GameObject _rightArrow = null;
	
	/// <summary>
	/// Any tooltip already open under this name is closed first, so only one is shown. Title goes
	/// at index 0 and description at index 1, the order InitLabels reads them in.
	/// </summary>
	public static WindowManager.WindowInfo Show(UnityEngine.GameObject parentObj, string title, string description, RelativePosition relativePosition, CloseMethod closeMethod = CloseMethod.PARENT_CLICK, float closeTimer = 0)
	{
		WindowManager.WindowInfo windowInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Tooltip, "Generic_ToolTip");
		if(windowInfo != null)
		{
			if(windowInfo.screenObject != null)
			{
				Generic_ToolTip toolTip = EB.Util.FindComponent<Generic_ToolTip>(windowInfo.screenObject);
				toolTip.CloseWindow();
			}
		}
		
		ToolTip.ToolTipInfo tooltipinfo = new ToolTip.ToolTipInfo();
		tooltipinfo.LabelContents = new List<string>(); 
		tooltipinfo.LabelContents.Add(title);
		tooltipinfo.LabelContents.Add (description);
		tooltipinfo.parentObject = parentObj;
		tooltipinfo.closeMethod = closeMethod;	
		tooltipinfo.relativePosition = relativePosition;
		tooltipinfo.showTime = closeTimer;
		
		WindowManager.WindowInitInfo initInfo = new WindowManager.WindowInitInfo();
		initInfo.data = tooltipinfo;
		WindowManager.WindowInfo winInfo = WindowManager.Instance.Open(FastWindowLayer.Tooltip, "Generic_ToolTip", initInfo);
		
		return winInfo;
	}
	
	/// <summary>
	/// When a tooltip is already showing, returns null and leaves that tooltip as it is.
	/// </summary>
	public static WindowManager.WindowInfo ShowIfNotShowing(UnityEngine.GameObject parentObj, string title, string description, RelativePosition relativePosition, CloseMethod closeMethod = CloseMethod.PARENT_CLICK)
	{
		if(!IsShowing())
		{
			return Generic_ToolTip.Show(parentObj, title, description, relativePosition, closeMethod);
		}
		return null;
	} 
	
	public static void Hide()
	{
		WindowManager.WindowInfo windowInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Tooltip, "Generic_ToolTip");
		if(windowInfo != null)
		{
			if(windowInfo.screenObject != null)
			{
				Generic_ToolTip toolTip = EB.Util.FindComponent<Generic_ToolTip>(windowInfo.screenObject);
				toolTip.CloseWindow();
			}
		}
	}
	
	/// <summary>
	/// Counts as showing only if the window entry exists and its screen object is still set.
	/// </summary>
	public static bool IsShowing()
	{
		WindowManager.WindowInfo windowInfo = WindowManager.Instance.GetWindow(FastWindowLayer.Tooltip, "Generic_ToolTip");
		if(windowInfo != null)
		{
			if(windowInfo.screenObject != null)
			{
				return true;
			}
		}
		return false;
	}
	
	protected override void WindowReady()
	{	
		_topArrow = Util.GetObjectExactMatch(gameObject, "PointerTopAnchor");
		_bottomArrow = Util.GetObjectExactMatch(gameObject, "PointerBottomAnchor");
		_leftArrow = Util.GetObjectExactMatch(gameObject, "PointerLeftAnchor");
		_rightArrow = Util.GetObjectExactMatch(gameObject, "PointerRightAnchor");
		
		Init ();
	}
	
	protected override void InitLabels(List<string> labelContents)
	{
		UILabel titleLabel = EB.Util.GetObjectExactMatch(LabelsContainer.gameObject, "LabelTitle").GetComponent<UILabel>();
		UILabel descLabel = EB.Util.GetObjectExactMatch(LabelsContainer.gameObject, "LabelDescription").GetComponent<UILabel>();
		
		// With fewer than two strings, both labels keep the text they already had.
		if(labelContents.Count > 1)
		{
			titleLabel.text = labelContents[0];
			descLabel.text = labelContents[1];
		}
	}
	
	protected override void PositionTooltip()
	{	
		// Positioning needs the parent, the UI camera, the reposition target and the background;
		// if any of them is missing, the tooltip closes instead.
		if(parentObject == null || UICamera.currentCamera == null)
		{
			CloseWindow();
			return;
		}
		
		if(RepositionObject == null || Background == null)
		{
			CloseWindow();
			return;
		}
		
		// Position the tooltip
		base.PositionTooltip();
		
		// turn on Arrow if we detect horizontal
		if(position == RelativePosition.HORIZONTAL)
		{
			// For side placement, the right arrow is used when the parent's screen x is past half
			// the screen width, otherwise the left arrow. The vertical case below uses screen y,
			// which grows upward, so the top arrow is used when the parent is in the upper half.
			if(parentScreenPosition.x > UnityEngine.Screen.width/2)
			{
				if(_rightArrow != null)
				NGUITools.SetActive(_rightArrow, true);
			}
			else 
			{
				if(_leftArrow != null)
				NGUITools.SetActive(_leftArrow, true);
			}
			
		}
		
		if(position == RelativePosition.VERTICAL)
		{
			if(parentScreenPosition.y > UnityEngine.Screen.height/2)
			{
				if(_topArrow != null)
				NGUITools.SetActive(_topArrow, true);
			}
			else
			{
				if(_bottomArrow != null)
				NGUITools.SetActive(_bottomArrow, true);
			}
		}
		
		float scaleRatio = 1;
		float rootTrueWidth = 0;
		float rootTrueHeight = 0;
		
		UnityEngine.Vector3 tooltipScreenPos = UICamera.currentCamera.WorldToScreenPoint(RepositionObject.transform.position);

		UISprite sprite = Util.FindComponent<UISprite>(Background);
		UnityEngine.Vector2 tooltipSize = new UnityEngine.Vector2();
		if(sprite != null)
		{
			tooltipSize = new UnityEngine.Vector2(sprite.width, sprite.height);
		}
		
		// scaleRatio converts screen pixels to UI root units. With manualHeight 768 on a
		// 1536-pixel-high screen it is 0.5, and the root width is the camera aspect times
		// manualHeight, for example 1.5 × 768 = 1152. Without a UIRoot the ratio stays 1 and both
		// root sizes stay 0.
		UIRoot uiRoot = Util.FindComponentUpwards<UIRoot>(gameObject);
		if(uiRoot != null)
		{
			rootTrueHeight = uiRoot.manualHeight;
			rootTrueWidth = UICamera.currentCamera.aspect * uiRoot.manualHeight;
			scaleRatio = (float)uiRoot.manualHeight/(float)UnityEngine.Screen.height;
		}
		
		
		// first convert both center points to same pixel scale (since it shouldn't drastically change what's affected)
		tooltipScreenPos = tooltipScreenPos * scaleRatio/UIResolutionManager.Instance.GetPixelSize();
		rootTrueWidth = rootTrueWidth/UIResolutionManager.Instance.GetPixelSize();
		rootTrueHeight = rootTrueHeight/UIResolutionManager.Instance.GetPixelSize();
		tooltipSize = tooltipSize/UIResolutionManager.Instance.GetPixelSize();
		
		// Keep the tooltip on screen
		UnityEngine.Vector3 overflowAmount = UnityEngine.Vector3.zero;
		// Test Horizontal first, and only do vertical if we don't have to do both
		if(position == RelativePosition.VERTICAL)
		{
			// first too far right??
			if(tooltipScreenPos.x + tooltipSize.x/2 > rootTrueWidth)
			{
				// Example: root width 1152, tooltip centre x 1100 and width 200 give 1100 + 100 −
				// 1152 = 48 units past the right edge.
				overflowAmount = new UnityEngine.Vector3(tooltipScreenPos.x + tooltipSize.x/2 - rootTrueWidth,0,0);
			}
			// then too far left
			if(tooltipScreenPos.x - tooltipSize.x/2 < 0)
			{
				overflowAmount = new UnityEngine.Vector3(tooltipScreenPos.x - tooltipSize.x/2,0,0);
			}
		}

		
		if(position == RelativePosition.HORIZONTAL)
		{
			// Too high?
			if(tooltipScreenPos.y + tooltipSize.y/2 > rootTrueHeight)
			{
				overflowAmount = new UnityEngine.Vector3(0, tooltipScreenPos.y + tooltipSize.y/2 - rootTrueHeight, 0);
			}
			
			// Then Too low
			if(tooltipScreenPos.y - tooltipSize.y/2 < 0)
			{
				overflowAmount = new UnityEngine.Vector3(0, tooltipScreenPos.y - tooltipSize.y/2, 0);
			}
		}
		
		// Negating turns the overflow into a correction: 48 becomes −48, moving the box left, and
		// a left overflow of −20 becomes +20. The multiply then undoes the earlier division by
		// pixel size.
		overflowAmount = -overflowAmount;
		overflowAmount = overflowAmount * UIResolutionManager.Instance.GetPixelSize();

		// have to wait a frame for width and height to update - also tooltips have to be created _before_ alignui is awake
		Coroutines.NextFrame(SafeAction.Wrap(this, () =>
		{
			// If either object is gone by the next frame, neither the shift nor base.WindowReady
			// runs.
			if(RepositionObject != null && LabelsContainer != null)
			{
				RepositionObject.transform.localPosition += overflowAmount;
				AlignUIElements ali = Util.FindComponent<AlignUIElements>(LabelsContainer.gameObject);
				if(ali != null)
				{
					ali.Reposition();
				}
				
				// Global Init
				base.WindowReady();
			}
		}));
	}
}
