/*
 * Hosts a single button inside a border and exposes the button's label, whether the border is
 * drawn, whether the button is shown and usable, and a Type value that callers store and read
 * back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ApplicationBar
{
    /// <summary>
    /// Interaction logic for BorderButton.xaml
    /// </summary>
    public partial class BorderButton : System.Windows.Controls.UserControl
    {
        public BorderButton()
        {
            InitializeComponent();
        }

        private Type type;

        public Button ObjButton
        {
            get { return btnButton; }
            set { btnButton = value; }
        }

        public Border ObjBorder
        {
            get { return brdBorder; }
            set { brdBorder = value; }
        }

        public Type ApplicationType
        {
            get { return type; }
            set { type = value; }
        }

        public string ButtonText
        {
            // Returns the text of whatever Content holds, so a null Content throws here.
            get { return btnButton.Content.ToString(); }
            set
            {
                btnButton.Content = value;
            }
        }

        public bool ShowBorder
        {
            // Only the left edge is checked, so any positive left thickness counts as shown.
            get { return brdBorder.BorderThickness.Left > 0; }
            set
            {
                if (value)
                {
                    brdBorder.BorderThickness = new Thickness(2.0, 2.0, 2.0, 2.0);
                }
                else
                {
                    brdBorder.BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0);
                }
            }
        }

        public bool ShowButton
        {
            // IsVisible is also false while the control isn't on screen, so this can disagree with
            // the last value set.
            get { return btnButton.IsVisible; }
            // Collapsed frees the button's layout space.
            set { btnButton.IsEnabled = value; btnButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }
}
