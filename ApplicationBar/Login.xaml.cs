using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Data.SqlClient;
using AllaVel;

namespace ApplicationBar
{
	/// <summary>
	/// Interaction logic for Login.xaml
	/// </summary>
	public partial class Login : System.Windows.Controls.UserControl
	{
		#region Attributes

		//The parent window
		private System.Windows.Window parent;

		#endregion

		#region Class Constructor

		/// <summary>
		/// Class constructor
		/// </summary>
		public Login()
		{
			this.InitializeComponent();
            txtUsername.Focus();
            System.Windows.Input.FocusManager.SetFocusedElement(this, txtUsername);



            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    object result = key.GetValue("SpiraApps");
                    if (result != null)
                    {
                        // the auto launch value is already set
                        this.chkLaunch.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {

            }




		}
		#endregion

		#region Event: btnSettings_Click
		/// <summary>
		/// Called when the settings button gets clicked
		/// </summary>
		/// <remarks>Simply brings up the settings window</remarks>
		private void btnSettings_Click(object sender, RoutedEventArgs e)
		{
            Settings s = new Settings();
            s.Owner = this.ParentWindow;
            s.Show();
		}
		#endregion

		#region Event: btnRegister_Click

		/// <summary>
		/// Called when the Create an Account button is clicked.
		/// </summary>
		private void btnRegister_Click(object sender, RoutedEventArgs e)
		{
			Register register = new Register();
            register.Owner = this.ParentWindow;
            register.Show();
		}
		#endregion

		#region Attribute: ParentWindow
		/// <summary>
		/// Returns the parent window for this control
		/// </summary>
		public System.Windows.Window ParentWindow
		{
			get { return parent; }
			set { this.parent = value; }
		}
		#endregion

		#region Event Definition: LoggedIn
		/// <summary>
		/// Fired when the user has chosen to log in
		/// </summary>
		public event System.EventHandler LoggedIn;
		#endregion

		#region Event: btnLogin_Click
		/// <summary>
		/// Called when the login button gets clicked
		/// </summary>
		/// <remarks>We use a background worker to attempt to connect to the
		/// server, so that the UI does not lock up.</remarks>
		private void btnLogin_Click(object sender, RoutedEventArgs e)
		{
			//Make sure there is something in each of the form fields
			string username = this.txtUsername.Text;
			string password = this.txtPassword.Password;
			if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
			{
				MessageBox.Show("Please enter a username and password.");
			}
			else
			{
				//Disable the UI during login
				System.Collections.DictionaryEntry parameters = new System.Collections.DictionaryEntry();
				parameters.Key = username;
				parameters.Value = password;
				BackgroundWorker worker = new BackgroundWorker();
				worker.DoWork += new DoWorkEventHandler(worker_DoWork);
				worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
				this.lblMessage.Content = "Logging in...";
				this.btnLogin.IsEnabled = false;
				worker.RunWorkerAsync(parameters);
			}


            


		}

		/// <summary>
		/// Fired when the login is complete
		/// </summary>
		private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			string message = e.Result == null ? string.Empty : e.Result.ToString();
			this.btnLogin.IsEnabled = true;
			this.lblMessage.Content = string.Empty;
			if (message != "success")
			{
				if (message.Length > 0)
				{
					MessageBox.Show(message);
				}
			}
			else
			{
				//Fire the connected event
				if (this.LoggedIn != null)
				{
					this.LoggedIn(sender, e);
				}
			}
		}

		/// <summary>
		/// Does the actual work of connecting to the server
		/// </summary>
		private void worker_DoWork(object sender, DoWorkEventArgs e)
		{
            try
            {

                using (var _context = new AllaVel.TaskFuEntities())
                {
                    System.Collections.DictionaryEntry parameters = (System.Collections.DictionaryEntry)e.Argument;
                    string username = (string)parameters.Key;
                    string password = (string)parameters.Value;

                    User u = _context.Users.FirstOrDefault(o => o.UserName == username);
                    if (u == null || !u.CheckPassword(password))
                    {
                        e.Result = "Username / Password invalid.";
                        return;
                    }

                    // The app bar signs TaskFooey and TrackFu in with this password, which they hash
                    // and check again; nothing saves it.
                    u.Password = password;
                    MainWindow.LoggedInUser = u;
                    e.Result = "success";
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Unknown error: " + ex.InnerException + ex);
            }
			
		}
		#endregion

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            //Update the registry for auto launch
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    if (this.chkLaunch.IsChecked.Value)
                    {
                        string executablePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ApplicationBar.exe");
                        key.SetValue("SpiraApps", executablePath);
                    }
                    else
                    {
                        key.DeleteValue("SpiraApps", false);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
	}
}
