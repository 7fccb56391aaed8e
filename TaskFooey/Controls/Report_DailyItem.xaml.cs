using System.Windows.Controls;

namespace TaskFooey.Controls
{
    /// <summary>
    /// One task of a day in the daily report, with its minutes.
    /// </summary>
    public partial class Report_DailyItem : UserControl
    {
        public Report_DailyItem()
        {
            InitializeComponent();
        }
    }
}
