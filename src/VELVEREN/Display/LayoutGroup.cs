/*
 * Layout groups that do not lay out on their own: each one disables itself in Awake, so it takes
 * no part in automatic layout, and it positions its children only when Layout is called.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VELVEREN.Display {
    public class StopGridLayoutGroup : GridLayoutGroup {
        public void Layout() {
            // The axes are handled in start-axis order, and for each axis the sizes are computed
            // before the children are placed.
            switch (m_StartAxis) {
            case Axis.Horizontal: {
                this.LayoutHorizontal();
                this.LayoutVertival();
                break;
            }
            case Axis.Vertical: {
                this.LayoutVertival();
                this.LayoutHorizontal();
                break;
            }}
        }

        void LayoutHorizontal() {
            this.CalculateLayoutInputHorizontal();
            this.SetLayoutHorizontal();
        }
        
        void LayoutVertival() {
            this.CalculateLayoutInputVertical();
            this.SetLayoutVertical();
        }

        protected override void Awake() {
            this.enabled = false;
            base.Awake();
        }
    }

    public class StopHorizontalLayoutGroup : HorizontalLayoutGroup, IStopLayoutGroup {
        public void Layout() {
            this.CalculateLayoutInputHorizontal();
            this.SetLayoutHorizontal();
        }

        protected override void Awake() {
            this.enabled = false;
            base.Awake();
        }
    }

    public class StopVerticalLayoutGroup : VerticalLayoutGroup {
        public void Layout() {
            this.CalculateLayoutInputVertical();
            this.SetLayoutVertical();
        }

        protected override void Awake() {
            this.enabled = false;
            base.Awake();
        }
    }
}
