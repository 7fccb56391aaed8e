/*
 * Records where the time since the last entry went. The static StartTaskTime marks the start of
 * the unrecorded span. When it is MinValue, the constructor sets it to the latest TaskTime end, or
 * to one interval before now if no entries exist, and then shows the elapsed whole minutes. Submit
 * or No Record saves a TaskTime from that start to now, or extends the latest row when it belongs
 * to the same task. Both then reset StartTaskTime to MinValue, so the next popup measures from the
 * end just saved. SelectedProject and SelectedTask carry the last choices into the next popup.
 */
using System;
using System.Linq;
using System.Windows;
using AllaVel;
using System.Windows.Controls;

namespace TrackFu
{
    /// <summary>
    /// Interaction logic for WhatchaDoinPopup.xaml
    /// </summary>
    public partial class WhatchaDoinPopup : Window
    {
        /// <summary>
        /// -1 means nothing has been chosen yet, and PopulateLists skips preselection in that case.
        /// </summary>
        public static int SelectedTask = -1;
        public static int SelectedProject = -1;

        static DateTime StartTimeEntry;
        static int timerInterval;

        public WhatchaDoinPopup(int interval)
        {
            InitializeComponent();


            // MinValue is the "not yet known" marker, set again after every save.
            if (StartTaskTime == DateTime.MinValue)
            {
                using (var dc = new TaskFuEntities())
                {
                    //Need to know if this is the very first time the app is being run
                    if (dc.TaskTimes.Any())
                    {
                        var lastTaskTime = dc.TaskTimes.Max(o => o.EndTime);
                        var lastTask = dc.TaskTimes.FirstOrDefault(o => o.EndTime == lastTaskTime);
                        // The latest entry is found as the maximum EndTime and then the first row
                        // with that value, so on a tie one of the matching rows is used.
                        StartTaskTime = lastTask.EndTime.Value;
                    }
                    else
                    {
                        // With no entries yet the span is one interval long; an interval of 900000
                        // ms puts the start fifteen minutes ago.
                        StartTaskTime = DateTime.Now.Subtract(TimeSpan.FromMilliseconds(interval));
                    }
                }
            }
            TimeSpan ts = DateTime.Now.Subtract(StartTaskTime);
            // Truncated to whole minutes, so 14 minutes 50 seconds shows 14.
            lblMinutes.Content = ((int)ts.TotalMinutes).ToString();
            lblMinuteUnits.Content = "minutes";


            PopulateLists();

        }

