using System;
using System.Windows;
using System.Windows.Controls;

namespace TaskFooey.Pages
{
    /// <summary>
    /// The sign-in page. Each button only raises its event; MainWindow checks the fields and signs
    /// in.
    /// </summary>
    public partial class Login : UserControl
    {
        public Login()
        {
            InitializeComponent();
        }

        public event EventHandler LoggedIn;
        public event EventHandler Register;
        public event EventHandler Setting;

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            if (LoggedIn != null) LoggedIn(sender, e);
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            if (Register != null) Register(sender, e);
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            if (Setting != null) Setting(sender, e);
        }
    }
}
