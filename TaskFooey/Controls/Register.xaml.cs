/*
 * Creates an account synchronously on the UI thread: both fields must be non-blank, the username
 * must not already exist in Users, and the new row stores the hashed password with DisplayName
 * equal to UserName. Registration_Complete is raised only after SaveChanges returns, passing on
 * the button's sender and event args.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AllaVel;

namespace TaskFooey.Controls
{
    /// <summary>
    /// Creates an account. The host handles btnCancel and Registration_Complete.
    /// </summary>
    public partial class Register : UserControl
    {
        public Register()
        {
            InitializeComponent();
        }

        public event EventHandler Registration_Complete;

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            string name = txtUserName.Text;
            string password = txtPassword.Password;
            if (string.IsNullOrWhiteSpace(name))
            {
                lblMessage.Content = "Please enter a valid username";
                return;
            }
            if (string.IsNullOrWhiteSpace(password))
            {
                lblMessage.Content = "Please enter a valid password";
                return;
            }

            using (var db = new TaskFuEntities())
            {
                // A taken name returns before anything is added, leaving the message on screen and
                // the event unraised.
                if (db.Users.Any(o => o.UserName == name))
                {
                    lblMessage.Content = "That username is already taken";
                    return;
                }
                db.Users.Add(new User { DisplayName = name, UserName = name, Password = User.HashPassword(password) });
                db.SaveChanges();
            }

            if (Registration_Complete != null)
            {
                Registration_Complete(sender, e);
            }
        }
    }
}
