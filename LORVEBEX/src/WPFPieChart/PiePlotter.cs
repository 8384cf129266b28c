/*
 * A pie chart drawn on a Canvas. Its items are its DataContext (any IEnumerable, usually inherited
 * from the hosting view); PlottedProperty names the items' property whose values size the slices.
 * The slices are redrawn when the items, the collection's contents, PlottedProperty or the size
 * change. Items whose value is missing or not a positive number get no slice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using CalleRel.Util;

namespace WPFPieChart
{
    public class PiePlotter : Canvas
    {
        public static readonly DependencyProperty PlottedPropertyProperty =
            DependencyProperty.Register("PlottedProperty", typeof(string), typeof(PiePlotter),
                new PropertyMetadata(null, (d, e) => ((PiePlotter)d).ConstructPiePieces()));

        private static readonly Brush[] SliceBrushes =
        {
            Brushes.SteelBlue, Brushes.Orange, Brushes.SeaGreen, Brushes.IndianRed, Brushes.MediumPurple,
            Brushes.Goldenrod, Brushes.CadetBlue, Brushes.Peru, Brushes.OliveDrab, Brushes.SlateGray
        };

        private INotifyCollectionChanged observedItems;

        public PiePlotter()
        {
            DataContextChanged += OnDataContextChanged;
            SizeChanged += (s, e) => ConstructPiePieces();
        }

        public string PlottedProperty
        {
            get { return (string)GetValue(PlottedPropertyProperty); }
            set { SetValue(PlottedPropertyProperty, value); }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (observedItems != null)
            {
                observedItems.CollectionChanged -= OnItemsChanged;
            }
            observedItems = DataContext as INotifyCollectionChanged;
            if (observedItems != null)
            {
                observedItems.CollectionChanged += OnItemsChanged;
            }
            ConstructPiePieces();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ConstructPiePieces();
        }

        private void ConstructPiePieces()
        {
            Children.Clear();
            IEnumerable items = DataContext as IEnumerable;
            if (items == null || String.IsNullOrEmpty(PlottedProperty))
            {
                return;
            }

            List<KeyValuePair<object, double>> slices = new List<KeyValuePair<object, double>>();
            double total = 0;
            foreach (object item in items)
            {
                double value = GetPlottedValue(item);
                if (value > 0)
                {
                    slices.Add(new KeyValuePair<object, double>(item, value));
                    total += value;
                }
            }

            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            Point centre = new Point(ActualWidth / 2, ActualHeight / 2);
            double angle = 0;
            for (int i = 0; i < slices.Count; i++)
            {
                double sweep = slices[i].Value / total * 360;
                Path slice = new Path();
                slice.Fill = SliceBrushes[i % SliceBrushes.Length];
                slice.Stroke = Brushes.White;
                slice.Data = sweep >= 360 ? new EllipseGeometry(centre, radius, radius) : SliceGeometry(centre, radius, angle, sweep);
                // The tooltip shows the plotted value, e.g. 1024 as "1,024.00".
                slice.SetBinding(ToolTipProperty, new Binding(PlottedProperty)
                {
                    Source = slices[i].Key,
                    Converter = new FormattingConverter(),
                    ConverterParameter = "{0:N2}"
                });
                Children.Add(slice);
                angle += sweep;
            }
        }

        /// <summary>
        /// The wedge from angle to angle + sweep, in degrees clockwise from straight up.
        /// </summary>
        private static Geometry SliceGeometry(Point centre, double radius, double angle, double sweep)
        {
            Point start = Utils.ComputeCartesianCoordinate(angle, radius);
            Point end = Utils.ComputeCartesianCoordinate(angle + sweep, radius);
            PathFigure figure = new PathFigure();
            figure.StartPoint = centre;
            figure.IsClosed = true;
            figure.Segments.Add(new LineSegment(new Point(centre.X + start.X, centre.Y + start.Y), true));
            figure.Segments.Add(new ArcSegment(new Point(centre.X + end.X, centre.Y + end.Y), new Size(radius, radius), 0,
                sweep > 180, SweepDirection.Clockwise, true));
            PathGeometry geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            return geometry;
        }

        /// <summary>
        /// The item's PlottedProperty value as a number, or 0 when it has no such property or the
        /// value is not numeric (such as a name column).
        /// </summary>
        private double GetPlottedValue(object item)
        {
            PropertyInfo property = item == null ? null : item.GetType().GetProperty(PlottedProperty);
            object value = property == null ? null : property.GetValue(item, null);
            double number;
            return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : 0;
        }
    }
}
