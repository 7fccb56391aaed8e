/*
 * Registers a new user from a window without blocking the UI. The click handler validates the two
 * fields, disables both buttons and passes the credentials to a BackgroundWorker. worker_DoWork
 * checks the username against the Users table and inserts a row with a hashed password, reporting
 * every outcome as a string in e.Result. worker_RunWorkerCompleted re-enables the buttons and
 * either shows that string or closes the window and raises Registration_Complete.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AllaVel;

namespace ApplicationBar
{
    public partial class Register : Window
    {
        public Register()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised only after the user row has been saved and the window closed; sender is the
        /// BackgroundWorker and the args are its RunWorkerCompletedEventArgs.
        /// </summary>
        public event EventHandler Registration_Complete;
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            //check username
            var name = txtUserName.Text;
            //check password
            var pass = txtPassword.Password;
            // Hides any message left from an earlier attempt before validation runs again.
            this.lblMessage.Visibility = System.Windows.Visibility.Hidden;
            if (string.IsNullOrWhiteSpace(name))
            {
                this.lblMessage.Content = "Please enter a valid username";
                this.lblMessage.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            if(string.IsNullOrWhiteSpace(pass))
            {
                this.lblMessage.Content = "Please enter a valid password";
                this.lblMessage.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            BackgroundWorker task = new BackgroundWorker();
            task.DoWork += new DoWorkEventHandler(worker_DoWork);
            task.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // Both buttons stay disabled until worker_RunWorkerCompleted runs, so the window
            // cannot be cancelled and a second worker cannot be started while the insert is in
            // progress.
            this.btnCreate.IsEnabled = false;
            this.btnCancel.IsEnabled = false;
            this.lblMessage.Visibility = System.Windows.Visibility.Visible;
            this.lblMessage.Content = "Creating User...";
            // RunWorkerAsync takes a single argument, so the username travels as Key and the
            // password as Value.
            DictionaryEntry p = new DictionaryEntry(this.txtUserName.Text, this.txtPassword.Password);
            task.RunWorkerAsync(p);
            return;
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.btnCreate.IsEnabled = true;
            this.btnCancel.IsEnabled = true;
            // The cast makes this a reference comparison, so success is recognised only when
            // e.Result is the same "complete" literal that worker_DoWork assigns; any other
            // string, such as "That username is already taken", becomes the message.
            if(e.Result != (object)"complete")
            {
                this.lblMessage.Content = Convert.ToString(e.Result);
                return;
            }else
            {
                this.lblMessage.Content = "";
                this.Close();
                if (this.Registration_Complete != null)
                    this.Registration_Complete(sender, e);
                return;
            }
        }

        /// <summary>
        /// Runs on a worker thread and touches no controls; every path, including exceptions, ends
        /// with a string in e.Result, so the completed handler always has a message to show.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DictionaryEntry p = (DictionaryEntry)e.Argument;
            string userName = p.Key.ToString();
            string password = p.Value.ToString();
            try
            {
                using (var db = new TaskFuEntities())
                {

                    // Check for existing username
                    var _user = (from o in db.Users
                                 where o.UserName == userName
                                 select o).FirstOrDefault();

                    if (_user != null)
                    {
                        e.Result = "That username is already taken";
                        return;
                    }

                    // DisplayName starts out equal to the user name.
                    User _toAdd = new User
                    {
                        DisplayName = userName,
                        UserName = userName,
                        Password = User.HashPassword(password),
                    };
                    db.Users.Add(_toAdd);
                    db.SaveChanges();
                    e.Result = "complete";
                    return;
                }
            }
            catch (Exception err)
            {
                e.Result = "Unknown Error: " + err.Message;
                return;
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
