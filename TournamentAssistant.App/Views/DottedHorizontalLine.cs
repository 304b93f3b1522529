using System.Windows;
using System.Windows.Media;

namespace TournamentAssistant.App.Views
{
    /// <summary>
    /// A dotted line across the element's width, e.g. between the winners' and the losers' part
    /// of a double elimination bracket.
    /// </summary>
    public class DottedHorizontalLine : FrameworkElement
    {
        private static readonly Pen LinePen = CreatePen();

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(0, LinePen.Thickness);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var y = ActualHeight / 2;
            drawingContext.DrawLine(LinePen, new Point(0, y), new Point(ActualWidth, y));
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(Brushes.Gray, 2) { DashStyle = DashStyles.Dot };
            pen.Freeze();
            return pen;
        }
    }
}
