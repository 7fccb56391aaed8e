// Stand-in for Chart and PieSeries of the WPF Toolkit's charting assembly, with only the members
// TrackFu's Reports window uses. It draws no pie: the series lists each item's independent value
// beside its dependent value, under the chart's title.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class Chart : GroupBox
    {
        public object Title
        {
            get { return Header; }
            set { Header = value; }
        }
    }

    public class PieSeries : ItemsControl
    {
        public string DependentValuePath { get; set; }
        public string IndependentValuePath { get; set; }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((ContentPresenter)element).Content = ValueAt(item, IndependentValuePath) + ": " + ValueAt(item, DependentValuePath);
        }

        private static object ValueAt(object item, string path)
        {
            return item.GetType().GetProperty(path).GetValue(item, null);
        }
    }
}
