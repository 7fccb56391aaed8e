using System.Windows.Controls;

namespace TaskFooey.Controls
{
    /// <summary>
    /// A heading that expands to the tasks listed under it.
    /// </summary>
    public partial class ProjectSection : UserControl
    {
        public ProjectSection(string name)
        {
            InitializeComponent();
            expander1.Header = name;
        }

        public void AddTask(TaskItem item)
        {
            stkTasks.Children.Add(item);
        }

        public void AddWaitTask(WaitTask item)
        {
            stkTasks.Children.Add(item);
        }
    }
}
