using UnityEngine;

namespace com.selsatix.starter {
    /// <summary>
    /// Uniform Catmull-Rom spline through the given points. Span i runs from points[i] to
    /// points[i + 1]; the two end tangents use points mirrored beyond the first and last point.
    /// </summary>
    public class CatmullRomSpline {
        // Samples per span for the coarse nearest-point search, before the fine search.
        private const int Samples = 16;

        private readonly Vector2[] points;

        /// <summary>
        /// Number of spans the path covers, from the first point; points.Length - 1 at first.
        /// </summary>
        public int spanCount;

        public CatmullRomSpline(Vector2[] points) {
            this.points = points;
            spanCount = Mathf.Max(0, points.Length - 1);
        }

        /// <summary>
        /// The point at t over the whole path: 0 is the first point, 1 the end of the last span;
        /// t outside [0, 1] is clamped.
        /// </summary>
        public Vector2 valueAt(float t) {
            if (spanCount < 1) {
                return points.Length > 0 ? points[0] : Vector2.zero;
            }
            var s = Mathf.Clamp01(t) * spanCount;
            var i = Mathf.Min(Mathf.FloorToInt(s), spanCount - 1);
            var u = s - i;
            var p0 = Point(i - 1);
            var p1 = Point(i);
            var p2 = Point(i + 1);
            var p3 = Point(i + 2);
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u)
                           + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
        }

        /// <summary>
        /// The t of the path point nearest to point.
        /// </summary>
        public float approximate(Vector2 point) {
            return Search(point, 0, spanCount - 1);
        }

        /// <summary>
        /// The t of the path point nearest to point, searching only span near and its two
        /// neighbours.
        /// </summary>
        public float approximate(Vector2 point, int near) {
            return Search(point, near - 1, near + 1);
        }

        private Vector2 Point(int i) {
            if (i < 0) return 2f * points[0] - points[1];
            if (i >= points.Length) return 2f * points[points.Length - 1] - points[points.Length - 2];
            return points[i];
        }

        private float Search(Vector2 point, int first, int last) {
            if (spanCount < 1) {
                return 0f;
            }
            first = Mathf.Clamp(first, 0, spanCount - 1);
            last = Mathf.Clamp(last, first, spanCount - 1);
            var step = 1f / (spanCount * Samples);
            var best = first * Samples * step;
            var bestDist = float.MaxValue;
            for (var k = first * Samples; k <= (last + 1) * Samples; k++) {
                var dist = (valueAt(k * step) - point).sqrMagnitude;
                if (dist < bestDist) {
                    bestDist = dist;
                    best = k * step;
                }
            }
            // Ternary search in the sample's neighbourhood, where the distance has one minimum.
            var lo = Mathf.Max((float)first / spanCount, best - step);
            var hi = Mathf.Min((float)(last + 1) / spanCount, best + step);
            for (var n = 0; n < 30; n++) {
                var a = lo + (hi - lo) / 3f;
                var b = hi - (hi - lo) / 3f;
                if ((valueAt(a) - point).sqrMagnitude < (valueAt(b) - point).sqrMagnitude) {
                    hi = b;
                } else {
                    lo = a;
                }
            }
            return (lo + hi) / 2f;
        }
    }
}
