/*
 * Hosts one page at a time in grdMain, with CurrentControl pointing at it. The parameterless
 * constructor tries a test connection and shows Settings if it fails, otherwise Login when
 * Security reports no session; Settings returns to Login, and Login leads to Register or
 * PerformLogin. A successful login stores the user in the static LoggedInUser, shows a TaskPage
 * and starts a loop in which a BackgroundWorker sleeps one second and its completion handler calls
 * HandleUpdate and restarts it. Minimising or closing hides the window behind a tray icon; only
 * the tray Exit item ends the application.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data.SqlClient;
using AllaVel;
using System.Data.EntityClient;
using System.Threading;
using TaskFooey.Pages;
using TaskFooey.Controls;
using Common;
using System.Windows.Forms;

namespace TaskFooey
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set only by PerformLogin after the password check passes; null until then.
        /// </summary>
        public static User LoggedInUser = null;
        /// <summary>
        /// Static, so shared by every MainWindow; it stays null until PerformLogin runs, which
        /// btnTasks_Click checks before restarting the polling loop.
        /// </summary>
        private static BackgroundWorker worker = null;
        private NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenu contextMenu1;

        private System.Windows.Forms.MenuItem menuItem1;
        private System.ComponentModel.IContainer components;

        private double width = 0.0;
        private double height = 0.0;
        /// <summary>
        /// OnClosing cancels every close while this is false; only menuItem1_Click sets it.
        /// </summary>
        private bool No_Really_Close = false;

        public Window AppBarWindow { get; set; }

        public Window MainApplicationWindow { get; set; }


        /// <summary>
        /// The page currently in grdMain; loginPage_LoggedIn casts it to Login, and
        /// worker_RunWorkerCompleted keeps polling only while it is a TaskPage.
        /// </summary>
        private System.Windows.Controls.UserControl CurrentControl = null;


        public MainWindow()
        {
            InitializeComponent();
            SetupMinimize();

            bool success = false;
            // The named entry is only checked for presence; the connection actually tested is the
            // one TaskFuEntities itself resolves.
            if (ConfigurationManager.ConnectionStrings["ScriptFooeyEntities"] != null)
            {
                string connectionString = ConfigurationManager.ConnectionStrings["ScriptFooeyEntities"].ToString();
                TaskFuEntities db = new TaskFuEntities();
                connectionString = db.Database.Connection.ConnectionString;
                SqlConnection conn = new SqlConnection(connectionString);
                // Any failure to open, whatever its cause, leaves success false; finally disposes
                // both the context and the connection either way.
                try
                {
                    conn.Open();
                    success = true;
                }
                catch { }
                finally
                {
                    db.Dispose();
                    conn.Dispose();
                }
            }
            
            // With no config entry or no reachable database the user goes to Settings first; if
            // Security already reports a session, neither page is added here.
            if (!success)
            {
                DisplaySettings();
            }
            else if (!Security.IsLoggedIn)
            {
                DisplayLogin();
            }
        }
        
        /// <summary>
        /// Skips the connection check and the login page and logs in straight away; on bad
        /// credentials PerformLogin shows its message box and adds no page.
        /// </summary>
        public MainWindow(string username, string password)
        {
            InitializeComponent();

            SetupMinimize();

            PerformLogin(username, password);
        }
        /// <summary>
        /// Builds the tray icon and its one-item Exit menu. Both constructors call this right after
        /// InitializeComponent, because OnStateChanged and OnClosing use notifyIcon1. The icon is
        /// loaded from Images\tag.ico under the application base directory, so that file must be
        /// deployed with the program.
        /// </summary>
        private void SetupMinimize()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();

            // Initialize contextMenu1
            this.contextMenu1.MenuItems.AddRange(
                    new System.Windows.Forms.MenuItem[] { this.menuItem1 });

            // Initialize menuItem1
            this.menuItem1.Index = 0;
            this.menuItem1.Text = "E&xit";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);

            // Set up how the form should be displayed.
            width = this.ActualWidth;
            height = this.ActualHeight;

            // Create the NotifyIcon.
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);

            // The Icon property sets the icon that will appear
            // in the systray for this application.
            notifyIcon1.Icon = new System.Drawing.Icon(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images\\tag.ico"));

            // The ContextMenu property sets the menu that will
            // appear when the systray icon is right clicked.
            notifyIcon1.ContextMenu = this.contextMenu1;
            notifyIcon1.Text = "TaskTracker (Ninja Mode)";
            notifyIcon1.Visible = true;

            notifyIcon1.BalloonTipText = "TaskTracker is stealthy.";
            notifyIcon1.BalloonTipTitle = "TaskTracker!";

            notifyIcon1.Click += new EventHandler(notifyIcon1_Click);
        }

        /// <summary>
        /// The flag is set first so that the Close at the end is not cancelled by OnClosing; the
        /// icon is hidden and disposed so it does not linger in the tray after shutdown.
        /// </summary>
        private void menuItem1_Click(object sender, System.EventArgs e)
        {
            No_Really_Close = true;
            notifyIcon1.Visible = false;
            notifyIcon1.Dispose();
            if (AppBarWindow != null) AppBarWindow.Close();
            System.Windows.Application.Current.Shutdown();
            this.Close();
        }
        public void ShowWindow()
        {
            Show();
            // A minimised window is hidden while still Minimized, so the state is reset to Normal
            // after Show to bring it back at full size.
            WindowState = System.Windows.WindowState.Normal;
            Common.Tutorial.UpdateTutorial("TaskFu maximized");
        }
        private void notifyIcon1_Click(object sender, System.EventArgs e)
        {
            ShowWindow();
        }
        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Minimized)
            {
                this.Hide();
                notifyIcon1.ShowBalloonTip(3000);
                
            }
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Every close by the user becomes a hide to the tray, with the 3000 ms balloon tip.
            if (!No_Really_Close)
            {
                e.Cancel = true;
                this.Hide();
                notifyIcon1.ShowBalloonTip(3000);
            }
        }

        private void DisplaySettings()
        {
            Pages.Settings settings = new TaskFooey.Pages.Settings();
            settings.SettingsFinished += new EventHandler(settingsPage_SettingsFinished);
            this.grdMain.Children.Clear();
            this.grdMain.Children.Add(settings);
            CurrentControl = settings;
        }

        private void settingsPage_SettingsFinished(object sender, EventArgs e)
        {
            DisplayLogin();
        }

        /// <summary>
        /// Each call builds a new Login page and wires its three events; the previous page is
        /// simply removed from grdMain.
        /// </summary>
        private void DisplayLogin()
        {
            Pages.Login login = new Login();
            grdMain.Children.Clear();
            grdMain.Children.Add(login);
            
            login.LoggedIn += new EventHandler(loginPage_LoggedIn);
            login.Register += new EventHandler(loginPage_Register);
            login.Setting += new EventHandler(loginPage_Setting);
            login.txtUserName.Focus();
            CurrentControl = login;
        }

        private void loginPage_Setting(object sender, EventArgs e)
        {
            DisplaySettings();
        }

        /// <summary>
        /// Reads the credentials from the login page held in CurrentControl. The username is
        /// checked before the password, so with both blank the message is "Please enter a valid
        /// username".
        /// </summary>
        private void loginPage_LoggedIn(object sender, EventArgs e)
        {
            Login login = (Login)CurrentControl;
            string username =  login.txtUserName.Text;
            string password = login.txtPassword.Password;
            string message = string.Empty;
            string messageFormat = "Please enter a valid {0}";
            if(String.IsNullOrWhiteSpace(username))
            {
                message = String.Format(messageFormat, "username");
            }
            else if (String.IsNullOrWhiteSpace(password))
            {
                message = String.Format(messageFormat, "password");

            }

            if(!String.IsNullOrWhiteSpace(message))
            {
                login.lblMessage.Content = message;
                return;
            }

            PerformLogin(username, password);
        }

        /// <summary>
        /// The finally block disposes the context even on the early return for a bad username or
        /// password, and nothing below runs in that case. On success a TaskPage replaces the
        /// contents of grdMain, and a new BackgroundWorker replaces the static one and starts the
        /// one-second polling loop.
        /// </summary>
        public void PerformLogin(string username, string password)
        {
            TaskFuEntities db = new TaskFuEntities();
            try
            {
                var user = db.Users.FirstOrDefault(o => o.UserName == username);
                if (user == null || !user.CheckPassword(password))
                {
                    System.Windows.MessageBox.Show("Username or password invalid.");
                    return;
                }
                LoggedInUser = user;
            }
            finally
            {
                if (db != null)
                    db.Dispose();
            }
            grdMain.Children.Clear();
            TaskPage tp = new TaskPage();
            tp.btnAppList.Click += new RoutedEventHandler(btnAppList_Click);
            grdMain.Children.Add(tp);
            CurrentControl = tp;

            worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            worker.DoWork +=new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        private void btnAppList_Click(object sender, RoutedEventArgs e)
        {
            if (AppBarWindow == null) return;
            AppBarWindow.Show();
            this.Hide();
        }

        /// <summary>
        /// Runs after each one-second sleep. The loop ends once cancellation has been requested or
        /// another page has replaced the TaskPage; otherwise the page is refreshed and the same
        /// worker is started again.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (worker.CancellationPending) return;
            if (!(CurrentControl is TaskPage)) return;

            var taskPage = (TaskPage)CurrentControl;
            taskPage.HandleUpdate();
            worker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Replaces the login page with the registration control; both its completion and its
        /// Cancel button lead back to a fresh login page.
        /// </summary>
        private void loginPage_Register(object sender, EventArgs e)
        {
            grdMain.Children.Clear();
            var registerPage = new Controls.Register();
            registerPage.Registration_Complete += new EventHandler(registerPage_Registered);
            registerPage.btnCancel.Click += new RoutedEventHandler(btnCancel_Click);
            grdMain.Children.Add(registerPage);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DisplayLogin();
        }






        private void registerPage_Registered(object sender, EventArgs e)
        {
            DisplayLogin();
        }


        /// <summary>
        /// Ignored before any login because the worker is still null. A new TaskPage replaces the
        /// current page, and the loop is restarted only when the worker is idle, since
        /// RunWorkerAsync on a busy worker throws.
        /// </summary>
        private void btnTasks_Click(object sender, RoutedEventArgs e)
        {
            if (worker == null) return;
            grdMain.Children.Clear();
            TaskPage tp = new TaskPage();
            
            grdMain.Children.Add(tp);
            CurrentControl = tp;
            worker.WorkerSupportsCancellation = true;
            if (!worker.IsBusy) worker.RunWorkerAsync();

        }

        /// <summary>
        /// Requests cancellation so the next completion handler stops the loop instead of
        /// refreshing; the Reports page then shown also fails the TaskPage check.
        /// </summary>
        private void btnReports_Click(object sender, RoutedEventArgs e)
        {
            worker.CancelAsync();
            this.grdMain.Children.Clear();
            Reports report = new Reports();
            this.grdMain.Children.Add(report);
            CurrentControl = report;
        }

        private void btnWhatchaDoin_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }




    }
}
