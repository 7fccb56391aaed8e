using System.Windows.Controls;

namespace TaskFooey.Controls
{
    /// <summary>
    /// A task of the user's that waits on another person's task.
    /// </summary>
    public partial class WaitTask : UserControl
    {
        public WaitTask()
        {
            InitializeComponent();
        }
    }
}