        /// <summary>
        /// Loads all projects and all tasks, not filtered by project, then reselects the ids
        /// remembered from the last submit.
        /// </summary>
        private void PopulateLists()
        {
            using (var dc = new TaskFuEntities())
            {
                var projects = dc.Projects.ToList();
                cboProject.DisplayMemberPath = "Name";
                cboProject.SelectedValuePath = "Id";
                cboProject.ItemsSource = projects;

                var tasks = dc.Tasks.ToList();
                cboTask.ItemsSource = tasks;
                cboTask.DisplayMemberPath = "Title";
                cboTask.SelectedValuePath = "Id";

                if (SelectedProject != -1)
                {
                    cboProject.SelectedValue = SelectedProject;
                }

                if (SelectedTask != -1)
                {
                    cboTask.SelectedValue = SelectedTask;
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();


        }
        private void cboProject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            using (var dc = new TaskFuEntities())
            {
                if (cboProject.SelectedValue == null)
                    return;
                int projectID = Convert.ToInt32(cboProject.SelectedValue);


                // Narrows the task list to the chosen project; a typed name that matches no item
                // leaves SelectedValue null and returns before this point.
                var tasks = dc.Tasks.Where(o => o.ProjectID == projectID).ToList();

                cboTask.ItemsSource = tasks;
                cboTask.DisplayMemberPath = "Title";
                cboTask.SelectedValuePath = "Id";
            }
        }

        public static DateTime StartTaskTime
        {
            get { return StartTimeEntry; }
            set { StartTimeEntry = value; }
        }
        public static int TimerInterval
        {
            get { return timerInterval; }
            set { timerInterval = value; }
        }


        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            using (var dc = new TaskFuEntities())
            {
                // Both boxes must hold text, typed or selected; otherwise the click does nothing
                // and the popup stays open.
                if (string.IsNullOrEmpty(cboProject.Text))
                    return;

                if (string.IsNullOrEmpty(cboTask.Text))
                    return;



                //Get/create project.
                int projectID = -1;
                int taskID = -1;
                // A null SelectedValue means the text was typed rather than picked, so a new
                // project is created and saved at once to obtain its Id for the task.
                if (cboProject.SelectedValue == null)
                {
                    var project = new Project { Name = cboProject.Text };
                    dc.Projects.Add(project);
                    dc.SaveChanges();
                    projectID = project.Id;
                }
                else
                {
                    projectID = Convert.ToInt32(cboProject.SelectedValue);
                }

                //get/create task
                if (cboTask.SelectedValue == null)
                {
                    // New tasks take the first category in the table and belong to the user in
                    // MainWindow.LoggedInUser, which must be set before a submit.
                    var task = new AllaVel.Task
                    {
                        ProjectID = projectID,
                        CategoryID = dc.Categories.First().Id,
                        Description = cboTask.Text,
                        IsComplete = false,
                        LastAlerted = DateTime.Now,
                        Title = cboTask.Text,
                        userID = MainWindow.LoggedInUser.Id
                    };
                    dc.Tasks.Add(task);
                    dc.SaveChanges();
                    taskID = task.Id;
                }
                else
                {
                    taskID = Convert.ToInt32(cboTask.SelectedValue);
                }


                // Remembered so the next popup preselects the same project and task.
                SelectedTask = taskID;
                SelectedProject = projectID;
                var EndTaskTime = DateTime.Now;



                if (dc.TaskTimes.Any())
                {
                    var lastTaskTime = dc.TaskTimes.Max(o => o.EndTime);
                    var lastTask = dc.TaskTimes.FirstOrDefault(o => o.EndTime == lastTaskTime);
                    // Consecutive spans on the same task are merged: the latest row's EndTime
                    // moves to now, and StartTaskTime is not used.
                    if (lastTask.TaskID == taskID)
                    {
                        lastTask.EndTime = EndTaskTime;
                    }
                    else
                    {
                        var taskTime = new TaskTime
                        {
                            TaskID = taskID,
                            StartTime = StartTaskTime,
                            EndTime = EndTaskTime
                        };
                        dc.TaskTimes.Add(taskTime);
                    }
                }
                else
                {
                    var taskTime = new TaskTime
                    {
                        TaskID = taskID,
                        StartTime = StartTaskTime,
                        EndTime = EndTaskTime
                    };
                    dc.TaskTimes.Add(taskTime);
                }
                dc.SaveChanges();



                // Resets the marker so the next popup measures from the end just saved.
                StartTaskTime = DateTime.MinValue;
            }
            this.Close();

            Common.Tutorial.UpdateTutorial("Time Tracked");
        }

        private void btnNoRecord_Click(object sender, RoutedEventArgs e)
        {
            using (var dc = new TaskFuEntities())
            {

                // All unrecorded time goes to one shared task found by its title and created on
                // first use, with category 1 and already marked complete.
                var task = dc.Tasks.FirstOrDefault(o => o.Title == Constants.NotRecorded);
                if (task == null)
                {
                    var temp_task = new AllaVel.Task
                    {
                        CategoryID = 1,
                        Description = Constants.NotRecorded,
                        IsComplete = true,
                        LastAlerted = DateTime.Now,
                        Title = Constants.NotRecorded,
                        userID = MainWindow.LoggedInUser.Id
                    };
                    dc.Tasks.Add(temp_task);
                    dc.SaveChanges();
                    task = temp_task;
                }


                var EndTaskTime = DateTime.Now;



                if (dc.TaskTimes.Any())
                {
                    var lastTaskTime = dc.TaskTimes.Max(o => o.EndTime);
                    var lastTask = dc.TaskTimes.FirstOrDefault(o => o.EndTime == lastTaskTime);
                    // Same merge rule as submit, so a run of unrecorded spans extends one row;
                    // SelectedTask and SelectedProject are left untouched here.
                    if (lastTask.TaskID == task.Id)
                    {
                        lastTask.EndTime = EndTaskTime;
                    }
                    else
                    {
                        var taskTime = new TaskTime
                        {
                            TaskID = task.Id,
                            StartTime = StartTaskTime,
                            EndTime = EndTaskTime
                        };
                        dc.TaskTimes.Add(taskTime);
                    }
                }
                else
                {
                    var taskTime = new TaskTime
                    {
                        TaskID = task.Id,
                        StartTime = StartTaskTime,
                        EndTime = EndTaskTime
                    };
                    dc.TaskTimes.Add(taskTime);
                }
                dc.SaveChanges();



                StartTaskTime = DateTime.MinValue;

            }


            this.Close();
        }
    }
}
