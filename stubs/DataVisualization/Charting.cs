/*
 * Stand-in for the WPF Toolkit chart (System.Windows.Controls.DataVisualization.Charting in
 * System.Windows.Controls.DataVisualization.Toolkit.dll), which no package source serves here. Plain
 * controls with only the members the admin tool's XAML and code use; they hold the series and
 * their bound data but draw nothing.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Controls.DataVisualization.Charting
{
    [ContentProperty("Series")]
    public class Chart : Control
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(Chart));

        private readonly ObservableCollection<Series> series = new ObservableCollection<Series>();

        public Chart()
        {
            // The series are the chart's logical children, so they inherit its DataContext and
            // ItemsSource="{Binding}" reaches the data the code sets on the chart.
            series.CollectionChanged += OnSeriesChanged;
        }

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Collection<Series> Series
        {
            get { return series; }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return series.GetEnumerator(); }
        }

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object item in e.OldItems)
                {
                    RemoveLogicalChild(item);
                }
            }
            if (e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    AddLogicalChild(item);
                }
            }
        }
    }

    public abstract class Series : Control
    {
        /// <summary>
        /// The entries the chart's legend shows for this series.
        /// </summary>
        public ObservableCollection<object> LegendItems { get; } = new ObservableCollection<object>();
    }

    public class AreaSeries : Series
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AreaSeries));

        public AreaSeries()
        {
            // A single series has one legend entry, for itself.
            LegendItems.Add(null);
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Name of the items' property giving each point's value (the y axis).
        /// </summary>
        public string DependentValuePath { get; set; }

        /// <summary>
        /// Name of the items' property giving each point's category (the x axis).
        /// </summary>
        public string IndependentValuePath { get; set; }
    }
}
