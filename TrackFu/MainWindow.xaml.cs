/*
 * Runs a recurring prompt for the user loaded by the two-argument constructor. InitAnnoy starts a
 * Timer with TimerInterval (15 minutes) and shows a popup at once. Each tick marshals to the
 * dispatcher to replace the popup, stops the main timer and starts a 30-second hide timer.
 * Touching either combo box disposes that hide timer, so the popup stays open. Submit, snooze or
 * the hide tick restarts the main timer. The window itself only hides on minimise or close.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using AllaVel;
using System.Windows.Controls;
using TrackFu;
using System.Windows.Threading;
using System.ComponentModel;

namespace TrackFu
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Static, so WhatchaDoinPopup reads it through MainWindow.LoggedInUser when it sets the
        /// owner of new tasks.
        /// </summary>
        private static User loggedInUser = null;
        public static User LoggedInUser
        {
            get { return loggedInUser; }
            set { loggedInUser = value; }
        }


        public MainWindow(string username, string password)
        {
            // 1000 * 60 * 15 is 900000 ms and 1000 * 30 is 30000 ms, the same values the field
            // initialisers give the parameterless constructor.
            TimerInterval = 1000 * 60 * 15;
            hide_interval = 1000 * 30;
            InitializeComponent();
            using (var dc = new TaskFuEntities())
            {
                var user = dc.Users.FirstOrDefault(o => o.UserName == username);
                // On an unknown user or wrong password only the message is shown; the window is
                // still constructed and LoggedInUser keeps its previous value.
                if (user == null || !user.CheckPassword(password))
                {
                    MessageBox.Show("Could not find user....");
                    return;
                }
                LoggedInUser = user;
            }
        }
        protected override void OnStateChanged(EventArgs e)
        {
            var state = this.WindowState;
            if (state == WindowState.Minimized)
                this.Hide();
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Every close is cancelled and turned into a hide.
            e.Cancel = true;
            this.Hide();
        }

        #region Annoyer

        private DateTime LastAnnoy;
        private BackgroundWorker AnnoyWorker;
        private Timer AnnoyTmr;
        private int TimerInterval = 900000;
        public void InitAnnoy()
        {
            LastAnnoy = DateTime.Now;

            AnnoyWorker = new BackgroundWorker();
            // The Timer has to exist before the direct call below, because AnnoyTimer_Tick calls
            // Change on it.
            AnnoyTmr = new Timer(new TimerCallback(AnnoyTimer_Tick), null, TimerInterval, TimerInterval);
            AnnoyTimer_Tick(null);
        }
        private Timer TmrHidePopup;
        private int hide_interval = 30000;
        private WhatchaDoinPopup popForm;
        public void AnnoyTimer_Tick(object state)
        {

            // Timer callbacks run off the UI thread, so all window work is queued to the
            // dispatcher; the new popup replaces any visible one.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
            {
                if (popForm != null && popForm.IsVisible) popForm.Close();
                popForm = new WhatchaDoinPopup(TimerInterval);
                popForm.Show();
                popForm.btnSnooze.Click += btnSnooze_Click;
                popForm.btnSubmit.Click += btnSubmit_Click;
                popForm.cboProject.KeyUp += cboProject_KeyDown;
                popForm.cboProject.SelectionChanged += cboProject_SelectionChanged;
                popForm.cboTask.KeyUp += cboTask_KeyDown;
                popForm.cboTask.SelectionChanged += cboTask_SelectionChanged;

                Common.Tutorial.UpdateTutorial("Popup Now Click");
            });

            // Change(-1, -1) stops the main timer while a popup is up; it restarts only from
            // submit, snooze or the hide tick.
            AnnoyTmr.Change(-1, -1);
            if (TmrHidePopup != null) TmrHidePopup.Dispose();
            TmrHidePopup = new Timer(new TimerCallback(TmrHidePopup_Tick), null, hide_interval, hide_interval);
        }

        private void cboTask_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection or key press in either combo box disposes the hide timer, so the popup
            // stays open until the user submits or snoozes.
            TmrHidePopup.Dispose();

        }
        private void cboProject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TmrHidePopup.Dispose();

        }
        private void cboTask_KeyDown(object sender, KeyEventArgs e)
        {
            TmrHidePopup.Dispose();

        }

        private void cboProject_KeyDown(object sender, KeyEventArgs e)
        {
            TmrHidePopup.Dispose();

        }


        public void TmrHidePopup_Tick(object state)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
            {
                popForm.Close();
            });
            TmrHidePopup.Dispose();
            // After an unanswered popup is closed, the main timer restarts a full interval from
            // now.
            AnnoyTmr.Change(TimerInterval, TimerInterval);

        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            AnnoyTmr.Change(TimerInterval, TimerInterval);
            TmrHidePopup.Dispose();
        }

        private void btnSnooze_Click(object sender, RoutedEventArgs e)
        {
            AnnoyTmr.Change(TimerInterval, TimerInterval);
            TmrHidePopup.Dispose();
        }


        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Reports rep = new Reports();
            rep.Show();
        }

        private void btnPopupNow_Click(object sender, RoutedEventArgs e)
        {
            AnnoyTimer_Tick(null);
        }



        #endregion
    }

}
