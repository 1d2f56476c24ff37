/*
 * Grows a rectangle outward on each side by the given horizontal and vertical amounts, or shrinks
 * it when they are negative, and returns the changed value.
 */
using Eto.Drawing;

namespace Grasshopper.Extensions
{
    using UI.Flex;
    using UI.TabbedPanel;

    public static class RectangleExtensionMethods
    {
        public static RectangleF AdjustSides(this RectangleF rectangle, float xAmount, float yAmount)
        {
            // Moving the origin back by the amount and adding twice the amount to the size keeps
            // the centre fixed: (10,10,20,20) with 2 and 3 becomes (8,7,24,26).
            rectangle.X -= xAmount;
            rectangle.Y -= yAmount;
            rectangle.Width += 2f * xAmount;
            rectangle.Height += 2f * yAmount;

            return rectangle;
        }

        public static Rectangle AdjustSides(this Rectangle rectangle, int xAmount, int yAmount)
        {
            rectangle.X -= xAmount;
            rectangle.Y -= yAmount;
            rectangle.Width += 2 * xAmount;
            rectangle.Height += 2 * yAmount;

            return rectangle;
        }
    }
}
