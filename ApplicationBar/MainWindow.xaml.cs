using System;
using System.Windows;
using System.Windows.Controls;
using Common;
using TrackFu;

namespace ApplicationBar
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        #region Class Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        public MainWindow()
        {
            try
            {
                this.InitializeComponent();
                this.CurrentApplication = Constants.Applications.TASKFU;
                this.ShowLogin();
            }
            catch(Exception ex)
            {
                MessageBox.Show("Unexpected error: " + ex.Message + ex.InnerException + ex.StackTrace);
            }
        }

        public MainWindow(string application)
        {
            this.InitializeComponent();
            this.CurrentApplication = application;
            this.ShowLogin();

        }
        #endregion

        #region Display Methods
        #region Custom Event: OnStateChanged
        /// <summary>
        /// Fires when the window state changes (i.e. minimize, maximize)
        /// </summary>
        /// <remarks>
        /// When the window is minimized it is hidden rather than shown
        /// on the taskbar.</remarks>
        protected override void OnStateChanged(EventArgs e)
        {
            switch (this.WindowState)
            {
                //Make sure we always hide to the tray icon, rather than the taskbar
                case WindowState.Minimized:
                    this.Hide();
                    break;
            }
        }
        #endregion
        #region Event: OnClosing
        /// <summary>
        /// Called when the window is closing
        /// </summary>
        /// <remarks>
        /// Once the task window has been opened, closing is cancelled and
        /// this window is hidden instead.</remarks>
        /// <param name="e">Standard parameters of a OnClosing event</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (app == null || app.TaskFUWindow == null)
            {
                //DO NOTHING
            }
            else
            {
                e.Cancel = true;
                this.Hide();
            }
        }
        #endregion
        #endregion

        #region Login stuff
        #region Attribute: LoginWindow
        private Login LoginWindow
        {
            get
            {
                return this.loginWindow;
            }
            set
            {
                this.loginWindow = value;
            }
        }
        #endregion
        public static AllaVel.User LoggedInUser
        {
            get
            {
                return mLoggedInUser;
            }
            set
            {
                mLoggedInUser = value;
            }
        }
        public void ShowLogin()
        {
            this.LoginWindow = new Login();
            this.LoginWindow.ParentWindow = this;
            this.LoginWindow.LoggedIn += new EventHandler(CompleteLogin);
            this.grdMain.Children.Clear();
            this.grdMain.Children.Add(this.LoginWindow);
        }

        Appbar app;

        /// <summary>
        /// Called when the login is complete. Starts off the main application.
        /// </summary>
        public void CompleteLogin(object sender, EventArgs e)
        {
            this.grdMain.Children.Clear();
            this.app = new Appbar();
            this.app.MainApplicationWindow = this;
            this.grdMain.Children.Add(this.app);

            switch (this.CurrentApplication)
            {
                case Constants.Applications.TASKFU:

                    TaskFooey.MainWindow taskFu = new TaskFooey.MainWindow(LoggedInUser.UserName, LoggedInUser.Password);
                    taskFu.AppBarWindow = this;
                    taskFu.Show();

                    this.app.CurrentApplicationWindow = taskFu;
                    this.app.TaskFUWindow = taskFu;

                    

                    TrackFu.MainWindow trackFu = new TrackFu.MainWindow(LoggedInUser.UserName, LoggedInUser.Password);
                    this.app.TrackFUWindow = trackFu;
                    trackFu.InitAnnoy();
                    break;
                case Constants.Applications.TRACKFU:
                    break;
            }

            //Turn off this window.
            this.Hide();
        }

        #endregion

        #region Member Variables
        //The login control
        private Login loginWindow;
        private static AllaVel.User mLoggedInUser;

        //Application to open after login
        public string CurrentApplication = string.Empty;
        #endregion


    }
}
