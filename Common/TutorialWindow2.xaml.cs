using System;
using System.Windows;
using System.Windows.Controls;

namespace Common
{
    /// <summary>
    /// Interaction logic for TutorialWindow2.xaml
    /// </summary>
    public partial class TutorialWindow2 : Window
    {
        public TutorialWindow2()
        {
            InitializeComponent();
        }

        public void SetEmptyRequirement()
        {
            isEmptyRequirement = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Disabled on every click and enabled again by UpdateTutorial. On steps that need an
            // app action, the click does nothing more.
            btnNext.IsEnabled = false;
            if (isEmptyRequirement)
            {
                isEmptyRequirement = false;
                Tutorial.UpdateTutorial(String.Empty);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Tutorial.EndTutorial();
        }

        /// <summary>
        /// Checked fires only when "Do not show again" becomes checked, so false is always passed.
        /// </summary>
        private void chkShowTutorial_Checked(object sender, RoutedEventArgs e)
        {
            Tutorial.ShowTutorial(!(bool)chkShowTutorial.IsChecked);
        }

        private bool isEmptyRequirement = false;
    }
}
