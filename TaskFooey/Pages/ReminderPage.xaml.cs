/*
 * Each action opens its own context, reloads the task by id, applies one change through
 * UpdateTask, saves and then closes the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AllaVel;

namespace TaskFooey.Pages
{
    /// <summary>
    /// Shows an open task that is due for a reminder. Remind puts its next alert the chosen
    /// interval from now; Done completes it.
    /// </summary>
    public partial class ReminderPage : Window
    {
        private readonly int TaskID;

        public ReminderPage(int taskId)
        {
            InitializeComponent();
            TaskID = taskId;
            using (var db = new TaskFuEntities())
            {
                // First throws when no task has this id, so the window must only be created for an
                // existing task.
                txtTask.Text = db.Tasks.First(o => o.Id == TaskID).Description;
            }
        }

        private void btnRemind_Click(object sender, RoutedEventArgs e)
        {
            // The chosen item's Tag holds the interval in minutes; a Tag of 30 sets LastAlerted to
            // thirty minutes after now.
            int minutes = Convert.ToInt32(((ComboBoxItem)cboInterval.SelectedItem).Tag);
            UpdateTask(task => task.LastAlerted = DateTime.Now.AddMinutes(minutes));
            Common.Tutorial.UpdateTutorial("Reminder Click");
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            UpdateTask(task => task.IsComplete = true);
        }

        private void UpdateTask(Action<Task> change)
        {
            using (var db = new TaskFuEntities())
            {
                change(db.Tasks.First(o => o.Id == TaskID));
                db.SaveChanges();
            }
            Close();
        }
    }
}
