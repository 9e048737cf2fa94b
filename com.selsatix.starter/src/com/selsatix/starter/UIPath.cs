using UnityEngine;

namespace com.selsatix.starter {
    /// <summary>
    /// A path on the UI: its child RectTransforms, in sibling order, are the control points, taken
    /// at their anchoredPosition (the parent's UI space).
    /// </summary>
    public class UIPath : MonoBehaviour {
        /// <summary>
        /// Built on each read from the children's current positions, so moved children are followed.
        /// </summary>
        public CatmullRomSpline Spline {
            get {
                var points = new Vector2[transform.childCount];
                for (var i = 0; i < points.Length; i++) {
                    points[i] = ((RectTransform)transform.GetChild(i)).anchoredPosition;
                }
                return new CatmullRomSpline(points);
            }
        }
    }
}
