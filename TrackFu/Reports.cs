/*
 * Builds a time report window: the user picks a date range and a grouping, and the matching time
 * entries are shown in a grid, a pie chart and a total-time label. Clicking the report button runs
 * DisplayReport, which checks the pickers, loads the entries and hands them to one of the
 * DisplayBy methods. Each of those fills chtPie, grdTasks and lblTotalHours. Selecting a grid row
 * copies its project, task and times into the edit fields. From there the Update button rewrites
 * the stored entry, or the Add button stores a new one, creating the project and task if needed.
 * Each handler opens its own TaskFuEntities context and disposes it before returning, so no entity
 * is shared between calls.
 */
using Microsoft.Win32;
using AllaVel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TrackFu
{
    public partial class Reports : Window
    {
        /// <summary>
        /// The first four constants are the grouping combo's items, and their exact text is what
        /// the switch in DisplayReport compares against.
        /// </summary>
        private const string Chron = "Chronologic";
        private const string Daily = "daily";
        private const string Weekly = "weekly";
        private const string All = "all";
        private const string TODAY = "today";

        /// <summary>
        /// Fills the grouping combo and the two edit combos. The project and task lists hold
        /// distinct names over all rows, so a task description used in several projects appears
        /// once.
        /// </summary>
        public Reports()
        {
            InitializeComponent();
            List<string> groupingOptions = new List<string>() { Chron, Daily, Weekly, All};
             cboGroupBy.ItemsSource = groupingOptions;
             using (TaskFuEntities ctx = new TaskFuEntities())
             {
                 var projectNames = ctx.Projects.Select(o => o.Name).Distinct().ToList();
                 var taskNames = ctx.Tasks.Select(o => o.Description).Distinct().ToList();
                 cboProject.ItemsSource = projectNames;
                 cboTask.ItemsSource = taskNames;
             }

        }

        /// <summary>
        /// Checks in order that both dates and a grouping are chosen, showing a message and
        /// stopping at the first gap. It then loads the entries and passes them to the view for the
        /// chosen grouping.
        /// </summary>
        private void DisplayReport()
        {
            if (!pkStartDate.SelectedDate.HasValue)
            {
                MessageBox.Show("Please select a start date.");
                return;
            }

            if (!pkEndDate.SelectedDate.HasValue)
            {
                MessageBox.Show("Please select an end date.");
                return;
            }
                
            // Equal dates pass, giving a one-day report, because the range then runs from that
            // midnight to the next.
            if (pkStartDate.SelectedDate > pkEndDate.SelectedDate)
            {
                MessageBox.Show("Start Date must be BEFORE the selected end date.");
                return;
            }

            if (cboGroupBy.SelectedItem == null)
            {
                MessageBox.Show("Select a group by option.");
                return;
            }

            using (TaskFuEntities ctx = new TaskFuEntities())
            {
                // Only entries lying wholly inside the range are kept: a start before the first
                // day or an end after the last is dropped. The picker dates carry no time of day,
                // so the range ends at the midnight after the end date.
                DateTime endDay = pkEndDate.SelectedDate.Value.AddDays(1);
                // Sorting by start time makes the Chronologic grid list the earliest entry first.
                // It also means every grouped row takes its times from the earliest entry in its
                // group.
                var taskTimes = ctx.TaskTimes.Where(o => o.StartTime >= pkStartDate.SelectedDate && o.EndTime <= endDay).OrderBy(o => o.StartTime).ToList();
                // The selected option is matched against the constants by exact, case-sensitive
                // text. "all" lists every entry as Chronologic does, and TODAY is not among the
                // listed options.
                switch (cboGroupBy.SelectedItem.ToString())
                {
                    case All:
                    case Chron: DisplayByChron( taskTimes, pkStartDate.SelectedDate.Value, endDay); break;
                    case Daily: DisplayByDay(taskTimes, pkStartDate.SelectedDate.Value, endDay); break;
                    case Weekly: DisplayByWeekly(taskTimes, pkStartDate.SelectedDate.Value, endDay); break;
                    case TODAY: DisplayByToday(taskTimes);
                        break;
                }

            }



        }

        private void pkEndDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Lists every entry as its own grid row, while the pie shows minutes summed per task
        /// description.
        /// </summary>
        private void DisplayByChron(List<TaskTime> taskTimes, DateTime firstDay, DateTime endDay)
        {
            // Applies the same range again and also drops entries whose task description equals
            // Constants.NotRecorded, so those minutes count neither in the rows nor in the total.
            var targetTasks = taskTimes.Where(o => o.StartTime >= firstDay && o.EndTime <= endDay && o.Task.Description != Constants.NotRecorded).ToList();
            List<ReportTask> byTask = new List<ReportTask>();
            List<ReportTask> byDescription = new List<ReportTask>();

            double totalMinutes = 0;
            foreach (var task in targetTasks)
            {
                var thisTask = new ReportTask()
                {
                    TaskDescription = task.Task.Description,
                    TotalMinutes = task.EndTime.Value.Subtract(task.StartTime.Value).TotalMinutes,
                    EndTime = task.EndTime.Value,
                    StartTime = task.StartTime.Value,
                    ProjectName = task.Task.Project.Name,
                };
                byTask.Add(thisTask);
                // Descriptions are compared exactly, so names that differ only in case get
                // separate slices.
                var groupTask = byDescription.FirstOrDefault(o => o.TaskDescription == task.Task.Description);
                if (groupTask == null)
                {
                    groupTask = new ReportTask()
                    {
                        TaskDescription = thisTask.TaskDescription,
                        TotalMinutes = thisTask.TotalMinutes,
                        EndTime = thisTask.EndTime,
                        StartTime = thisTask.StartTime,
                        ProjectName = thisTask.ProjectName
                    };
                    byDescription.Add(groupTask);
                }
                else
                {
                    groupTask.TotalMinutes += thisTask.TotalMinutes;
                }
                totalMinutes += thisTask.TotalMinutes;
            }

            chtPie.ItemsSource = byDescription;
            chtPie.DependentValuePath = "TotalMinutes";
            chtPie.IndependentValuePath = "TaskDescription";
            grdTasks.ItemsSource = byTask;
            // The minute total overflows into days and hours: 1500 minutes shows as 1 day, 1 hour,
            // 0 minutes.
            TimeSpan ts = TimeSpan.FromMinutes(totalMinutes);
            string lblContent = "{0} days :  {1} hours :  {2} minutes :  {3} seconds";
            lblContent = string.Format(lblContent, ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
            lblTotalHours.Content = lblContent;
        }

        /// <summary>
        /// Entries are merged by task description across the whole range, not per calendar day. For
        /// example, 30 minutes of one task on one day and 45 on another become a single 75-minute
        /// row.
        /// </summary>
        private void DisplayByDay(List<TaskTime> taskTimes, DateTime firstDay, DateTime endDay)
        {
            var targetTasks = taskTimes.Where(o => o.StartTime >= firstDay && o.EndTime <= endDay && o.Task.Description != Constants.NotRecorded).ToList();
            List<ReportTask> reportTasks = new List<ReportTask>();
            double totalMinutes = 0;
            foreach (var task in targetTasks)
            {
                var thisTask = new ReportTask()
                {
                    TaskDescription = task.Task.Description,
                    TotalMinutes = task.EndTime.Value.Subtract(task.StartTime.Value).TotalMinutes,
                    EndTime = task.EndTime.Value,
                    StartTime = task.StartTime.Value,
                    ProjectName = task.Task.Project.Name

                };
                // A group row keeps the project and times of the first entry seen for that
                // description. Entries from different projects that share a description are merged
                // under that first project.
                var existing = reportTasks.FirstOrDefault(o => o.TaskDescription == task.Task.Description);
                if (existing == null)
                {
                    var groupTask = new ReportTask()
                    {
                        TaskDescription = thisTask.TaskDescription,
                        TotalMinutes = thisTask.TotalMinutes,
                        EndTime = thisTask.EndTime,
                        StartTime = thisTask.StartTime,
                        ProjectName = thisTask.ProjectName
                    };
                    reportTasks.Add(groupTask);
                }
                else { existing.TotalMinutes += thisTask.TotalMinutes; }

                totalMinutes += thisTask.TotalMinutes;
            }
            chtPie.ItemsSource = reportTasks;
            chtPie.DependentValuePath = "TotalMinutes";
            chtPie.IndependentValuePath = "TaskDescription";
            // The grid shows the same grouped rows as the pie, so a selected row stands for its
            // first entry when it is later edited.
            grdTasks.ItemsSource = reportTasks;
            // Fractions of a minute become seconds: 90.5 minutes shows as 0 days, 1 hours, 30
            // minutes, 30 seconds.
            TimeSpan ts = TimeSpan.FromMinutes(totalMinutes);
            string lblContent = "{0} days :  {1} hours :  {2} minutes :  {3} seconds";
            lblContent = string.Format(lblContent, ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
            lblTotalHours.Content = lblContent;
        }
        /// <summary>
        /// Sums minutes per project name, and the pie labels each slice by its project.
        /// </summary>
        private void DisplayByWeekly(List<TaskTime> taskTimes, DateTime firstDay, DateTime endDay)
        {
            var targetTasks = taskTimes.Where(o => o.StartTime >= firstDay && o.EndTime <= endDay && o.Task.Description != Constants.NotRecorded).ToList();
            List<ReportTask> byGroup = new List<ReportTask>();

            double totalMinutes = 0;
            foreach (var task in targetTasks)
            {
                
                // TaskDescription is left unset here, so the group rows this method shows carry no
                // description.
                var nTask = new ReportTask()
                {
                    TotalMinutes = task.EndTime.Value.Subtract(task.StartTime.Value).TotalMinutes,
                    EndTime = task.EndTime.Value,
                    StartTime = task.StartTime.Value,
                    ProjectName = task.Task.Project.Name

                };
                // Rows are keyed by project name across the whole range, with no split by calendar
                // week.
                var existing = byGroup.FirstOrDefault(o => o.ProjectName == nTask.ProjectName);
                if (existing == null)
                {
                    var groupTask = new ReportTask()
                    {
                        TaskDescription = nTask.TaskDescription,
                        TotalMinutes = nTask.TotalMinutes,
                        EndTime = nTask.EndTime,
                        StartTime = nTask.StartTime,
                        ProjectName = nTask.ProjectName
                    };
                    byGroup.Add(groupTask);
                }
                else { existing.TotalMinutes += nTask.TotalMinutes; }

                totalMinutes += nTask.TotalMinutes;
            }

            
            chtPie.ItemsSource = byGroup;
            chtPie.DependentValuePath = "TotalMinutes";
            chtPie.IndependentValuePath = "ProjectName";
            grdTasks.ItemsSource = byGroup;
            TimeSpan ts = TimeSpan.FromMinutes(totalMinutes);
            string lblContent = "{0} days :  {1} hours :  {2} minutes :  {3} seconds";
            lblContent = string.Format(lblContent, ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
            lblTotalHours.Content = lblContent;
        }
        private void DisplayByToday(List<TaskTime> taskTimes)
        {
        }

        private void cboGroupBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the report from the current pickers and grouping; the Update and Add handlers
        /// call the same method after saving.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DisplayReport();
        }

        /// <summary>
        /// Copies the selected row into the edit fields so that Update can change it. The null
        /// check covers changes that leave no row selected.
        /// </summary>
        private void grdTasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (grdTasks.SelectedItem == null)
                return;

            // Every list bound to grdTasks in this window holds ReportTask objects, so the cast
            // matches what the grid shows.
            ReportTask selTask = (ReportTask)grdTasks.SelectedItem;
            using (var ctx = new TaskFuEntities())
            {
                // Looks up the row's task by its description within the row's project.
                var task = ctx.Tasks.FirstOrDefault(o => o.Description == selTask.TaskDescription && o.Project.Name == selTask.ProjectName);
                if (task == null)
                    return;
                // Project and task names come from the stored task, but the times come from the
                // row, which for a grouped row are those of its first entry.
                cboProject.Text = task.Project.Name;
                cboTask.Text = task.Description;
                dpStart.Value = selTask.StartTime;
                dpEnd.Value = selTask.EndTime;
            }
        }
        /// <summary>
        /// Checks that each field is filled in and that the end time does not come before the start
        /// time.
        /// </summary>
        private bool ValidateReportInputs()
        {
            string project = cboProject.Text;
            string task = cboTask.Text;

            if (string.IsNullOrWhiteSpace(project))
            {
                MessageBox.Show("Please enter a project name.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(task))
            {
                MessageBox.Show("Please enter a task name.");
                return false;
            }

            if (!dpStart.Value.HasValue)
            {
                MessageBox.Show("Please select a valid start time.");
                return false;
            }
            if (!dpEnd.Value.HasValue)
            {
                MessageBox.Show("Please select a valid end time.");
                return false;
            }
            // Equal start and end times pass, which allows a zero-minute entry.
            if (dpEnd.Value < dpStart.Value)
            {
                MessageBox.Show("The end time must not come before the start time.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites every stored entry that matches the selected row's task, project, start and
        /// end, using the values typed in the edit fields.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Read before validation; the Update button needs a row selected in the grid.
            ReportTask selectedTask = (ReportTask)grdTasks.SelectedItem;
            using (var ctx = new TaskFuEntities())
            {

                if (!ValidateReportInputs())
                    return;
                if (selectedTask == null)
                {
                    MessageBox.Show("Please select an entry to update.");
                    return;
                }
                string project = cboProject.Text;
                string task = cboTask.Text;
                DateTime startTime = dpStart.Value.Value;
                DateTime endTime = dpEnd.Value.Value;
                
                // The query does not run here. It runs when the foreach below enumerates it, after
                // the early returns.
                var records = ctx.TaskTimes.Where(o => o.Task.Description == selectedTask.TaskDescription &&
                                                       o.Task.Project.Name == selectedTask.ProjectName &&
                                                      o.StartTime == selectedTask.StartTime &&
                                                      o.EndTime == selectedTask.EndTime);

                // When nothing was changed, nothing is looked up or saved.
                if (project == selectedTask.ProjectName && task == selectedTask.TaskDescription && startTime == selectedTask.StartTime && endTime == selectedTask.EndTime)
                    return;

                var dbproject = ctx.Projects.FirstOrDefault(o => o.Name == project);  
                // Unlike Add, Update never creates a project or task: the typed description must
                // already exist in the typed project.
                var dbTask = ctx.Tasks.FirstOrDefault(o => o.Description == task && o.Project.Name == project);
                if (dbTask == null)
                {
                    MessageBox.Show("Please enter a task that exists in that project.");
                    return;
                }

                var updatedStart = startTime;
                var updatedEnd = endTime;

                // If several stored entries share the same task and exact times, all of them are
                // changed together.
                foreach (var rec in records)
                {
                    // The entry moves to the task with the typed description in the typed project.
                    rec.TaskID = dbTask.Id;
                    if (rec.StartTime == selectedTask.StartTime)
                    {
                        rec.StartTime = updatedStart;
                    }
                    if (rec.EndTime == selectedTask.EndTime)
                    {
                        rec.EndTime = updatedEnd;
                    }
                }

                // One SaveChanges call commits all the changed entries together.
                ctx.SaveChanges();

                dpEnd.Text = string.Empty;
                dpStart.Text = string.Empty;
                cboProject.Text = string.Empty;
                cboTask.Text = string.Empty;

                // If the range or grouping pickers were cleared in the meantime, DisplayReport
                // shows its message and the grid keeps its old rows, even though the change was
                // saved.
                DisplayReport();
            }
        }

        /// <summary>
        /// Stores a new entry from the edit fields. It reuses a project and task with the typed
        /// names when they exist and creates them when they don't.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ReportTask selectedTask = (ReportTask)grdTasks.SelectedItem;
            using (var ctx = new TaskFuEntities())
            {

                if (!ValidateReportInputs())
                    return;
                string project = cboProject.Text;
                string task = cboTask.Text;
                DateTime startTime = dpStart.Value.Value;
                DateTime endTime = dpEnd.Value.Value;
                // New tasks are assigned to this user, read from MainWindow's static LoggedInUser,
                // which must be set before this handler runs.
                int userId = MainWindow.LoggedInUser.Id;
              

                // The project is matched by exact name. A new one is saved right away so that its
                // database Id exists before the task refers to it.
                var selectedProject = ctx.Projects.FirstOrDefault(o => o.Name == project);
                Project newProject = null;
                if (selectedProject == null)
                {
                    newProject = new Project()
                    {
                        Name = project
                    };
                    ctx.Projects.Add(newProject);
                    ctx.SaveChanges();
                    selectedProject = newProject;
                }

                // The task is matched by Title within the project, while the grid lookup and
                // Update match by Description. New tasks set both to the typed text.
                var dbTask = ctx.Tasks.FirstOrDefault(o => o.Title == task && o.ProjectID == selectedProject.Id);
                if (dbTask == null)
                {
                    // A task created here gets the first category row and is marked complete. With
                    // no category rows, FirstOrDefault gives null and reading its Id throws.
                    var newTask = new Task()
                    {
                        CategoryID = ctx.Categories.FirstOrDefault().Id,
                        Description = task,
                        IsComplete = true,
                        LastAlerted = DateTime.Now,
                        ProjectID = selectedProject.Id,
                        Title = task,
                        userID = userId
                    };

                    ctx.Tasks.Add(newTask);
                    ctx.SaveChanges();
                    dbTask = newTask;

                }
              
                var taskTime = new TaskTime()
                {
                    EndTime = endTime,
                    StartTime = startTime,
                    TaskID = dbTask.Id
                };
                ctx.TaskTimes.Add(taskTime);
                // Project, task and entry are each saved by separate calls, so a new project or
                // task stays stored even if a later save fails.
                ctx.SaveChanges();

                dpEnd.Text = string.Empty;
                dpStart.Text = string.Empty;
                cboProject.Text = string.Empty;
                cboTask.Text = string.Empty;

                DisplayReport();
            }
        }
        /// <summary>
        /// Describes one day as a list of its projects.
        /// </summary>
        private class ReportDay
        {
            public List<ReportProject> Projects { get; set; }
            public DateTime TheDay {get;set;}
        }

        /// <summary>
        /// Describes one project, holding its entry rows and their summed minutes.
        /// </summary>
        private class ReportProject
        {
            public Project TheProject { get; set; }
            public List<ReportTask> Tasks {get;set;}
            public double TotalMinutes { get; set; }
        }

        /// <summary>
        /// Describes one grid and pie row. TotalMinutes is either one entry's length or a group's
        /// sum. StartTime and EndTime are what Update uses to find the stored entry again.
        /// </summary>
        private class ReportTask
        {
            public double TotalMinutes { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public string TaskDescription { get; set; }
            public string ProjectName { get; set; }
        }

        

        
    }

   

    
}
