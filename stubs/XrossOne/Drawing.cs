// Stand-in for the XrossOne.Drawing antialiased graphics library: it draws for real through
// System.Drawing, antialiased, into an offscreen bitmap that Flush draws onto the target graphics.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace XrossOne.Drawing
{
    public abstract class BrushX
    {
        internal abstract Brush CreateBrush();
    }

    public class SolidBrushX : BrushX
    {
        readonly Color color;

        public SolidBrushX(Color color)
        {
            this.color = color;
        }

        internal override Brush CreateBrush()
        {
            return new SolidBrush(color);
        }
    }

    /// <summary>A linear gradient between two points, or across a rectangle at an angle.</summary>
    public class GradientBrushX : BrushX
    {
        readonly PointF point1, point2;
        readonly RectangleF rect;
        readonly Color color1, color2;
        readonly float angle;
        readonly bool byRect;

        public GradientBrushX(PointF point1, PointF point2, Color color1, Color color2)
        {
            this.point1 = point1;
            this.point2 = point2;
            this.color1 = color1;
            this.color2 = color2;
        }

        public GradientBrushX(RectangleF rect, Color color1, Color color2, float angle)
        {
            this.rect = rect;
            this.color1 = color1;
            this.color2 = color2;
            this.angle = angle;
            byRect = true;
        }

        internal override Brush CreateBrush()
        {
            if (byRect)
                return new LinearGradientBrush(rect, color1, color2, angle);
            return new LinearGradientBrush(point1, point2, color1, color2);
        }
    }

    public class PenX
    {
        internal readonly Color Color;
        internal readonly float Width;

        public PenX(Color color) : this(color, 1)
        {
        }

        public PenX(Color color, float width)
        {
            Color = color;
            Width = width;
        }
    }

    public class GraphicsX
    {
        readonly Bitmap bitmap;
        readonly Graphics graphics;

        public GraphicsX(int width, int height)
        {
            bitmap = new Bitmap(width, height);
            graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
        }

        public void Clear(Color color)
        {
            graphics.Clear(color);
        }

        public void ResetTransform()
        {
            graphics.ResetTransform();
        }

        public void FillRectangle(BrushX brush, Rectangle rect)
        {
            using (Brush b = brush.CreateBrush())
                graphics.FillRectangle(b, rect);
        }

        public void FillPie(BrushX brush, Rectangle rect, float startAngle, float sweepAngle)
        {
            using (Brush b = brush.CreateBrush())
                graphics.FillPie(b, rect, startAngle, sweepAngle);
        }

        public void DrawLine(PenX pen, float x1, float y1, float x2, float y2)
        {
            using (Pen p = new Pen(pen.Color, pen.Width))
                graphics.DrawLine(p, x1, y1, x2, y2);
        }

        public void DrawEllipse(PenX pen, Rectangle rect)
        {
            DrawEllipse(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void DrawEllipse(PenX pen, int x, int y, int width, int height)
        {
            using (Pen p = new Pen(pen.Color, pen.Width))
                graphics.DrawEllipse(p, x, y, width, height);
        }

        /// <summary>Draws what was drawn so far onto target, its top left corner at (x, y).</summary>
        public void Flush(Graphics target, int x, int y)
        {
            target.DrawImage(bitmap, x, y);
        }
    }
}
