/*
 * Draws a crosshair from four line images placed around a centre point and hides it while GUI
 * panels are open. Panel open and close events from YGUICanvas update an open-panel count. An open
 * deactivates the object and sets IsGUIWindowOpen, and a close that brings the count to zero
 * clears the flag and calls RefreshReticle on the active camera instead of reactivating the object
 * here. The sprite, size and distance setters apply each change to all four lines.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
    /// <summary>
    /// Crosshair controller.
    /// </summary>
    public class YGUICrosshairController : MonoBehaviour
    {
        public RectTransform TopLine;
        public RectTransform BottomLine;
        public RectTransform LeftLine;
        public RectTransform RightLine;

        public const float MAX_DISTANCE = 30f;
        public const float MIN_DISTANCE = 5f;
        /// <summary>
        /// Counts panels opened but not yet closed; the crosshair only counts as free of windows
        /// again when this returns to zero.
        /// </summary>
        private int _numberOfOpenPanels = 0;

        Sprite _sprite;
        float _distance = 10f;
        /// <summary>
        /// This default size is only stored; the line sizes change only when Size is set.
        /// </summary>
        Vector2 _size = new Vector2(15, 10);

        public bool IsGUIWindowOpen { get; set; }

        #region Public Properties

        public Sprite CrosshairSprite {
            get {
                return _sprite;
            }
            set {
                _sprite = value;
                TopLine.GetComponent<Image>().sprite = _sprite;
                BottomLine.GetComponent<Image>().sprite = _sprite;
                LeftLine.GetComponent<Image>().sprite = _sprite;
                RightLine.GetComponent<Image>().sprite = _sprite;
            }
        }

        public Vector2 Size {
            get {
                return _size;
            }
            set {
                _size = value;
                TopLine.sizeDelta = _size;
                BottomLine.sizeDelta = _size;
                LeftLine.sizeDelta = _size;
                RightLine.sizeDelta = _size;
            }
        }
        #endregion

        public void Start() {
            YGUICanvas.OnPanelOpened += OnGUIPanelOpened;
            YGUICanvas.OnPanelClosed += OnGUIPanelClosed;
            // Subscribes first and then hides itself, so panel events still arrive while the
            // crosshair is inactive.
            gameObject.SetActive(false);
        }

        public void OnDestroy() {
            YGUICanvas.OnPanelOpened -= OnGUIPanelOpened;
            YGUICanvas.OnPanelClosed -= OnGUIPanelClosed;
        }

        public float Distance {
            get {
                return _distance;
            }
            set {
                // Setting the distance repositions all four lines right away.
                _distance = value;
                UpdateDistance();
            }
        }




        private void OnGUIPanelOpened(ylands.gui.CGUIPanel panel) {
            _numberOfOpenPanels++;
            gameObject.SetActive(false);
            IsGUIWindowOpen = true;
        }

        private void OnGUIPanelClosed(ylands.gui.CGUIPanel panel) {
            _numberOfOpenPanels--;
            // With two panels open, closing one leaves the count at 1, so IsGUIWindowOpen stays
            // true until the second one closes.
            if (_numberOfOpenPanels == 0) {
                IsGUIWindowOpen = false;
                g.CameraMgr.activeCamera.RefreshReticle();
            }

        }


        private void UpdateDistance() {
            // Each line is offset along its own axis. For example, a distance of 10 puts the top
            // line at (0, 10), the bottom at (0, -10), the left at (-10, 0) and the right at (10,
            // 0).
            TopLine.anchoredPosition = new Vector3(0, Distance, 0);
            BottomLine.anchoredPosition = new Vector3(0, -Distance, 0);
            LeftLine.anchoredPosition = new Vector3(-Distance, 0, 0);
            RightLine.anchoredPosition = new Vector3(Distance, 0, 0);
        }


    }
}
