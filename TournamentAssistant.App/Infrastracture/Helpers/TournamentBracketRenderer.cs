/*
 * Draws a tournament bracket tree of TournamentPair nodes onto an off-screen WPF Canvas and
 * exports that canvas either as XAML text or as a base64 PNG. Render clears the canvas, picks
 * spacing from the leaf count and hands the root to one of two recursive layouts. With eight or
 * fewer leaves, each node gets a box for its own participant; otherwise each box shows the pair
 * formed by its two children. Both layouts place the root near the right edge, put children
 * further left and draw elbow lines back to the parent. The export methods read whatever the last
 * Render call left on the canvas, so Render must run first.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Shapes;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using System.Xml;
using TournamentAssistant.Core.Models;

namespace TournamentAssistant.Core.Helpers
{
    public class TournamentBracketRenderer
    {
        

        /// <summary>
        /// These sizes are static and shared by every renderer instance; each Render call sets the
        /// spacing for its own tree.
        /// </summary>
        public static double NodeWidth = 150;
        /// <summary>
        /// Box height in pixels; every y passed between the layout methods is a box centre, so a
        /// box's top is y - 19.
        /// </summary>
        public static double NodeHeight = 38;
        public static double HorizontalSpacing = 8;
        public static double VerticalSpacing = 14;
        /// <summary>
        /// Stroke width of the connector lines and of the thin separators drawn inside each box.
        /// </summary>
        private const double LineThickness = 0.5; 
        /// <summary>
        /// Fixed at 700 x 980 by the constructor and never resized; Render positions the root from
        /// this width and the PNG export uses this size for its bitmap.
        /// </summary>
        private readonly Canvas _canvas;
        /// <summary>
        /// Horizontal shift in pixels added to boxes on every level except the root and the deepest
        /// one. Child x is derived from the parent's shifted position, so the shift carries down
        /// level by level.
        /// </summary>
        private readonly int defaultOverlay = 80;
        private readonly Brush _lineBrush = Brushes.LightSlateGray;

        public TournamentBracketRenderer()
        {
            _canvas = new Canvas
            {
                Height = 980,
                Width = 700
            };
        }

        /// <summary>
        /// Returns with the canvas empty when root is null. The root is given the whole bracket
        /// height as its subtree height, so its two children sit a quarter of that height above and
        /// below its centre.
        /// </summary>
        public void Render(BracketsInfo bracketsInfo, TournamentPair root)
        {
            _canvas.Children.Clear();
            if (root == null) return;

            var leafCount = CountLeaves(root);
            // Trees with eight or fewer leaves are spaced wider; the spacing is set before any
            // height is computed.
            HorizontalSpacing = leafCount <= 8 ? 7 : 8;
            VerticalSpacing = leafCount <= 8 ? 40 : 14;
            // Leaves stacked with spacing between them but not after the last, e.g. 12 leaves
            // give 12 * (38 + 14) - 14 = 610.
            var totalHeight = leafCount * (NodeHeight + VerticalSpacing) - VerticalSpacing;
            // A single node counts as depth 1. The layouts compare depth (0 at the root) with
            // maxDepth - 1 and maxDepth - 2 to find the deepest and next-to-deepest levels.
            var maxDepth = GetMaxDepth(root);

            // The root box's left edge is one box width plus 50 pixels in from the canvas's right
            // side: 700 - 150 - 50 = 500.
            var rootX = _canvas.Width - NodeWidth - 50;
            // E.g. 4 leaves with spacing 40 give totalHeight 4 * 78 - 40 = 272, so the root is
            // centred at 136 and its top is at 117.
            var rootY = totalHeight / 2;
            if (leafCount <= 8)
            {
                RenderSingleNode(bracketsInfo, root, rootX, rootY, totalHeight, 0, maxDepth);
            }
            else
            {
                RenderUnitedNode(bracketsInfo, root, rootX, rootY, totalHeight, 0, maxDepth);
            }
       }

        /// <summary>
        /// Draws one box for node, with its Order rotated in a narrow left column and the name and
        /// team found by node.PersonId, then recurses into both children. Inner nodes get a box as
        /// well as leaves; a PersonId with no match in SportsmenInfo leaves both text rows empty.
        /// </summary>
        private void RenderSingleNode(BracketsInfo bracketsInfo, TournamentPair node, double x, double y, double subtreeHeight, int depth, int maxDepth)
        {
            // Worked case with four levels and spacing 8: the root box is at 500; depth 1 gets x =
            // 342 and box 422; depth 2 gets x = 264 and box 344; the leaves get x = 186 and box
            // 186 with no shift.
            var overlay = depth < maxDepth - 1 && depth != 0 ? defaultOverlay : 0;
            if (node == null) return;

            
            var border = new Border
            {
                Width = NodeWidth,
                Height = NodeHeight,
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.LightSlateGray,
                Margin = new Thickness(0, LineThickness, 0, 0)
            };

            var textGrid = new Grid
            {
                Margin = new Thickness(0), 
                VerticalAlignment = VerticalAlignment.Stretch
            };
            // Column 0 holds the order number spanning both rows; column 1 holds one text line per
            // row, each row taking half the box height.
            textGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }); // Order
            textGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }); // Фамилия
            textGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            textGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var numberBorder = new Border
            {
                Width = 20,
                BorderThickness = new Thickness(0, 0, LineThickness, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(0),
                BorderBrush = Brushes.Gray
            };

            var vertTextBlock = new TextBlock
            {
                Text = $"{node.Order}",
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Width = 25,
                FontWeight = FontWeights.Bold,
                FontSize = 9
            };

            // A LayoutTransform (not a RenderTransform) makes layout measure the rotated size, so
            // the number is fitted into the 20-pixel column as vertical text.
            vertTextBlock.LayoutTransform = new RotateTransform(-90); 

            numberBorder.Child = vertTextBlock;

            Grid.SetRow(numberBorder, 0); 
            Grid.SetColumn(numberBorder, 0); 
            Grid.SetRowSpan(numberBorder, 2); 

            textGrid.Children.Add(numberBorder);

            var lastNameBorder = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, LineThickness),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                BorderBrush = Brushes.LightSlateGray,
                Margin = new Thickness(0, 0, 0, LineThickness)
            };


                // The participant is found by a linear search over SportsmenInfo, done twice per
                // box, once for the name and once for the team.
                var lastNameTextBlock = new TextBlock
                {
                    Text = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == node.PersonId)?.Name ?? string.Empty,
                    TextAlignment = TextAlignment.Justify,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Padding = new Thickness(1, 0, 0, 0),
                    FontWeight = FontWeights.Normal,
                    Margin = new Thickness(2, 0, 0, 0),
                    FontSize = 9
                };
            

            lastNameBorder.Child = lastNameTextBlock;

            Grid.SetRow(lastNameBorder, 0); 
            Grid.SetColumn(lastNameBorder, 1); 

            textGrid.Children.Add(lastNameBorder);
            
            var teamBorder = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                BorderBrush = Brushes.Gray,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };


            var teamTextBlock = new TextBlock
            {
                Text = bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == node.PersonId)?.Team ?? string.Empty,
                TextAlignment = TextAlignment.Justify,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(1, 0, 0, 0),
                FontWeight = FontWeights.Normal,
                Margin = new Thickness(2, 0, 0, 0),
                FontSize=9
            };
            
            teamBorder.Child = teamTextBlock;
            
            Grid.SetRow(teamBorder, 1);
            Grid.SetColumn(teamBorder, 1);

            textGrid.Children.Add(teamBorder);

            border.Child = textGrid;

            // Only the left edge takes the overlay; the top is half a box height above the centre
            // y.
            Canvas.SetLeft(border, x + overlay);
            Canvas.SetTop(border, y - NodeHeight / 2);
            _canvas.Children.Add(border);
            if (node.Left != null || node.Right != null)
            {
                // Children sit one box width plus HorizontalSpacing left of this node's unshifted
                // x plus its overlay, e.g. 500 - 150 - 7 + 0 = 343 below the root.
                var childX = x - NodeWidth - HorizontalSpacing + overlay;
                // With subtree height 272 and centre 136, the children land at 68 and 204. Each
                // child then gets its own subtree height from its leaf count, so the spread
                // shrinks at each level down.
                var childYTop = y - subtreeHeight / 4;
                var childYBottom = y + subtreeHeight / 4;

                // With only one child, that child keeps its own side's position rather than moving
                // to the parent's centre: a lone left child stays on the upper row and a lone
                // right child on the lower one.
                if (node.Right == null) childYBottom = childYTop;
                if (node.Left == null) childYTop = childYBottom;

                // Equals the overlay the child will apply to itself (0 only when the child is on
                // the deepest level), so each connector starts at the child box's right edge.
                var nextOverlay = depth == maxDepth - 2 ? 0 : defaultOverlay;

                if (node.Left != null)
                {
                    var leftHeight = CalculateSubtreeHeight(node.Left);
                    RenderSingleNode(bracketsInfo, node.Left, childX, childYTop, leftHeight, depth + 1, maxDepth);
                    // The line is added after the child's subtree, ending at x + NodeWidth on this
                    // box's top edge for the left child and its bottom edge for the right child.
                    DrawConnectionLine(childX + NodeWidth + nextOverlay, childYTop, x + NodeWidth, y - NodeHeight / 2);
                }
                if (node.Right != null)
                {
                    var rightHeight = CalculateSubtreeHeight(node.Right);
                    RenderSingleNode(bracketsInfo, node.Right, childX, childYBottom, rightHeight, depth + 1, maxDepth);
                    DrawConnectionLine(childX + NodeWidth + nextOverlay, childYBottom, x + NodeWidth, y + NodeHeight / 2);
                }
            }
        }

        /// <summary>
        /// Same geometry as RenderSingleNode, but each box shows a pair: the upper row holds the
        /// left child's participant and the lower row the right child's. A node with Order 0 draws
        /// nothing and stops there, leaving its whole subtree out, and children are drawn only when
        /// both are present.
        /// </summary>
        private void RenderUnitedNode(BracketsInfo bracketsInfo, TournamentPair node, double x, double y, double subtreeHeight, int depth, int maxDepth)
        {
            var overlay = depth < maxDepth - 1 && depth != 0 ? defaultOverlay : 0;
            if (node == null ) return;
            if(node.Order == 0)
                return;

            var border = new Border
            {
                Width = NodeWidth,
                Height = NodeHeight,
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.LightSlateGray,
                Margin = new Thickness(0, LineThickness, 0, 0)
            };

            var textGrid = new Grid
            {
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Stretch
            };
            textGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            textGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            textGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            textGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            
            var numberBorder = new Border
            {
                Width = 20,
                BorderThickness = new Thickness(0, 0, LineThickness, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(0),
                BorderBrush = Brushes.Gray
            };


            
            var vertTextBlock = new TextBlock
            {
                Text = $"{node.Order}",
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Width = 25,
                FontWeight = FontWeights.Bold,
                FontSize = node.Order.ToString().Length > 2 ? 10 : 12
            };


            vertTextBlock.LayoutTransform = new RotateTransform(-90); 

            numberBorder.Child = vertTextBlock;

            Grid.SetRow(numberBorder, 0); 
            Grid.SetColumn(numberBorder, 0); 
            Grid.SetRowSpan(numberBorder, 2); 
            
            textGrid.Children.Add(numberBorder);
            
            var firstPersonBorder = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, LineThickness),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                BorderBrush = Brushes.LightSlateGray,
                Margin = new Thickness(0, 0, 0, LineThickness)
            };

            
            
           // Each row reads name, ". ", team; when the child or its participant is missing the row
           // is just ". ".
           var firstPersonText = $"{bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == node.Left?.PersonId)?.Name ?? string.Empty}" + ". " +
              $"{bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == node.Left?.PersonId)?.Team ?? string.Empty}";
         
            var  firstPersonTextBlock = new TextBlock
                {
                    Text = firstPersonText ?? "",
                    TextAlignment = TextAlignment.Justify,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Padding = new Thickness(1,0,0,0),
                    FontWeight = FontWeights.Normal,
                    Margin = new Thickness(2, 0, 0, 0),
                    FontSize=9
                };

            firstPersonBorder.Child = firstPersonTextBlock;

            Grid.SetRow(firstPersonBorder, 0);
            Grid.SetColumn(firstPersonBorder, 1);

            textGrid.Children.Add(firstPersonBorder);

            var secondPersonBorder = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 0),
                BorderBrush = Brushes.Gray,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };

            var seconndPlayerText =  $"{bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == node.Right?.PersonId)?.Name ?? string.Empty}" + ". " +
                $"{bracketsInfo.SportsmenInfo.FirstOrDefault(s => s.Id == node.Right?.PersonId)?.Team ?? string.Empty}";

            
            var  secondPersonTextBlock = new TextBlock
                {
                    Text = seconndPlayerText,
                    TextAlignment = TextAlignment.Justify,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Padding = new Thickness(1,0,0,0),
                    FontWeight = FontWeights.Normal,
                    Margin = new Thickness(2, 0, 0, 0),
                    FontSize=9
                };
            

            secondPersonBorder.Child = secondPersonTextBlock;

            Grid.SetRow(secondPersonBorder, 1);
            Grid.SetColumn(secondPersonBorder, 1);

            textGrid.Children.Add(secondPersonBorder);

            border.Child = textGrid;

            Canvas.SetLeft(border, x + overlay);
            Canvas.SetTop(border, y - NodeHeight / 2);
            _canvas.Children.Add(border); 
            
            if (node.Left != null || node.Right != null)
            {
                var childX = x - NodeWidth - HorizontalSpacing + overlay;
                var childYTop = y - subtreeHeight / 4;
                var childYBottom = y + subtreeHeight / 4;

                if (node.Right == null) childYBottom = childYTop;
                if (node.Left == null) childYTop = childYBottom;
                
                var nextOverlay = depth == maxDepth - 2 ? 0 : defaultOverlay;


                if (node.Left != null && node.Right != null)
                {
                    var leftHeight = CalculateSubtreeHeight(node.Left);
                    
                    RenderUnitedNode(bracketsInfo,node.Left, childX, childYTop, leftHeight, depth + 1, maxDepth);
                    
                    // A child with Order 0 drew nothing, so no connector is drawn to it either.
                    if(node.Left.Order != 0)
                        DrawConnectionLine(childX + NodeWidth + nextOverlay, childYTop, x + NodeWidth, y - NodeHeight / 2);
                }

                if (node.Right != null && node.Left != null)
                {
                    var rightHeight = CalculateSubtreeHeight(node.Right);
                    
                    RenderUnitedNode(bracketsInfo,node.Right, childX, childYBottom, rightHeight, depth + 1, maxDepth);
                    
                    if(node.Right.Order != 0)
                        DrawConnectionLine(childX + NodeWidth + nextOverlay, childYBottom, x + NodeWidth, y + NodeHeight / 2);
                }
            }
        }
        /// <summary>
        /// Lays out only the children of node through RenderUnitedNode, using the same child
        /// positions and connectors but drawing no box for node itself. The overlay is passed in
        /// rather than derived from depth, depth comes last in the parameter list, and a lone child
        /// is still drawn.
        /// </summary>
        void PopulateNode(BracketsInfo bracketsInfo, TournamentPair node, double x, double y, double subtreeHeight, int overlay, int maxDepth, int depth)
        {
            if (node == null) return;

            if (node.Left != null || node.Right != null)
            {
                var childX = x - NodeWidth - HorizontalSpacing + overlay;
                var childYTop = y - subtreeHeight / 4;
                var childYBottom = y + subtreeHeight / 4;

                if (node.Right == null) childYBottom = childYTop;
                if (node.Left == null) childYTop = childYBottom;

                var nextOverlay = depth == maxDepth - 2 ? 0 : defaultOverlay;

                if (node.Left != null)
                {
                    var leftHeight = CalculateSubtreeHeight(node.Left);
                    RenderUnitedNode(bracketsInfo, node.Left, childX, childYTop, leftHeight, depth + 1, maxDepth);
                    DrawConnectionLine(childX + NodeWidth + nextOverlay, childYTop, x + NodeWidth, y - NodeHeight / 2);
                }

                if (node.Right != null)
                {
                    var rightHeight = CalculateSubtreeHeight(node.Right);
                    RenderUnitedNode(bracketsInfo, node.Right, childX, childYBottom, rightHeight, depth + 1, maxDepth);
                    DrawConnectionLine(childX + NodeWidth + nextOverlay, childYBottom, x + NodeWidth, y + NodeHeight / 2);
                }
            }
        }

        /// <summary>
        /// Draws an elbow: a horizontal segment to the column halfway between startX and endX, then
        /// a vertical one to endY; the path stops on that middle column. E.g. start (300, 68) and
        /// end (650, 117) give points (475, 68) and (475, 117).
        /// </summary>
        private void DrawConnectionLine(double startX, double startY, double endX, double endY)
        {
            var path = new System.Windows.Shapes.Path
            {
                Stroke = _lineBrush,
                StrokeThickness = LineThickness,
                Data = new PathGeometry
                {
                    Figures = new PathFigureCollection
                    {
                        new PathFigure
                        {
                            StartPoint = new Point(startX, startY),
                            Segments = new PathSegmentCollection
                            {
                                new LineSegment(new Point((startX + endX) / 2, startY), true), 
                                new LineSegment(new Point((startX + endX) / 2, endY), true)     
                            }
                        }
                    }
                }
            };

            _canvas.Children.Add(path);
        }


        /// <summary>
        /// Null counts 0 and a node without children counts 1, so a node with one child counts only
        /// that child's leaves.
        /// </summary>
        private int CountLeaves(TournamentPair node)
        {
            if (node == null) return 0;
            if (node.Left == null && node.Right == null) return 1; 
            return CountLeaves(node.Left) + CountLeaves(node.Right);
        }

        /// <summary>
        /// Uses the same stacking formula as Render, with the static spacing that the current
        /// Render call set.
        /// </summary>
        private double CalculateSubtreeHeight(TournamentPair node)
        {
            var leafCount = CountLeaves(node);
            return leafCount * (NodeHeight + VerticalSpacing) - VerticalSpacing;
        }

        /// <summary>
        /// E.g. a root with two leaf children gives 2, and a lone root gives 1.
        /// </summary>
        private int GetMaxDepth(TournamentPair node)
        {
            if (node == null) return 0;
            var leftDepth = GetMaxDepth(node.Left);
            var rightDepth = GetMaxDepth(node.Right);
            return 1 + Math.Max(leftDepth, rightDepth);
        }


        /// <summary>
        /// Serializes the canvas with all its boxes and lines as indented XAML. StringWriter
        /// reports UTF-16, so XmlWriter writes a UTF-16 declaration, and that exact text is then
        /// removed. Any exception gives an empty string instead of propagating.
        /// </summary>
        public string CanvasToXaml()
        {
            var stringWriter = new StringWriter();
            var xmlWriterSettings = new XmlWriterSettings
            {
                Indent = true
            };

            try
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
                {
                    XamlWriter.Save(_canvas, xmlWriter);
                }

                return stringWriter.ToString().Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", string.Empty);
            }
            catch (Exception e)
            { 
                return string.Empty;
            }
        }
        
        public string CropCanvasToBase64()
        {
            // The canvas is shown in no window, so it is laid out here before its bounds are read.
            _canvas.Measure(new Size(_canvas.Width, _canvas.Height));
            _canvas.Arrange(new Rect(new Size(_canvas.Width, _canvas.Height)));
            Rect bounds = VisualTreeHelper.GetDescendantBounds(_canvas);
        
            // The bitmap always has the full canvas size at 96 DPI, however small the drawn
            // content is.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)_canvas.Width, (int)_canvas.Height, 96, 96, PixelFormats.Pbgra32);
            
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                VisualBrush visualBrush = new VisualBrush(_canvas);
                // The canvas is painted through a VisualBrush into a rectangle at the origin sized
                // to the content bounds, so the drawing starts at the top-left and nothing is
                // drawn on the rest of the bitmap.
                drawingContext.DrawRectangle(visualBrush, null, new Rect(new Point(), bounds.Size));
            }
            
            renderTargetBitmap.Render(drawingVisual);
            
            PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
            
            using (MemoryStream ms = new MemoryStream())
            {
                pngEncoder.Save(ms); 
                // The PNG bytes are returned as a base64 string.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

    }
    
}
