/*
 * Builds a time report from recorded task time entries for a chosen date range and shows it as a
 * stack of labels and item controls. A button click runs the report. The report first checks that
 * both dates and a grouping option are chosen. It then loads the matching entries from the entity
 * context and passes them to the display method for the chosen grouping. For the daily grouping,
 * the entries are first collected into nested day, project and task holders with summed minutes,
 * and that structure is then turned into controls in stkTasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using AllaVel;

namespace TaskFooey.Pages
{
    /// <summary>
    /// Interaction logic for Reports.xaml
    /// </summary>
    public partial class Reports : UserControl
    {
        /// <summary>
        /// These strings are both the items shown in cboGroupBy and the case labels that
        /// DisplayReport matches against the selected item's text, so renaming one changes both
        /// what the user sees and what the switch must match.
        /// </summary>
        const string Daily = @"daily";
        const string Weekly = @"weekly";
        const string All = @"all";
        public Reports()
        {
            this.InitializeComponent();
            // The combo box lists the options in this order: daily, weekly, all.
            List<string> Groups = new List<string>();
            Groups.Add(Daily);
            Groups.Add(Weekly);
            Groups.Add(All);
            cboGroupBy.ItemsSource = Groups;
        }

        /// <summary>
        /// Each check shows a message and returns before stkTasks is cleared, so a rejected request
        /// leaves the previous report on screen.
        /// </summary>
        void DisplayReport()
        {

            if (!pkStartDate.SelectedDate.HasValue)
            {
                MessageBox.Show(@"Please select a start date.");
                return;
            }
            if (!pkEndDate.SelectedDate.HasValue)
            {
                MessageBox.Show(@"Please select an end date.");
                return;
            }
            // Only a start date later than the end date is rejected; equal dates give a one-day
            // range.
            if (pkStartDate.SelectedDate > pkEndDate.SelectedDate)
            {
                MessageBox.Show(@"Start Date must be BEFORE the selected end date.");
                return;
            }
            if (cboGroupBy.SelectedItem == null)
            {
                MessageBox.Show(@"Select a group by option.");

                return;
            }
            // Clearing first keeps a new report from being appended under the old one.
            stkTasks.Children.Clear();
            //get the list of tasks
            using (AllaVel.TaskFuEntities _context = new AllaVel.TaskFuEntities())
            {
                // Keeps only entries that lie wholly inside the range, start on or after the start
                // date and end by the midnight after the end date. Ordering by start time makes
                // projects and tasks within a day appear in the order of their first entry.
                DateTime endDay = pkEndDate.SelectedDate.Value.AddDays(1);
                // The display methods are called inside this using block, so the context stays
                // open while they read each entry's Task and Project.
                List<AllaVel.TaskTime> taskTimes = _context.TaskTimes.Where(o => o.StartTime >= pkStartDate.SelectedDate && o.EndTime <= endDay).OrderBy(o => o.StartTime).ToList<AllaVel.TaskTime>();
                // A selected text that matches none of the constants falls through the switch,
                // leaving stkTasks empty after the clear above.
                switch (cboGroupBy.SelectedItem.ToString())
                {
                    case Daily:
                        DisplayByDay(taskTimes, pkStartDate.SelectedDate.Value, pkEndDate.SelectedDate.Value);
                        break;
                    case Weekly:
                        DisplayByWeek(taskTimes);
                        break;
                    case All:
                        DisplayByAll(taskTimes);
                        break;
                }
            }
        }
        private void pkEndDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {

        }
        /// <summary>
        /// Holds one calendar day of the daily report with its projects, in order of first
        /// appearance.
        /// </summary>
        class ReportDay
        {
            private List<ReportProject> _projects;

            public List<ReportProject> Projects
            {
                get { return _projects; }
                set { _projects = value; }
            }
            private DateTime _day;

            public DateTime TheDay
            {
                get { return _day; }
                set { _day = value; }
            }

        }
        /// <summary>
        /// Groups one project's entries within a single day; TotalMinutes is the sum over every
        /// entry of every task of that project on that day.
        /// </summary>
        class ReportProject
        {
            private AllaVel.Project _project;

            public AllaVel.Project TheProject
            {
                get { return _project; }
                set { _project = value; }
            }
            private List<ReportTask> _tasks;

            public List<ReportTask> Tasks
            {
                get { return _tasks; }
                set { _tasks = value; }
            }

            private double _totalMinutes;

            public double TotalMinutes
            {
                get { return _totalMinutes; }
                set { _totalMinutes = value; }
            }
        }
        /// <summary>
        /// Start and end times come from the first entry seen for the task that day; later entries
        /// only add to TotalMinutes.
        /// </summary>
        class ReportTask
        {
            private AllaVel.Task _task;

            public AllaVel.Task TheTask
            {
                get { return _task; }
                set { _task = value; }
            }
            private double _totalMinutes;

            public double TotalMinutes
            {
                get { return _totalMinutes; }
                set { _totalMinutes = value; }
            }
            private DateTime _start;

            public DateTime StartTime
            {
                get { return _start; }
                set { _start = value; }
            }
            private DateTime _end;

            public DateTime EndTime
            {
                get { return _end; }
                set { _end = value; }
            }

        }

        /// <summary>
        /// Works in two passes: it first builds the full day, project and task structure from the
        /// list, then walks it to add controls.
        /// </summary>
        void DisplayByDay(List<AllaVel.TaskTime> taskTimes, DateTime firstDay, DateTime endDay)
        {
            //build cnontainer data structure
            List<ReportDay> Days = new List<ReportDay>();

            DateTime currDay = firstDay;
            DateTime nextDay = currDay.AddDays(1);
            // In the step part, currDay takes the old nextDay and only then is nextDay moved a day
            // on. This yields one pass per calendar day including endDay; for example, a range
            // from the 3rd to the 5th gives the 3rd, 4th and 5th.
            for (;currDay <= endDay;currDay = nextDay, nextDay = currDay.AddDays(1))
            {
                // An entry that starts before midnight and ends after it fits neither day's
                // window, so it counts toward no day here.
                IEnumerable<AllaVel.TaskTime> todaysTasks = taskTimes.Where(o => o.StartTime >= currDay && o.EndTime <= nextDay);

                ReportDay rd = new ReportDay();
                rd.Projects = new List<ReportProject>();
                rd.TheDay = currDay;
                // Days with no entries are still added and later show as 0 hours 0 minutes.
                Days.Add(rd);// we know we will have something for this day
                foreach (var task in todaysTasks)
                {

                    //is this project alreay on the day?
                    ReportProject project
                        = rd.Projects.FirstOrDefault(o => o.TheProject.Id == task.Task.ProjectID);
                    //no??
                    if (project == null)
                    {
                        // Projects are matched by the entry's ProjectID, and the first entry's
                        // duration starts the total.
                        project = new ReportProject()
                        {
                            TheProject = task.Task.Project,
                            Tasks = new List<ReportTask>(),
                            TotalMinutes = task.EndTime.Value.Subtract(task.StartTime.Value).TotalMinutes
                        };
                        rd.Projects.Add(project);
                    }
                    else//yes
                        project.TotalMinutes += task.EndTime.Value.Subtract(task.StartTime.Value).TotalMinutes;
                    //is this task already on the project?
                    ReportTask theTask
                        = project.Tasks.FirstOrDefault(o => o.TheTask.Id == task.TaskID);
                    // Tasks are matched by TaskID within this project, so repeated entries for a
                    // task merge into one row.
                    if (theTask == null)
                    {
                        //no?? Add
                        theTask = new ReportTask()
                        {
                            TheTask = task.Task,
                            EndTime = task.EndTime.Value,
                            StartTime = task.StartTime.Value,
                            TotalMinutes = task.EndTime.Value.Subtract(task.StartTime.Value).TotalMinutes
                        };
                        project.Tasks.Add(theTask);
                    }
                    else
                        //yes, add to the time
                        theTask.TotalMinutes += task.EndTime.Value.Subtract(task.StartTime.Value).TotalMinutes;

                }
            }

            //after we have the container built, display it
            foreach (ReportDay day in Days)
            {
                //display the day
                Label lblDay = new Label();
                // The day's minutes are truncated to whole minutes and normalised by TimeSpan; for
                // example, 135 minutes shows as 2 hours 15 minutes. Hours excludes whole days, so
                // 1500 minutes would show as 1 hours 0 minutes.
                TimeSpan totalTime = new TimeSpan(0,
                    (int)day.Projects.Sum(o => o.TotalMinutes), 0);
                lblDay.Content = day.TheDay.ToShortDateString();
                lblDay.Content += @" " + totalTime.Hours + @" hours " + totalTime.Minutes + @" minutes";
                stkTasks.Children.Add(lblDay);
                foreach (ReportProject rp in day.Projects)
                {
                    //display the project
                    string txt = rp.TheProject.Name + "\t" +
                        (int)rp.TotalMinutes + " minutes";
                    Label lblProject = new Label() { Content = txt };
                    stkTasks.Children.Add(lblProject);
                    foreach (ReportTask rt in rp.Tasks)
                    {
                        //display the task
                        TaskFooey.Controls.Report_DailyItem item = new Controls.Report_DailyItem();
                        // Each task row is a Report_DailyItem whose two text boxes get the
                        // truncated minutes and the task title.
                        item.txtTime.Text = ((int)rt.TotalMinutes) + " minutes";
                        item.txtTask.Text = rt.TheTask.Title;
                        stkTasks.Children.Add(item);
                    }

                }
            }




        }
        void DisplayByWeek(List<AllaVel.TaskTime> taskTimes)
        {

        }
        void DisplayByAll(List<AllaVel.TaskTime> taskTimes)
        {
        }

        private void cboGroupBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// This button is what starts the report; all checks and output happen in DisplayReport.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DisplayReport();
        }
    }
}
