/*
 * Adds a project in a window. A blank or whitespace name only shows a message; otherwise a Project
 * row with that name is saved in a short-lived context, and the window closes once SaveChanges
 * returns.
 */
using System.Windows;
using AllaVel;

namespace TaskFooey.Pages
{
    /// <summary>
    /// Adds a project by name.
    /// </summary>
    public partial class CreateProject : Window
    {
        public CreateProject()
        {
            InitializeComponent();
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            string name = txtName.Text;
            if (string.IsNullOrWhiteSpace(name))
            {
                lblMessage.Content = "Please enter a project name.";
                return;
            }
            using (var db = new TaskFuEntities())
            {
                db.Projects.Add(new Project() { Name = name });
                db.SaveChanges();
            }
            Close();
        }
    }
}
