/*
 * Builds one button per entry in ApplicationList and opens the matching tool window when a button
 * is clicked. A click removes the highlight from every button and highlights the clicked one. It
 * then creates that tool's window on first use with the logged-in user's credentials, and later
 * clicks reuse the same window. MainWindow.LoggedInUser must be set before any enabled button is
 * clicked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ApplicationBar {
	/// <summary>
	/// Interaction logic for Appbar.xaml
	/// </summary>
	public partial class Appbar : UserControl {
		public const string TASKFU = "TaskTracker";
		public const string TRACKFU = "TimeTracker";
		public const string MARA_AI = "MaraAI";

		#region Windows
		public TaskFooey.MainWindow TaskFUWindow { get; set; }
		public TrackFu.MainWindow TrackFUWindow { get; set; }
		public Window CurrentApplicationWindow { get; set; }
		public Window MainApplicationWindow { get; set; }
		#endregion

		/// <summary>
		/// The list order sets the button order in stkButtons, and each entry must equal one of the
		/// constants above for the click handler to act on it.
		/// </summary>
		public List<String> ApplicationList = new List<string>{TASKFU, TRACKFU, MARA_AI};

		public Appbar() {
			InitializeComponent();

			foreach(var item in ApplicationList) {
				var newBorderButton = new BorderButton();
				newBorderButton.ButtonText = item;
				newBorderButton.btnButton.Click += btnButton_Click;
				newBorderButton.Width = 77;
				switch (item) {
					case TASKFU:
						break;
					case TRACKFU:
						break;
					case MARA_AI:
						// The MARA_AI button is shown but disabled, and its case in the click
						// handler does nothing.
						newBorderButton.IsEnabled = false;
						break;
				}
				stkButtons.Children.Add(newBorderButton);
			}
		}

		void btnButton_Click(object sender, RoutedEventArgs e) {
			// The cast assumes every child of stkButtons is a BorderButton, which holds because
			// the constructor adds only those.
			foreach(var child in this.stkButtons.Children) {
				var borderButton = child as BorderButton;
				borderButton.ShowBorder = false;
			}
			var button = sender as System.Windows.Controls.Button;
			// Climbs from the clicked Button through its Border and Grid parents to the
			// BorderButton; if that nesting differs, a cast yields null and the next access
			// throws.
			var theBorder = button.Parent as System.Windows.Controls.Border;
			var theGrid = theBorder.Parent as System.Windows.Controls.Grid;
			var theBorderButton = theGrid.Parent as BorderButton;
			theBorderButton.ShowBorder = true;
			var btnType = theBorderButton.ButtonText;
			switch (btnType) {
				case TASKFU:
					if (this.TaskFUWindow==null) {
						// The window is created once and kept in the property, so later clicks
						// show the same instance.
						this.TaskFUWindow = new TaskFooey.MainWindow(MainWindow.LoggedInUser.UserName, MainWindow.LoggedInUser.Password);
					}
					this.TaskFUWindow.ShowWindow();
					break;
				case TRACKFU:
					if (this.TrackFUWindow==null) {
						this.TrackFUWindow = new TrackFu.MainWindow(MainWindow.LoggedInUser.UserName, MainWindow.LoggedInUser.Password);
						// InitAnnoy runs only when the window is first created, not on every later
						// show.
						this.TrackFUWindow.InitAnnoy();
					}
					this.TrackFUWindow.Show();
					Common.Tutorial.UpdateTutorial("Time Track Click");
					break;
				case MARA_AI:
					break;
			}
		}

		private void btnActionBar_Click(object sender, RoutedEventArgs e) {
			
		}
	}
}
