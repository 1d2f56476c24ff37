/*
 * Holds a circle as centre (h,k) and squared radius. Evaluate returns (x−h)²+(y−k)²−r², which is
 * negative inside, zero on the edge and positive outside.
 */
using System;

namespace Grasshopper2.Eto.Drawing
{
    public readonly struct CircleEquation
    {
        private readonly float _h;
        private readonly float _k;
        private readonly float _r2;

        public CircleEquation(float x, float y, float radius)
        {
            _h = x;
            _k = y;
            _r2 = radius * radius;
        }

        /// <summary>
        /// Centre (0,0) with radius 2 evaluated at (1,1) gives 1+1−4 = −2.
        /// </summary>
        public float Evaluate(float x, float y)
        {
            float dx = x - _h;
            float dy = y - _k;
            return dx * dx + dy * dy - _r2;
        }

        public override string ToString()
        {
            return string.Format("(x-{0:0.00})² + (y-{1:0.00})² - {2:0.00}² = 0", _h, _k, Math.Sqrt(_r2));
        }
    }
}
