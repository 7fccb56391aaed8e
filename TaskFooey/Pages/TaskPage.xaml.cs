/*
 * Drives a WPF page that lists the logged-in user's open tasks, grouped into project sections for
 * one category or into category sections for one project, with a sidebar of category or project
 * buttons showing counts. Each populate method opens its own entities context and queries by user
 * id. Most queries share the SelectedCategory and CurrentSelectedProject fields, and
 * CurrentViewStyle records which of the two layouts was drawn last. Edit mode swaps the list for a
 * rich text box of wiki-style markup built from the same data. Leaving edit mode parses that text
 * back into categories, projects and tasks, saves it, and redraws the formatted view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using AllaVel;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace TaskFooey.Pages
{
    /// <summary>
    /// Interaction logic for TaskPage.xaml
    /// </summary>
    public partial class TaskPage
    {
        /// <summary>
        /// Category name that drives the formatted view, the wiki text and the outbox. It is set
        /// from the first category at construction and from a clicked category button.
        /// </summary>
        private string SelectedCategory = string.Empty;
        /// <summary>
        /// Name of the project last shown by PopulateFormattedViewByProject.
        /// PopulateWikiTextByProject reads it to build the project's markup.
        /// </summary>
        private string CurrentSelectedProject = string.Empty;

        /// <summary>
        /// The two entries of the display-by combo box. PopulateTasks switches on the selected
        /// entry against these same constants, so the strings must match exactly.
        /// </summary>
        private const string CATEGORY = "Category";
        private const string PROJECT = "Project";

        private List<string> Categories { get; set; }
        private List<string> DisplayByList { get; set; }
        /// <summary>
        /// Task controls of whatever list is on screen now. GetSelectedTasks reads it, so Move and
        /// Complete act on the view that last rebuilt this list. It is null until
        /// PopulateFormattedView first creates it.
        /// </summary>
        private List<Controls.TaskItem> CurrTasks = null;
        /// <summary>
        /// Tells ChangeDisplay which markup to generate and which parser to run: the category
        /// layout or the single-project layout.
        /// </summary>
        private ViewType CurrentViewStyle = ViewType.ByCategory;

        private Dictionary<string, Controls.ProjectSection> ProjectSections = new Dictionary<string, Controls.ProjectSection>();

        private enum PanelStatuses
        {
            editing = 0,
            viewing = 1
        }
        /// <summary>
        /// Toggled by ChangeDisplay. The markup buttons check it so that they only append text
        /// while the edit box exists.
        /// </summary>
        private PanelStatuses CurrentPanelStatus = PanelStatuses.viewing;
        /// <summary>
        /// Created by GetNewTextArea on entering edit mode and read back when leaving it. It stays
        /// null until the first switch into edit mode.
        /// </summary>
        private RichTextBox TxtProjectsAndTasks = null;
        private List<Project> Project;
        private bool HasChanged;

        private enum ViewType
        {
            ByCategory = 0,
            ByProject = 1
        }

        #region WPF_Initializes
        public TaskPage()
        {
            // Sets the display-by list before PopulateTasks runs, because PopulateTasks reads
            // cboDisplayBy.SelectedItem to choose between category and project buttons.
            InitializeComponent();

            DisplayByList = new List<string>() { CATEGORY, PROJECT };
            cboDisplayBy.ItemsSource = DisplayByList;
            cboDisplayBy.SelectedIndex = 0;

            using (var db = new TaskFuEntities())
            {
                Common.Tutorial.PopulateTutorial();
                PopulateTasks();

                // The category combo box holds plain names. btnMove_Click looks the selected name
                // up again to find the category's id.
                cboCategories.ItemsSource = db.Categories.Select(o => o.Name).ToList();
                Categories = db.Categories.Select(o => o.Name).ToList();
                // With no categories the selected category is the empty string, so the category
                // queries in PopulateFormattedView match no named category.
                SelectedCategory = Categories.Count > 0 ? Categories[0] : string.Empty;

                List<string> users = db.Users.Select(o => o.DisplayName).ToList();

                List<string> projects = db.Projects.Select(o => o.Name).ToList();
                cboProjects.ItemsSource = projects;
            }
            // Runs after the context above is disposed; it opens its own context and draws the
            // first category's tasks.
            PopulateFormattedView();
        }

        #endregion
        #region General_Actions

        public static int minClickTime = 1;
        public static DateTime LastClickTime { get; set; }

        /// <summary>
        /// Gate used by ChangeDisplay to drop toggles that come less than minClickTime seconds
        /// after LastClickTime. With the default of 1 this is new TimeSpan(0, 0, 1), one second.
        /// </summary>
        private static bool isMinimumClickTime
        {
            get
            {
                // True only when more than minClickTime whole seconds have passed since
                // LastClickTime; nothing ever sets LastClickTime, so the gate compares
                // against whatever value it holds.
                return DateTime.Now.Subtract(LastClickTime) > new TimeSpan(0, 0, minClickTime);
            }
        }

        /// <summary>
        /// Rebuilds the sidebar buttons for whichever grouping the display-by combo box shows. An
        /// entry other than the two constants leaves the sidebar empty.
        /// </summary>
        private void PopulateTasks()
        {
            string selectedView = cboDisplayBy.SelectedItem.ToString();
            int userID = MainWindow.LoggedInUser.Id;
            stkButtons.Children.Clear();

            using (var db = new TaskFuEntities())
            {
                switch (selectedView)
                {
                    case CATEGORY:
                        PopulateCategories(userID, db);
                        break;
                    case PROJECT:
                        PopulateProjects(userID, db);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// One button per category, labelled "Name (n)". Here n counts this user's open top-level
        /// tasks, that is tasks with no ParentTask. CategoryButton_Click parses the label back, so
        /// the format must stay "name, space, parenthesised count".
        /// </summary>
        private void PopulateCategories(int userID, TaskFuEntities db)
        {
            stkButtons.Children.Clear();
            foreach (Category category in db.Categories.ToList())
            {
                int totalCount = db.Tasks.Count(o => o.Category.Name == category.Name && o.IsComplete == false && o.userID == userID && o.ParentTask == null);
                string buttonText = string.Format("{0} ({1})", category.Name, totalCount);
                Button btn = new Button() { Content = buttonText };
                btn.Click += CategoryButton_Click;
                stkButtons.Children.Add(btn);
            }
        }

        /// <summary>
        /// Builds one expandable section per project that has a qualifying task in
        /// SelectedCategory, then fills it with those tasks. Tasks that wait on another task, or
        /// that have a parent, are left out here; PopulateOutbox lists the waiting ones instead.
        /// Each created control is also added to CurrTasks, so CurrTasks must already be a list
        /// before this runs.
        /// </summary>
        private void PopulateFormattedDisplayByCategory(int userID, TaskFuEntities db)
        {
            CurrentViewStyle = ViewType.ByCategory;
            // Chooses projects through their tasks using the same conditions as the inner loop, so
            // no project heading is added without tasks under it.
            List<Project> proj = db.Projects.Where(o => o.Tasks.FirstOrDefault(x => x.Category.Name == SelectedCategory && x.userID == userID && x.ParentTask == null && x.WaitingOnTask == null && x.IsComplete == false) != null).ToList();

            foreach (Project project in proj)
            {
                Controls.ProjectSection projectSection = new Controls.ProjectSection(project.Name);
                projectSection.expander1.Expanded += expander1_Expanded;
                projectSection.expander1.Collapsed += expander1_Collapsed;
                AddProjectSection(projectSection);

                foreach (Task task in project.Tasks.Where(o => o.Category.Name == this.SelectedCategory &&
                                                               o.userID == userID &&
                                                               o.WaitingOnTask == null &&
                                                               o.ParentTask == null &&
                                                               o.IsComplete == false))
                {
                    Controls.TaskItem taskItem = new Controls.TaskItem();
                    taskItem.TaskID = task.Id;
                    taskItem.txtTask.Text = task.Description;
                    taskItem.txtTask.TextWrapping = TextWrapping.Wrap;
                    taskItem.Margin = new Thickness(20, 00, 0, 20);
                    projectSection.AddTask(taskItem);
                    CurrTasks.Add(taskItem);
                }
            }
        }

        private void PopulateWaitingOnYou(int userID, TaskFuEntities db)
        {
            // Counts this user's tasks that have a parent task. The count is kept only in a local.
            int total = db.Tasks.Where(o => o.userID == userID && o.ParentTask != null).Count();
        }

        /// <summary>
        /// Appends a "Waiting on someone else" section after the project sections. For each task in
        /// SelectedCategory that waits on another task, it shows who owns the task being waited on
        /// and what that task says.
        /// </summary>
        private void PopulateOutbox(int userID, TaskFuEntities db)
        {
            IQueryable<Task> tasksWaitingOnSomeoneElse = db.Tasks.Where(o => o.IsComplete == false && 
                                                                          o.userID == userID && 
                                                                          o.WaitingOnTask != null &&
                                                                          o.Category.Name == SelectedCategory);
            // The heading is added only when something is waiting in the selected category, and
            // the loop below lists the waiting tasks of that category.
            if (tasksWaitingOnSomeoneElse.Count() > 0)
            {
                Controls.ProjectSection projectSection = new Controls.ProjectSection("Waiting on someone else");
                AddProjectSection(projectSection);

                foreach (Task task in db.Tasks.Where(o => o.IsComplete == false && 
                                                          o.userID == userID && 
                                                          o.WaitingOnTask != null &&
                                                          o.Category.Name == SelectedCategory)
                                              .ToList())
                {
                    // WaitingOnTask holds the id of the awaited task, and that task's userID leads
                    // to the person whose name fills the labels.
                    Task waitTaskItem = db.Tasks.FirstOrDefault(o => o.Id == task.WaitingOnTask);
                    User person = db.Users.FirstOrDefault(o => o.Id == waitTaskItem.userID);

                    Controls.WaitTask item = new Controls.WaitTask();
                    item.lblTask.Content = task.Description;
                    item.lblWaitingOn.Content = "You are waiting on: " + person.UserName;
                    item.lblPersonTask.Content = person.UserName + "'s Task:";
                    item.lblWaitingOnTask.Content = waitTaskItem.Description;
                    projectSection.AddWaitTask(item);
                }
            }
        }

        /// <summary>
        /// Sidebar variant for the project grouping. Each button's Tag carries the project id that
        /// projButton_Click passes to PopulateFormattedViewByProject.
        /// </summary>
        private void PopulateProjects(int userID, TaskFuEntities db)
        {
            stkButtons.Children.Clear();
            // Lists projects with at least one open task of this user, and the count on each
            // button is of those open tasks.
            IQueryable<Project> projects = db.Projects.Where(o => o.Tasks.FirstOrDefault(u => u.userID == userID && u.IsComplete == false) != null);

            foreach (Project project in projects.ToList())
            {
                // Counts by project name, not by id, and, unlike the category count, it includes
                // subtasks.
                int totalCount = db.Tasks.Where(o => o.Project.Name == project.Name && o.userID == userID && o.IsComplete == false).Count();
                string buttonText = string.Format("{0} ({1})", project.Name, totalCount);
                Button btn = new Button() { Content = buttonText };
                btn.Click += projButton_Click;
                btn.Tag = project.Id;
                stkButtons.Children.Add(btn);
            }
        }

        private void projButton_Click(object sender, RoutedEventArgs e)
        {

            Button btn = (Button)sender;

            // Tag was set to project.Id when the button was created, so this conversion recovers
            // the numeric id.
            int projectID = Convert.ToInt32(btn.Tag);
            PopulateFormattedViewByProject(projectID);
        }

        /// <summary>
        /// Shows one project's open tasks for this user, grouped into a section per category. It
        /// also records the project name for later wiki editing. An unknown id leaves the page
        /// cleared and returns early.
        /// </summary>
        private void PopulateFormattedViewByProject(int projectID)
        {
            CurrentViewStyle = ViewType.ByProject;

            stkTasks.Children.Clear();
            // Cleared so that Move and Complete only see the tasks of this project view, not
            // controls left over from an earlier view.
            CurrTasks.Clear();

            using (var db = new TaskFuEntities())
            {
                Project proj = db.Projects.FirstOrDefault(o => o.Id == projectID);
                if (proj == null) return;

                string projectName = proj.Name;
                CurrentSelectedProject = projectName;
                int userID = MainWindow.LoggedInUser.Id;
                // Ordering by category name puts each category's tasks next to each other. The
                // loop below relies on that to start a new section only when the name changes.
                List<Task> tasks = db.Tasks.Where(o => o.ProjectID == proj.Id && o.userID == userID && o.IsComplete == false).OrderBy(u => u.Category.Name).ToList();

                string currCompletedCategory = string.Empty;
                Controls.ProjectSection projectSection = null;

                foreach (Task task in tasks)
                {
                    string category = task.Category.Name;
                    // For example, with category names ordered Home, Home, Work, the first task
                    // opens a Home section, the second joins it, and the third opens a Work
                    // section, giving two sections.
                    if (currCompletedCategory != category)
                    {
                        projectSection = new Controls.ProjectSection(category);
                        projectSection.expander1.Expanded += expander1_Expanded;
                        projectSection.expander1.Collapsed += expander1_Collapsed;
                        AddProjectSection(projectSection);
                        currCompletedCategory = category;
                    }

                    Controls.TaskItem taskItem = new Controls.TaskItem();
                    taskItem.TaskID = task.Id;
                    taskItem.txtTask.Text = task.Description;
                    taskItem.txtTask.TextWrapping = TextWrapping.Wrap;
                    taskItem.Margin = new System.Windows.Thickness(15, 0, 0, 20);
                    projectSection.AddTask(taskItem);
                    CurrTasks.Add(taskItem);
                }
            }
        }

        /// <summary>
        /// Main redraw of the category view. The order is: header count, a fresh CurrTasks, project
        /// sections, the sidebar, then the outbox section, so the waiting tasks always come last.
        /// </summary>
        private void PopulateFormattedView()
        {
            stkTasks.Children.Clear();
            int userID = MainWindow.LoggedInUser.Id;

            using (var db = new TaskFuEntities())
            {
                // Counts this user's open top-level tasks in the category, the same figure shown
                // on that category's sidebar button.
                int totalCount = db.Tasks.Where(o => o.Category.Name == SelectedCategory &&
                                                     o.IsComplete == false &&
                                                     o.userID == userID &&
                                                     o.ParentTask == null).Count();
                lblCategory.Content = string.Format("{0} Tasks ({1})", SelectedCategory, totalCount);

                // Must be created before PopulateFormattedDisplayByCategory, which adds every task
                // control it builds to this list.
                CurrTasks = new List<Controls.TaskItem>();
                PopulateFormattedDisplayByCategory(userID, db);
                PopulateWaitingOnYou(userID, db);
                // PopulateTasks opens its own context and rebuilds the sidebar, which refreshes
                // the button counts after any change.
                PopulateTasks();
                PopulateOutbox(userID, db);

                // The completed count covers every category and project, not just the selected
                // one.
                int completedCount = db.Tasks.Where(o => o.IsComplete == true && o.userID == userID).Count();
                btnCompleted.Content = string.Format("Completed ({0})", completedCount);
            }
        }

        private void expander1_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander expander = (Expander)sender;
            // A collapsed expander keeps 25 units of height, while an expanded one takes at least
            // 1000. Both handlers are wired only on sections built by the category and project
            // views.
            expander.MinHeight = 25;
        }

        private void expander1_Expanded(object sender, RoutedEventArgs e)
        {
            Expander expander = (Expander)sender;
            expander.MinHeight = 1000;
        }

        public void AddProjectSection(Controls.ProjectSection section)
        {
            stkTasks.Children.Add(section);
        }

        private void btnNewProject_Click(object sender, RoutedEventArgs e)
        {
            var create = new CreateProject();
            create.Show();
        }
        #endregion
        #region Edit_Tasks

        /// <summary>
        /// Switches between the formatted list and the editable markup. Leaving edit mode saves the
        /// text with the parser that matches the current layout and then redraws. Entering edit
        /// mode rebinds the project combo box and generates markup for the current layout. Calls
        /// that come inside the minimum click interval are ignored.
        /// </summary>
        private void ChangeDisplay()
        {
            if (!isMinimumClickTime) {
                return;
            }

            // Clearing before the parse is harmless here, because the parsers read
            // TxtProjectsAndTasks directly rather than through stkTasks.
            stkTasks.Children.Clear();
            if (CurrentPanelStatus == PanelStatuses.editing)
            {
                CurrentPanelStatus = PanelStatuses.viewing;
                btnEditTasks.Content = "Editing View";
                grpWikiMarkup.IsEnabled = false;

                if (CurrentViewStyle == ViewType.ByCategory)
                {
                    // The category layout goes through CheckContents, which can create categories,
                    // projects and tasks. The project layout goes through ParseAndSaveProjectWiki,
                    // which also recategorises and completes tasks.
                    CheckContents();
                }
                else
                {
                    ParseAndSaveProjectWiki();
                }
                // Redraws the category view even if the project layout was being edited, so
                // CurrentViewStyle goes back to ByCategory afterwards.
                PopulateFormattedView();
                Common.Tutorial.UpdateTutorial("Edit Mode Out");
            }
            else
            {
                CurrentPanelStatus = PanelStatuses.editing;
                btnEditTasks.Content = "Normal View";
                grpWikiMarkup.IsEnabled = true;

                using (var db = new TaskFuEntities())
                {
                    // The constructor bound plain names. In edit mode the items become Project
                    // entities shown by Name, with Id as the selected value. btnAddProject_Click
                    // reads cboProjects.Text, which is the shown name.
                    cboProjects.ItemsSource = db.Projects.ToList();
                    cboProjects.DisplayMemberPath = "Name";
                    cboProjects.SelectedValuePath = "Id";
                    cboProjects.Items.Refresh();
                }


                if (CurrentViewStyle == ViewType.ByCategory)
                {
                    PopulateWikiText();
                }
                else
                {
                    PopulateWikiTextByProject();
                }
                Common.Tutorial.UpdateTutorial("Edit Mode In");
            }
        }

        private void btnEditTasks_Click(object sender, RoutedEventArgs e)
        {
            ChangeDisplay();
        }

        /// <summary>
        /// Saves the project-layout markup. The text is split on "====" into a project heading
        /// piece followed by category pieces. The heading piece is split on "===" to get the
        /// project name, and each category piece is split on "==" into its name and task lines. For
        /// example, "===Proj\n====Home\n==a\n==b" gives project Proj, category Home, and tasks a
        /// and b. The project must already exist, and categories not found in the database are
        /// skipped along with their tasks.
        /// </summary>
        private void ParseAndSaveProjectWiki()
        {
            int userID = MainWindow.LoggedInUser.Id;
            using (var db = new TaskFuEntities())
            {
                // Selecting all and reading Selection.Text gives the whole document as plain text,
                // with paragraph breaks as newlines.
                TxtProjectsAndTasks.SelectAll();
                string text = TxtProjectsAndTasks.Selection.Text;
                List<string> lstWikiText = text.Split(new string[] { "====" }, StringSplitOptions.RemoveEmptyEntries).ToList();

                // The first piece is taken to be the project heading, so the text is expected to
                // begin with it.
                string catText = lstWikiText[0];
                lstWikiText.RemoveAt(0);

                List<String> lstProject = catText.Split(new string[] { "===" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                string projectName = lstProject[0].Trim();

                Project dbProject = db.Projects.FirstOrDefault(o => o.Name == projectName);
                if (dbProject == null) return;

                List<Task> allProjectTasks = new List<Task>();
                foreach (string projectWikiText in lstWikiText)
                {
                    List<string> lstCategory = projectWikiText.Split(new string[] { "==" }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    string currCategory = lstCategory[0].Trim();
                    Category category = db.Categories.FirstOrDefault(o => o.Name == currCategory);
                    if (category == null)
                    {
                        continue;
                    }

                    lstCategory.RemoveAt(0);
                    foreach (string item in lstCategory)
                    {
                        string currTask = item.Trim();
                        // Matches this user's open task of the project with that description, so a
                        // line reuses it, moved to the line's category, rather than adding a new one.
                        Task newTask = db.Tasks.FirstOrDefault(o => o.Description == currTask && o.ProjectID == dbProject.Id && o.userID == userID && o.IsComplete == false);
                        if (newTask == null)
                        {
                            newTask = new Task()
                            {
                                CategoryID = category.Id,
                                Description = currTask,
                                IsComplete = false,
                                ProjectID = dbProject.Id,
                                Title = currTask,
                                userID = MainWindow.LoggedInUser.Id,
                                LastAlerted = DateTime.Now
                            };
                            db.Tasks.Add(newTask);
                        }
                        else newTask.CategoryID = category.Id;
                        // Every task named in the text, whether reused or new, goes into this
                        // list. The completion step below uses it to spare them.
                        allProjectTasks.Add(newTask);
                    }
                    // Saving after each category gives new tasks their ids before the next
                    // category is read.
                    db.SaveChanges();
                }

                // Filters by project and user, as the text was written, so only this user's
                // open tasks absent from the text are completed.
                List<Task> tasks = db.Tasks.Where(o => o.ProjectID == dbProject.Id && o.userID == userID && o.IsComplete == false).ToList();
                // What remains are this user's open tasks of the project that the text no longer
                // lists. Deleting a line from the markup therefore marks that task complete.
                IEnumerable<Task> tasksToComplete = tasks.Except(allProjectTasks);
                foreach (Task task in tasksToComplete)
                {
                    task.IsComplete = true;
                }
                db.SaveChanges();
            }
        }


        #endregion
        #region Contents_WikiStyle

        /// <summary>
        /// Creates a fresh edit box sized to the current task panel, 50 units shorter, with tabs
        /// and returns accepted. Each switch into edit mode replaces the previous box.
        /// </summary>
        private void GetNewTextArea()
        {
            TxtProjectsAndTasks = new RichTextBox()
            {
                Height = stkTasks.ActualHeight - 50,
                Width = stkTasks.ActualWidth - 0,
                Margin = new Thickness(00, 00, 0, 0),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                AcceptsTab = true,
                AcceptsReturn = true
            };
            // Applies a line height of 3 to the document's first block.
            TxtProjectsAndTasks.Document.Blocks.FirstBlock.LineHeight = 3;

        }

        /// <summary>
        /// Builds category-layout markup: a category heading for SelectedCategory, then for each
        /// project a project heading and one task line per open task. The marker strings come from
        /// Constants.WikiMarkup, and the parsers split on the same constants, so both sides stay in
        /// step.
        /// </summary>
        private void PopulateWikiText()
        {
            using (var db = new TaskFuEntities())
            {
                int userID = MainWindow.LoggedInUser.Id;

                GetNewTextArea();
                stkTasks.Children.Add(TxtProjectsAndTasks);

                // Counts this user's open top-level tasks in the category; the result is not used
                // in the text built below.
                int totalCount = db.Tasks.Count(o => o.Category.Name == this.SelectedCategory &&
                                                     o.userID == userID &&
                                                     o.IsComplete == false &&
                                                     o.ParentTask == null);

                stkTasks.Visibility = Visibility.Visible;
                string text = Constants.WikiMarkup.Category + SelectedCategory + Environment.NewLine;

                // The project filter does not require an open task, so a project with only
                // completed tasks in this category still gets a heading with no task lines under
                // it.
                List<Project> projects = db.Projects.Where(o => o.Tasks.FirstOrDefault(x => x.Category.Name == SelectedCategory 
                                                                        && x.userID == userID) != null).ToList();
                foreach (Project project in projects)
                {
                    text += Environment.NewLine + Constants.WikiMarkup.Project + project.Name + Environment.NewLine;
                    foreach (Task task in project.Tasks.Where(o => o.Category.Name == SelectedCategory &&
                                                                        o.userID == userID &&
                                                                        o.IsComplete == false))
                    {
                        // Task lines use Title, whereas the formatted view shows Description.
                        // Tasks created by the parsers set both to the same text.
                        text += Constants.WikiMarkup.Task + task.Title + Environment.NewLine;
                    }
                }

                TxtProjectsAndTasks.AppendText(text);
                // A fixed height of 3000 replaces the panel-based height, so long lists scroll
                // with the page instead of inside the box.
                TxtProjectsAndTasks.Height = 3000;
            }
        }

        /// <summary>
        /// Builds project-layout markup for CurrentSelectedProject: a project heading, then
        /// category headings in name order, each followed by that category's open task titles.
        /// Grouping works as in PopulateFormattedViewByProject, so a new heading appears only when
        /// the category name changes.
        /// </summary>
        private void PopulateWikiTextByProject()
        {
            int userID = MainWindow.LoggedInUser.Id;
            string projectName = CurrentSelectedProject;
            GetNewTextArea();
            stkTasks.Children.Add(TxtProjectsAndTasks);

            string text = Constants.WikiMarkup.Project + projectName + Environment.NewLine;

            using (var db = new TaskFuEntities())
            {
                IQueryable<Task> proj = db.Tasks.Where(o => o.userID == userID && o.Project.Name == projectName && o.IsComplete == false);
                List<Task> tasks = proj.OrderBy(u => u.Category.Name).ToList();
                string currTaskCategory = string.Empty;
                foreach (Task task in tasks)
                {
                    if (currTaskCategory != task.Category.Name)
                    {
                        text += Environment.NewLine + Constants.WikiMarkup.Category + task.Category.Name + Environment.NewLine;
                        currTaskCategory = task.Category.Name;
                    }
                    text += Constants.WikiMarkup.Task + task.Title + Environment.NewLine;
                }

                TxtProjectsAndTasks.AppendText(text);
                TxtProjectsAndTasks.Height = 3000;
            }
        }

        /// <summary>
        /// Splits the whole text on the category marker, used as a regular expression. Fewer than
        /// two pieces means no category marker was present, and the false result lets CheckContents
        /// try the next fallback. Text before the first marker is blank when the text starts with a
        /// marker, and ParseCategory skips it.
        /// </summary>
        private bool ParseCategories(string text)
        {
            Regex regex = new Regex(Constants.WikiMarkup.Category);
            List<string> lstCategory = regex.Split(text).ToList();
            if (lstCategory.Count <= 1) return false;

            foreach (string category in lstCategory)
            {
                ParseCategory(category);
            }
            return true;
        }

        /// <summary>
        /// Inside one category piece, the text before the first project marker is the category
        /// name, with newlines removed. Each later piece is one project block.
        /// </summary>
        private void ParseCategory(string text)
        {
            if (String.IsNullOrWhiteSpace(text)) return;

            Regex regex = new Regex(Constants.WikiMarkup.Project);
            List<string> lstProject = regex.Split(text).ToList();

            string currCategory = lstProject[0].Replace(Environment.NewLine, string.Empty);
            lstProject.RemoveAt(0);
            foreach (string project in lstProject)
            {
                ParseProject(project, currCategory);
            }
        }

        /// <summary>
        /// Used when no category marker exists: the text is split on the project marker and every
        /// block is filed under the given category. The leading piece is passed too; when it is
        /// blank, ParseProject returns at once.
        /// </summary>
        private bool ParseProjects(string projectText, string category)
        {

            Regex regex = new Regex(Constants.WikiMarkup.Project);
            List<string> lstProject = regex.Split(projectText).ToList();
            if (lstProject.Count <= 1) return false;
            foreach (string project in lstProject)
            {
                ParseProject(project, category);
            }
            return true;
        }

        /// <summary>
        /// Saves one project block under a category. It first ensures the category exists, creating
        /// it if needed. Then it treats the text before the first task marker as the project name,
        /// creating the project if it is new, and adds each task line not already present. Without
        /// a logged-in user, new tasks get user id 0.
        /// </summary>
        private void ParseProject(string project, string category)
        {
            if (String.IsNullOrWhiteSpace(project)) return;

            int userID = 0;
            if (MainWindow.LoggedInUser != null)
            {
                userID = MainWindow.LoggedInUser.Id;
            }

            using (var db = new TaskFuEntities())
            {
                Category cat = db.Categories.FirstOrDefault(o => o.Name == category);
                if (cat == null)
                {
                    cat = new Category() { Name = category };
                    db.Categories.Add(cat);
                    // Saved at once so the new category has an id before the tasks below reference
                    // cat.Id.
                    db.SaveChanges();
                }

                if (String.IsNullOrWhiteSpace(project)) return;

                Regex regex = new Regex(Constants.WikiMarkup.Task);
                string[] tasks = regex.Split(project);
                List<string> lstTasks = tasks.ToList();
                var projectName = lstTasks.First().Replace(Environment.NewLine, string.Empty);
                lstTasks.RemoveAt(0);
                Project proj = null;

                var dbProject = db.Projects.FirstOrDefault(o => o.Name == projectName);
                if (dbProject != null)
                {
                    proj = dbProject;
                }
                else
                {
                    proj = new Project() { Name = projectName };
                    db.Projects.Add(proj);
                    // Saved at once so proj.Id is set before it is copied into the new tasks'
                    // ProjectID.
                    db.SaveChanges();
                    Common.Tutorial.UpdateTutorial("Project Added");
                }

                foreach (string item in lstTasks)
                {
                    var newTask = new AllaVel.Task()
                    {
                        Description = item.Replace(Environment.NewLine, string.Empty),
                        Title = item.Replace(Environment.NewLine, string.Empty),
                        ProjectID = proj.Id,
                        CategoryID = cat.Id,
                        IsComplete = false,
                        userID = userID
                    };

                    // A task counts as present when project, category, title and description all
                    // match. The user is not part of the match, and matching tasks are left as
                    // they are.
                    var existingTask = db.Tasks.FirstOrDefault(o => o.ProjectID == newTask.ProjectID &&
                                                                    o.CategoryID == newTask.CategoryID &&
                                                                    o.Title == newTask.Title &&
                                                                    o.Description == newTask.Description);
                    if (existingTask == null)
                    {
                        proj.Tasks.Add(newTask);
                        Common.Tutorial.UpdateTutorial("Task Added");
                    }
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Last fallback in CheckContents. It splits the text on the task marker and adds each
        /// non-blank piece as a new task in the named category, without looking for duplicates. The
        /// category must already exist, since its id is read without a null check.
        /// </summary>
        private void ParseTasks(string taskText, string category)
        {
            if (String.IsNullOrWhiteSpace(taskText)) return;

            Regex regex = new Regex(Constants.WikiMarkup.Task);
            String[] tasks = regex.Split(taskText);
            List<string> lstTasks = tasks.ToList();
            int userID = 0;

            if (MainWindow.LoggedInUser != null)
            {
                userID = MainWindow.LoggedInUser.Id;
            }

            using (var db = new TaskFuEntities())
            {
                Category cat = db.Categories.FirstOrDefault(o => o.Name == category);
                foreach (string item in lstTasks)
                {
                    if (String.IsNullOrWhiteSpace(item)) continue;
                    var newTask = new AllaVel.Task() { 
                        Description = item.Replace(Environment.NewLine, string.Empty), 
                        Title = item.Replace(Environment.NewLine, string.Empty), 
                        CategoryID = cat.Id, 
                        IsComplete = false, 
                        userID = userID
                    };
                    db.Tasks.Add(newTask);
                }
                // The tutorial step fires whenever the split gave any pieces, counting blank ones
                // too.
                if (lstTasks.Count() > 0) Common.Tutorial.UpdateTutorial("Task Added");
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Saves category-layout markup by trying three readings in turn: category-marked text,
        /// then project-marked text filed under the default inbox category, then bare task lines in
        /// that inbox category. Each later step runs only when the earlier one found no marker.
        /// </summary>
        private void CheckContents()
        {
            TextRange textRange = new TextRange(TxtProjectsAndTasks.Document.ContentStart, TxtProjectsAndTasks.Document.ContentEnd);
            string text = textRange.Text;

            bool success = ParseCategories(text);

            if (!success)
            {
                success = ParseProjects(text, Constants.CategoryTemplates.Default.Inbox);
            }
            if (!success)
            {
                ParseTasks(text, Constants.CategoryTemplates.Default.Inbox);
            }
        }

        private void UpdateDisplay()
        {
        }

        #endregion
        #region Actions

        /// <summary>
        /// Recovers the category name from a label such as "Home Chores (3)". Splitting on spaces
        /// gives Home, Chores and (3); dropping the last part and joining the rest with spaces,
        /// then trimming the final space, gives "Home Chores". This relies on the "Name (n)" format
        /// from PopulateCategories.
        /// </summary>
        private void CategoryButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            string content = button.Content.ToString();
            List<string> lstCategory = content.Split(' ').ToList();
            lstCategory.RemoveAt(lstCategory.Count-1);

            SelectedCategory = string.Empty;
            foreach (string category in lstCategory)
            {
                SelectedCategory += category + " ";
            }
            SelectedCategory = SelectedCategory.Remove(SelectedCategory.Length - 1, 1);

            PopulateFormattedView();
        }

        #endregion

        /// <summary>
        /// Collects the ids of the ticked task controls in CurrTasks, so the result depends on
        /// which view built that list most recently.
        /// </summary>
        private List<int> GetSelectedTasks()
        {
            List<int> selectedIDs = new List<int>();
            foreach (Controls.TaskItem item in CurrTasks)
            {
                if (item.IsSelected)
                {
                    selectedIDs.Add(Convert.ToInt32(item.TaskID));
                }
            }
            return selectedIDs;
        }

        #region Buttons

        /// <summary>
        /// Moves every selected task into the category picked in the combo box. It stops early when
        /// nothing is selected, no category is picked, or the name is not found. Ids that no longer
        /// exist are skipped, and the view is redrawn after one save.
        /// </summary>
        private void btnMove_Click(object sender, RoutedEventArgs e)
        {
            List<int> selectedIDs = GetSelectedTasks();
            if (selectedIDs.Count <= 0) return;
            if (cboCategories.SelectedItem == null) return;

            string categorySelected = cboCategories.SelectedItem.ToString();
            using (var db = new TaskFuEntities())
            {
                Category category = db.Categories.FirstOrDefault(o => o.Name == categorySelected);
                if (category == null) return;

                foreach (int taskID in selectedIDs)
                {
                    Task thisTask = db.Tasks.FirstOrDefault(o => o.Id == taskID);
                    if (thisTask == null) continue;
                    thisTask.CategoryID = category.Id;
                }
                db.SaveChanges();
            }
            PopulateFormattedView();
        }

        /// <summary>
        /// Marks the selected tasks complete. When a completed task had a parent, the parent's
        /// WaitingOnTask is cleared and the link from the child is removed, so the parent leaves
        /// the outbox.
        /// </summary>
        private void btnComplete_Click(object sender, RoutedEventArgs e)
        {
            List<int> selectedIDs = GetSelectedTasks();
            if (selectedIDs.Count <= 0) return;
            using (var db = new TaskFuEntities())
            {
                foreach (int taskID in selectedIDs)
                {
                    Task thisTask = db.Tasks.FirstOrDefault(o => o.Id == taskID);
                    if (thisTask == null) continue;
                    thisTask.IsComplete = true;
                    Task parentTask = db.Tasks.FirstOrDefault(o => o.Id == thisTask.ParentTask);
                    if (parentTask != null) {
                        parentTask.WaitingOnTask = null;
                        thisTask.ParentTask = null;
                    }
                }
                db.SaveChanges();
            }
            PopulateFormattedView();
            Common.Tutorial.UpdateTutorial("Task Completed");
        }

        /// <summary>
        /// Replaces the panel with this user's completed tasks, one section per project. CurrTasks
        /// is rebuilt so that Move and Complete then act on these items.
        /// </summary>
        private void btnCompleted_Click(object sender, RoutedEventArgs e)
        {
            stkTasks.Children.Clear();
            CurrTasks = new List<Controls.TaskItem>();
            int userID = MainWindow.LoggedInUser.Id;

            using (var db = new TaskFuEntities())
            {
                List<Project> projects = db.Projects
                    .Where(o => o.Tasks.FirstOrDefault(x => x.IsComplete == true && x.userID == userID) != null).ToList();

                foreach (Project project in projects)
                {
                    Controls.ProjectSection projectSection = new Controls.ProjectSection(project.Name);
                    AddProjectSection(projectSection);
                    foreach (Task item in project.Tasks.Where(o => o.IsComplete == true && o.userID == userID).ToList())
                    {
                        Controls.TaskItem taskItem = new Controls.TaskItem();
                        taskItem.TaskID = item.Id;
                        taskItem.txtTask.Text = item.Description;
                        projectSection.AddTask(taskItem);
                        CurrTasks.Add(taskItem);
                    }
                    
                }
                // This count is of this user's completed tasks, as on the button.
                int totalCount = db.Tasks.Where(o => o.IsComplete == true && o.userID == userID).Count();
                lblCategory.Content = string.Format("{0} Tasks ({1})", "Completed", totalCount);
            }
        }

        private void btnAssign_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Appends a project heading to the edit box. With no project picked, only the bare marker
        /// is added for the user to finish typing. Otherwise the picked project's shown name and a
        /// newline follow the marker. Both this handler and btnTask_Click return outside edit mode,
        /// when the box may not exist.
        /// </summary>
        private void btnAddProject_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPanelStatus != PanelStatuses.editing) return;

            if (cboProjects.SelectedItem == null)
            {
                string taskText = Constants.WikiMarkup.Project;
                TxtProjectsAndTasks.AppendText(taskText);
            }
            else
            {
                string projectText = cboProjects.Text;
                string taskText = Constants.WikiMarkup.Project + projectText + Environment.NewLine;
                TxtProjectsAndTasks.AppendText(taskText);
            }
        }

        private void btnTask_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPanelStatus != PanelStatuses.editing) return;

            string taskText = Constants.WikiMarkup.Task;
            TxtProjectsAndTasks.AppendText(taskText);
        }

        /// <summary>
        /// Lists this user's open tasks that have a parent task, under their projects. The project
        /// filter looks at any user's tasks with a parent, so a project can appear with an empty
        /// section.
        /// </summary>
        private void btnWaiting_Click(object sender, RoutedEventArgs e)
        {
            stkTasks.Children.Clear();
            CurrTasks = new List<Controls.TaskItem>();

            using (var db = new TaskFuEntities())
            {
                // Left as a query: the foreach below runs it against the context, which stays open
                // until the loop ends.
                IQueryable<Project> projects = db.Projects.Where(o => o.Tasks.FirstOrDefault(x => x.ParentTask != null) != null);
                User currUser = db.Users.FirstOrDefault(o => o.Id == MainWindow.LoggedInUser.Id);
                int userID = currUser.Id;

                foreach (Project project in projects)
                {
                    Controls.ProjectSection projectSection = new Controls.ProjectSection(project.Name);
                    AddProjectSection(projectSection);
                    foreach (Task task in project.Tasks.Where(o =>  o.IsComplete == false &&
                                                                    o.userID == userID &&
                                                                    o.ParentTask != null))
                    {
                        Task waitTaskItem = db.Tasks.FirstOrDefault(o => o.Id == task.ParentTask);

                        Controls.TaskItem item = new Controls.TaskItem();
                        item.TaskID = task.Id;
                        item.txtTask.Text = task.Description;
                        projectSection.AddTask(item);
                        CurrTasks.Add(item);
                    }
                    
                }
            }
        }

        #endregion
        #region Detail

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            btnClose.Visibility = System.Windows.Visibility.Hidden;
            stkTasks.Visibility = System.Windows.Visibility.Visible;
        }

        private void cboDisplayBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PopulateTasks();
        }

        /// <summary>
        /// Shows at most one reminder window at a time. It picks an open task of this user that has
        /// never been alerted or was last alerted before now, opens a ReminderPage for it, and sets
        /// IsReminderDisplayed. The Done and Remind buttons of that window clear the flag again,
        /// which lets the next call open another reminder.
        /// </summary>
        public void HandleUpdate()
        {
            if (IsReminderDisplayed) return;

            using (var db = new TaskFuEntities())
            {
                DateTime currTime = DateTime.Now;
                // Any open task of this user never alerted or last alerted before now qualifies;
                // which one comes first is left to the database since there is no ordering.
                int userID = MainWindow.LoggedInUser.Id;
                Task nextReminder = db.Tasks.FirstOrDefault(o => o.IsComplete == false && o.userID == userID && (o.LastAlerted == null || o.LastAlerted < currTime));
                if (nextReminder == null) return;

                var reminder = new ReminderPage(nextReminder.Id);
                reminder.btnRemind.Click += btnRemind_Click;
                reminder.btnDone.Click += btnDone_Click;
                reminder.Show();
                Common.Tutorial.UpdateTutorial("Reminder Popup");
                IsReminderDisplayed = true;
            }
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            IsReminderDisplayed = false;
        }

        private void btnRemind_Click(object sender, RoutedEventArgs e)
        {
            IsReminderDisplayed = false;
        }

        /// <summary>
        /// Set only by HandleUpdate and cleared only by the reminder window's two buttons. If that
        /// window closes another way, the flag stays set and no further reminders open.
        /// </summary>
        private bool IsReminderDisplayed = false;
        #endregion
        #region Events

        /// <summary>
        /// Clicking the welcome text toggles edit mode the same way as the edit button, including
        /// the click-interval gate.
        /// </summary>
        private void txtWelcome_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ChangeDisplay();
        }
        #endregion

        private void btnAppList_Click(object sender, RoutedEventArgs e)
        {
            Common.Tutorial.UpdateTutorial("Gear Click");
        }

        private void Image_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://www.productsite.example");
        }

        private void Image_MouseEnter_1(object sender, MouseEventArgs e)
        {
            // The hand cursor marks the image as clickable while the mouse is over it; the leave
            // handler below puts the arrow back.
            Cursor = Cursors.Hand;
        }

        private void Image_MouseLeave_1(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }
    }
}
