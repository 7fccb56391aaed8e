/*
 * Asks what the user worked on since the last recorded span and stores it as a TaskTime row.
 * Static StartTaskTime marks the start of the unrecorded span: the constructor fills it from the
 * latest TaskTime end, or from now minus the interval when none exist, and each save resets it to
 * DateTime.MinValue so the next popup recomputes it. Static SelectedProject and SelectedTask carry
 * the last choice across popups to preselect the combo boxes. Both save handlers either stretch
 * the latest TaskTime when its task matches or add a row from StartTaskTime to now.
 */
using AllaVel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TaskFooey.Pages
{
    /// <summary>
    /// Interaction logic for WhatchaDoinPopup.xaml
    /// </summary>
    public partial class WhatchaDoinPopup : Window
    {
        /// <summary>
        /// -1 means no earlier choice; PopulateLists preselects only when set. Being static, these
        /// persist across popup instances.
        /// </summary>
        public static int SelectedTask = -1;
        public static int SelectedProject = -1;

        /// <summary>
        /// interval is in milliseconds, the TimeSpan's last argument; 900000 puts the start 15
        /// minutes back when no TaskTimes exist.
        /// </summary>
        public WhatchaDoinPopup(int interval)
        {
            InitializeComponent();
            // MinValue means unset or reset after a save; otherwise the earlier start is kept, so
            // time keeps accumulating across popups closed without saving.
            if (WhatchaDoinPopup.StartTaskTime == DateTime.MinValue)
            {
                using (TaskFuEntities entities = new TaskFuEntities())
                {
                    if (entities.TaskTimes.Any())
                    {
                        // Max picks the latest end time; .Value throws if that maximum is null.
                        // The next line finds the row holding that time.
                        DateTime lastTaskTime = entities.TaskTimes.Max(o => o.EndTime).Value;
                        StartTaskTime = entities.TaskTimes.FirstOrDefault(o => o.EndTime == lastTaskTime).EndTime.Value;
                    }
                    else
                    {
                        StartTaskTime = DateTime.Now.Subtract(new TimeSpan(0,0,0,0, interval));
                    }
                }
                
            }

            // Start 10:00 and now 10:47:30 give 47.5 total minutes, shown as 47.
            TimeSpan ts = DateTime.Now.Subtract(WhatchaDoinPopup.StartTaskTime);
            // Whole minutes, as the label's "minutes" unit reads.
            this.lblMinutes.Content = ((int)ts.TotalMinutes).ToString();
            this.lblMinuteUnits.Content = "minutes";
            PopulateLists();
        }

        private void PopulateLists()
        {
            using (TaskFuEntities entities = new TaskFuEntities())
            {
                var projList = entities.Projects.ToList();
                this.cboProject.DisplayMemberPath = "Name";
                this.cboProject.SelectedValuePath = "Id";
                this.cboProject.ItemsSource = projList;

                var taskList = entities.Tasks.ToList();
                this.cboTask.ItemsSource = taskList;
                this.cboTask.DisplayMemberPath = "Title";
                this.cboTask.SelectedValuePath = "Id";

                // Setting cboProject.SelectedValue fires cboProject_SelectionChanged, which swaps
                // cboTask to that project's tasks before the task is preselected.
                if (SelectedProject != -1)
                {
                    this.cboProject.SelectedValue = SelectedProject;
                }
                if (SelectedTask != -1)
                {
                    this.cboTask.SelectedValue = SelectedTask;
                }
            }
        }

        /// <summary>
        /// Closes without saving and leaves StartTaskTime set, so the next popup counts from the
        /// same start.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Narrows the task list to the chosen project; when the selection clears it returns early
        /// and the list stays as it was.
        /// </summary>
        private void cboProject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            using (TaskFuEntities entities = new TaskFuEntities())
            {
                if (this.cboProject.SelectedValue == null)
                    return;
                int projectID = Convert.ToInt32(this.cboProject.SelectedValue);
                var taskList = entities.Tasks.Where(o => o.ProjectID == projectID).ToList();
                this.cboTask.ItemsSource = taskList;
                this.cboTask.DisplayMemberPath = "Title";
                this.cboTask.SelectedValuePath = "Id";
            }
        }

        public static DateTime StartTaskTime
        {
            get;
            set;
        }

        public static int TimerInterval
        {
            get;
            set;
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            using (TaskFuEntities entities = new TaskFuEntities())
            {
                // Empty text in either box returns without saving or closing.
                if (string.IsNullOrEmpty(this.cboProject.Text))
                    return;
                if (string.IsNullOrEmpty(this.cboTask.Text))
                    return;
                int projectID = -1;
                int taskID = -1;

                // Text with no selected value is taken as a new project name; it is saved at once
                // so its Id can be used below.
                if (this.cboProject.SelectedValue == null)
                {
                    //No project selected, create a new project from the cboProject text
                    var newProject = new Project();
                    newProject.Name = this.cboProject.Text;
                    entities.Projects.Add(newProject);
                    entities.SaveChanges();
                    projectID = newProject.Id;
                }
                else
                {
                    projectID = Convert.ToInt32(this.cboProject.SelectedValue);
                }

                if (this.cboTask.SelectedValue == null)
                {
                    //No task selected, create a new task in the first category
                    var newTask = new Task();
                    newTask.ProjectID = projectID;
                    // Uses whichever category the query returns first; First() throws when there
                    // are no categories.
                    newTask.CategoryID = entities.Categories.First().Id;
                    newTask.Description = this.cboTask.Text;
                    newTask.IsComplete = false;
                    newTask.LastAlerted = DateTime.Now;
                    newTask.Title = this.cboTask.Text;
                    newTask.userID = MainWindow.LoggedInUser.Id;
                    entities.Tasks.Add(newTask);
                    entities.SaveChanges();
                    taskID = newTask.Id;
                }
                else
                {
                    taskID = Convert.ToInt32(this.cboTask.SelectedValue);
                }

                SelectedTask = taskID;
                SelectedProject = projectID;

                // Only the latest row can be extended: if the last row is task 5 ending at 10:00,
                // submitting task 5 at 10:30 moves its end to 10:30, while submitting task 6 adds
                // a row from StartTaskTime to 10:30.
                if (entities.TaskTimes.Any())
                {
                    DateTime lastTaskTime = entities.TaskTimes.Max(o => o.EndTime).Value;
                    TaskTime tt = entities.TaskTimes.FirstOrDefault(o => o.EndTime == lastTaskTime);
                    if (tt.TaskID == taskID)
                    {
                        //Same as last task, roll up the hours
                        tt.EndTime = DateTime.Now;
                    }
                    else
                    {
                        var newTaskTime = new TaskTime();
                        newTaskTime.TaskID = taskID;
                        newTaskTime.StartTime = WhatchaDoinPopup.StartTaskTime;
                        newTaskTime.EndTime = DateTime.Now;
                        entities.TaskTimes.Add(newTaskTime);
                    }
                }
                else
                {
                    var newTaskTime = new TaskTime();
                    newTaskTime.TaskID = taskID;
                    newTaskTime.StartTime = WhatchaDoinPopup.StartTaskTime;
                    newTaskTime.EndTime = DateTime.Now;
                    entities.TaskTimes.Add(newTaskTime);
                }
                entities.SaveChanges();
                // Reset so the next popup recomputes its start from the end time just saved.
                WhatchaDoinPopup.StartTaskTime = DateTime.MinValue;
            }
            this.Close();
        }

        /// <summary>
        /// Same recording flow as btnSubmit_Click, but charges the span to a task found by the
        /// title "Not Recorded", created on first use with category 1, IsComplete true and no
        /// ProjectID set.
        /// </summary>
        private void btnNoRecord_Click(object sender, RoutedEventArgs e)
        {
            using (TaskFuEntities entities = new TaskFuEntities())
            {
                var task = entities.Tasks.FirstOrDefault(o => o.Title == "Not Recorded");
                if (task == null)
                {
                    //Create it
                    var newTask = new Task();
                    newTask.CategoryID = 1;
                    newTask.Description = "Not Recorded";
                    newTask.IsComplete = true;
                    newTask.LastAlerted = DateTime.Now;
                    newTask.Title = "Not Recorded";
                    newTask.userID = MainWindow.LoggedInUser.Id;
                    entities.Tasks.Add(newTask);
                    entities.SaveChanges();

                    task = newTask;
                }

                if (entities.TaskTimes.Any())
                {
                    DateTime lastTaskTime = entities.TaskTimes.Max(o => o.EndTime).Value;
                    TaskTime tt = entities.TaskTimes.FirstOrDefault(o => o.EndTime == lastTaskTime);
                    if (tt.TaskID == task.Id)
                    {
                        //Same as last task, roll up the hours
                        tt.EndTime = DateTime.Now;
                    }
                    else
                    {
                        var newTaskTime = new TaskTime();
                        newTaskTime.TaskID = task.Id;
                        newTaskTime.StartTime = WhatchaDoinPopup.StartTaskTime;
                        newTaskTime.EndTime = DateTime.Now;
                        entities.TaskTimes.Add(newTaskTime);
                    }
                }
                else
                {
                    var newTaskTime = new TaskTime();
                    newTaskTime.TaskID = task.Id;
                    newTaskTime.StartTime = WhatchaDoinPopup.StartTaskTime;
                    newTaskTime.EndTime = DateTime.Now;
                    entities.TaskTimes.Add(newTaskTime);
                }
                entities.SaveChanges();
                WhatchaDoinPopup.StartTaskTime = DateTime.MinValue;
            }
            this.Close();
        }
    }
}
