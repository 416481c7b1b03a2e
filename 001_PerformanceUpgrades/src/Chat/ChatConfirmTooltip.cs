/*
 * A small confirm and cancel tooltip, opened on the tooltip layer and placed at a given transform.
 * Open packs the text and callbacks into an InitInfo passed as window init data, and SetupWindow
 * reads it back, sets the label and wires the buttons. Each button runs its callback, if any, and
 * then closes the window. A click on the background closes it without any callback. While the
 * tooltip is open, it takes over the back button through WindowManager.Config, and TeardownWindow
 * clears that again.
 */
using UnityEngine;
using System;
using Chat;
using EB.Sparx;

namespace Chat
{
    public class ChatConfirmTooltip : Window
    {
        public class InitInfo
        {
            public Transform Parent;
            public EB.Action OnConfirm;
            public EB.Action OnCancel;
            public string Text;
        }

        /// <summary>
        /// onCancel is optional; the handlers below also tolerate a null onConfirm.
        /// </summary>
        public static WindowManager.WindowInfo Open(Transform parent, string text, EB.Action onConfirm, EB.Action onCancel = null)
        {
            InitInfo initInfo = new InitInfo();
            initInfo.Parent = parent;
            initInfo.OnConfirm = onConfirm;
            initInfo.Text = text;
            initInfo.OnCancel = onCancel;

            WindowManager.WindowInitInfo windowInitInfo = new WindowManager.WindowInitInfo();
            windowInitInfo.sourceName = "ChatConfirm.Open";
            windowInitInfo.data = initInfo;
            WindowManager.WindowInfo info = WindowManager.Instance.Open(FastWindowLayer.Tooltip, "ChatConfirm_Tooltip", windowInitInfo);
            return info;
        }

        protected override void SetupWindow()
        {
            // Setup close on bg input handler
            UIEventListener.Get(gameObject).onClick = new EB.Action<GameObject>((GameObject obj) =>
            {
                CloseWindow();
            });

            InitInfo initInfo = windowInfo.initData.data as InitInfo;
            // Without an InitInfo, only the background close and the layout below apply; no
            // buttons or back handler are wired.
            if (initInfo != null)
            {
                // Moves the tooltip to the parent's world position, so Parent must not be null.
                transform.position = initInfo.Parent.position;

                EB.UIUtils.SetLabelContents(gameObject, "Label", initInfo.Text);

                // Setup cancel
                GameObject cancelInputObj = EB.Util.GetObjectExactMatch(gameObject, "CancelBtn");
                if (cancelInputObj != null)
                {
                    SharedComponentButtonInputHandler handler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(cancelInputObj);
                    if (handler != null)
                    {
                        handler.onClick += (GameObject obj) =>
                        {
                            if (initInfo.OnCancel != null)
                            {
                                initInfo.OnCancel();
                            }
                            CloseWindow();
                        };
                    }
                }

                // Setup confirm
                GameObject confirmInputObj = EB.Util.GetObjectExactMatch(gameObject, "ConfirmBtn");
                if (confirmInputObj != null)
                {
                    SharedComponentButtonInputHandler handler = EB.Util.FindComponent<SharedComponentButtonInputHandler>(confirmInputObj);
                    if (handler != null)
                    {
                        handler.onClick += (GameObject obj) =>
                        {
                            if (initInfo.OnConfirm != null)
                            {
                                initInfo.OnConfirm();
                            }
                            CloseWindow();
                        };
                    }
                }

                // Setup back handler
                WindowManager.Config.AllowBackButtonPress = EB.SafeAction.WrapFunction<bool>(this, OnBack);
            }

            // The layout runs after the label text is set, so alignment uses the new text size.
            AlignUIElements panelContent = EB.Util.FindComponent<AlignUIElements>(gameObject);
            if (panelContent != null)
            {
                panelContent.Reposition();

                var widgetContainer = EB.Util.FindComponent<EBGWidgetContainer>(panelContent.gameObject);

                // force update widget container so that the panel can re-calculate the clip regions
                if (widgetContainer != null)
                {
                    widgetContainer.ForceFullUpdate();
                }
            }
        }

        protected override void TeardownWindow()
        {
            // The base teardown runs first, then the back-button override is removed.
            base.TeardownWindow();
            WindowManager.Config.AllowBackButtonPress = null;
        }

        private bool OnBack()
        {
            CloseWindow();
            return false;
        }
    }
}
