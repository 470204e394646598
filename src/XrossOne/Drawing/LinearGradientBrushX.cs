/*
 * Defines a linear gradient brush whose constructors only forward their arguments to
 * GradientBrushX, so all gradient behaviour lives in that base class.
 */
namespace XrossOne.Drawing
{
    public class LinearGradientBrushX : GradientBrushX
    {
        /// <summary>
        /// Integer points are widened to PointF one coordinate at a time, so Point(3, 4) becomes
        /// PointF(3f, 4f) before reaching the same base constructor as the PointF overload.
        /// </summary>
        public LinearGradientBrushX(System.Drawing.Point point1, System.Drawing.Point point2, System.Drawing.Color color1, System.Drawing.Color color2) : base(new System.Drawing.PointF(point1.X, point1.Y), new System.Drawing.PointF(point2.X, point2.Y), color1, color2)
        {
        }

        public LinearGradientBrushX(System.Drawing.PointF point1, System.Drawing.PointF point2, System.Drawing.Color color1, System.Drawing.Color color2) : base(point1, point2, color1, color2)
        {
        }

        /// <summary>
        /// Leaving out the angle passes 0 to the base, the same as calling the four-argument
        /// overload with angle 0.
        /// </summary>
        public LinearGradientBrushX(System.Drawing.Rectangle rect, System.Drawing.Color color1, System.Drawing.Color color2)
            : base(rect, color1, color2, 0)
        {
        }
        public LinearGradientBrushX(System.Drawing.Rectangle rect, System.Drawing.Color color1, System.Drawing.Color color2, float angle)
            : base(rect, color1, color2, angle)
        {
        }

        /// <summary>
        /// The RectangleF pair mirrors the Rectangle pair, and its angle-less form also passes 0.
        /// </summary>
        public LinearGradientBrushX(System.Drawing.RectangleF rect, System.Drawing.Color color1, System.Drawing.Color color2)
            : base(rect, color1, color2, 0)
        {
        }
        public LinearGradientBrushX(System.Drawing.RectangleF rect, System.Drawing.Color color1, System.Drawing.Color color2, float angle)
            : base(rect, color1, color2, angle)
        {
        }
    }
}
