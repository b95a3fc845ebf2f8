/*
 * A custom WPF Shape that draws an elliptical arc whose length follows a percentage held in Value.
 * The static constructor registers Value with AffectsRender and a clamping coercion, and overrides
 * the default stroke, fill and thickness. Any change to Value triggers a re-render, which reads
 * DefiningGeometry to rebuild the arc from the current RenderSize.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace elvoTor.ViewModels
{
    public class CircularProgressBar : Shape
    {
        #region Constructors

        static readonly FrameworkPropertyMetadata valueMetadata;
        public static readonly DependencyProperty ValueProperty;

        static CircularProgressBar()
        {
            // The default is 0, and AffectsRender makes every change redraw the shape; CoerceValue
            // clamps each assigned value.
            valueMetadata = new FrameworkPropertyMetadata((Double)0,
                FrameworkPropertyMetadataOptions.AffectsRender, null,
                new CoerceValueCallback(CoerceValue));

            ValueProperty = DependencyProperty.Register("Value",
                typeof(Double), typeof(CircularProgressBar), valueMetadata);

            Brush brush = new SolidColorBrush(Color.FromArgb(255, 6, 176, 37));

            brush.Freeze(); //WPF performance optimisation
            StrokeProperty.OverrideMetadata(typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(brush));

            // A transparent fill means only the stroked arc is visible.
            FillProperty.OverrideMetadata(typeof(CircularProgressBar),
                new FrameworkPropertyMetadata(Brushes.Transparent));

            StrokeThicknessProperty.OverrideMetadata(typeof(CircularProgressBar),
                new FrameworkPropertyMetadata((Double)10.0));
        }

        #endregion

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        static object CoerceValue(DependencyObject depObj, object baseVal)
        {
            // Capped just under 100 because at exactly 100 the end angle, 90 - 360 = -270 degrees,
            // lands on the start point, and an arc between identical points draws nothing. For
            // example, 150 becomes 99.999 and -5 becomes 0.
            return Math.Max(Math.Min((double)baseVal, 99.999), 0.0);
        }
        protected override Geometry DefiningGeometry
        {
            get
            {
                double startAngle = 90;
                // The arc starts at the top (90 degrees) and moves clockwise; a Value of 25 gives
                // an endAngle of 0, the rightmost point.
                double endAngle = 90 - Value / 100 * 360;

                // Radii shrink by the stroke thickness so the stroke stays inside RenderSize, and
                // Math.Max keeps them non-negative when the stroke is wider than the control.
                double width = Math.Max(0, RenderSize.Width - StrokeThickness);
                double height = Math.Max(0, RenderSize.Height - StrokeThickness);

                Point startPoint = new Point(width / 2 * Math.Cos(startAngle * Math.PI / 180),
                                             height / 2 * Math.Sin(startAngle * Math.PI / 180));
                Point endPoint = new Point(width / 2 * Math.Cos(endAngle * Math.PI / 180),
                                           height / 2 * Math.Sin(endAngle * Math.PI / 180));

                StreamGeometry streamGeometry = new StreamGeometry();

                using (StreamGeometryContext ctx = streamGeometry.Open())
                {
                    // Y is subtracted because screen Y grows downward while these angles assume Y
                    // upward; the figure is marked filled but left open.
                    ctx.BeginFigure(new Point((RenderSize.Width) / 2 + startPoint.X,
                                     (RenderSize.Height) / 2 - startPoint.Y), true, false);
                    // isLargeArc turns true once the sweep passes 180 degrees, i.e. when Value is
                    // above 50, so ArcTo takes the longer of the two possible arcs.
                    ctx.ArcTo(new Point((RenderSize.Width) / 2 + endPoint.X,
                                        (RenderSize.Height) / 2 - endPoint.Y), new Size(width / 2, height / 2), 0,
                                        (startAngle - endAngle) > 180,
                                        SweepDirection.Clockwise, true, false);
                }

                return streamGeometry;
            }
        }
    }
}
