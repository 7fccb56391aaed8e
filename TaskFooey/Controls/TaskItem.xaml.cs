using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TaskFooey.Controls
{
    /// <summary>
    /// One task in the list. A click toggles IsSelected, which the Selected Tasks buttons read.
    /// </summary>
    public partial class TaskItem : UserControl
    {
        public TaskItem()
        {
            InitializeComponent();
        }

        public int TaskID { get; set; }

        public bool IsSelected { get; private set; }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsSelected = !IsSelected;
            brdTask.Background = IsSelected ? Brushes.LightBlue : Brushes.Transparent;
            if (IsSelected) Common.Tutorial.UpdateTutorial("Task Selected");
        }
    }
}
