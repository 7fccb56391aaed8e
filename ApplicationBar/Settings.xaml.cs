/*
 * Edits the SQL Server connection stored in an application config file and manages the
 * application's database on that server. On open, UpdatePage reads the "ScriptFooeyEntities"
 * entity connection, unwraps its provider string and fills the server, login and security
 * controls. Save tests the edited connection and rewrites both the ScriptFooeyEntities and
 * AppBarDBEntities entries. Test connects to Constants.DATABASE_MASTER and, if
 * Constants.DATABASE_NAME is missing, creates it, runs a SQL script and saves the config. The
 * remaining buttons test a plain connection, drop the scriptfooey database, list servers or pick
 * another config file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.EntityClient;


namespace ApplicationBar {
	/// <summary>
	/// Interaction logic for Settings.xaml
	/// </summary>
	public partial class Settings : System.Windows.Window {
		/// <summary>
		/// Relative file name used only when the path box is empty.
		/// </summary>
		private string ConfigFilePath = "ApplicationBar.exe.config";
		/// <summary>
		/// Raised by Cancel before the window closes, and by Save only after its test connection
		/// opens; Save does not close the window itself.
		/// </summary>
		public event EventHandler SettingsFinished;
		public Settings() {
			try {
				InitializeComponent();

				// The path box is still empty straight after InitializeComponent, so the default
				// config name in the program's folder is always used here.
				string configPath = txtConfigPath.Text;
				if (string.IsNullOrWhiteSpace(configPath)) {
					configPath = ConfigFilePath;
					configPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configPath);
				}
				UpdatePage(configPath);
			} catch (Exception e) {
				// Any failure, such as a missing file or entry, is reported here and construction
				// ends without rethrowing, so the fields may stay unfilled.
				MessageBox.Show("Unexpected error: " + e.Message + e.InnerException + e.StackTrace);
				return;
			}
		}

		public void UpdatePage( string configPath) {
			// The path box is set first because Save, Test and SaveConfigConnection all read the
			// file path from it.
			txtConfigPath.Text = configPath;
			var conn = GetConnectionFromConfig(configPath);
			// The controls are filled only when the provider string is non-empty; Windows is
			// selected when IntegratedSecurity is true, and SQL login otherwise.
			if (!String.IsNullOrWhiteSpace(conn.ConnectionString)) {
				if (conn.IntegratedSecurity) {
					rdoWindows.IsChecked = true;
				} else {
					rdoSQL.IsChecked = true;
				}
				txtUsername.Text = conn.UserID;
				txtPassword.Text = conn.Password;
				txtServer.Text = conn.DataSource;
			}
		}

		/// <summary>
		/// Reads the config file at configPath; "ScriptFooeyEntities" must exist there or this throws.
		/// </summary>
		public SqlConnectionStringBuilder GetConnectionFromConfig( string configPath) {
			// The file at configPath is opened as an exe config through a file map, so it need not
			// be this program's own config.
			var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
			var connEntity = config.ConnectionStrings.ConnectionStrings["ScriptFooeyEntities"].ConnectionString;
			EntityConnectionStringBuilder secureConn = new EntityConnectionStringBuilder(connEntity);
			// For example, a provider part of "data source=SRV;integrated security=True" gives
			// DataSource "SRV" and IntegratedSecurity true.
			SqlConnectionStringBuilder conn = new System.Data.SqlClient.SqlConnectionStringBuilder(secureConn.ProviderConnectionString);
			
			return conn;
		}

		/// <summary>
		/// Each row is the server name, with "\instance" after it for a named instance.
		/// </summary>
		private void btnDiscover_Click(object sender, RoutedEventArgs e) {
			lstServers.Items.Clear();
			// The enumeration runs synchronously on the UI thread, so the window does not respond
			// until it returns; column 0 holds the server and column 1 the instance.
			DataTable dt = System.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();
			foreach (DataRow dr in dt.Rows) {
				string serverName = dr[0].ToString();
				string instanceName = dr[1].ToString();
				// For example, a row ("SRV", "SQLEXPRESS") becomes "SRV\SQLEXPRESS", and an empty
				// instance leaves just "SRV".
				string newString = string.IsNullOrEmpty(instanceName) ? serverName : serverName + "\\" + instanceName;
				lstServers.Items.Add(newString);
			}
		}
		private void btnCancel_Click(object sender, RoutedEventArgs e) {
			if(SettingsFinished!=null) {
				SettingsFinished(sender, e);
			}
			this.Close();
		}

		/// <summary>
		/// Returns the lowercased login fragment for the selected mode; the username and password
		/// are inserted after lowering, so their case is kept, e.g. user "Sa" with password "Pw"
		/// gives "user id=Sa;password=Pw;". Because connectionString starts empty, the Contains
		/// checks are false and the chosen fragment is returned.
		/// </summary>
		private string GetSecurityConnection() {
			string connectionString = string.Empty;
			string sspiString = @"Integrated Security=SSPI;".ToLower();
			string sqlServerString= "User Id={0};Password={1};".ToLower();

			string sqlLogin = string.Concat("integrated security=true;").ToLower();
			string username = txtUsername.Text;
			string password = txtPassword.Text;
			sqlServerString = string.Format(sqlServerString, username, password);
			if (rdoWindows.IsChecked.Value) {
				if (!connectionString.Contains(sspiString)) {
					connectionString = sspiString;
				}
			} else {
				if (!connectionString.Contains(sqlServerString)) {
					connectionString = sqlServerString;
				}
			}
			return connectionString;
		}
		/// <summary>
		/// The open test uses the stored connection with the server and login from the text boxes.
		/// Both entries are written whether or not it opens; SettingsFinished fires only when it opens.
		/// </summary>
		private void btnSave_Click(object sender, RoutedEventArgs e) {
			try {
				bool isSuccessful = false;
				string configPath = txtConfigPath.Text;
				string serverName = string.Empty;
				string user = string.Empty;
				string password = string.Empty;
				var conn = GetConnectionFromConfig(configPath);
				serverName = txtServer.Text;
				user = txtUsername.Text;
				password = txtPassword.Text;
				if (!String.IsNullOrWhiteSpace(conn.ConnectionString)) {
					conn.DataSource = serverName;
					// UserID and Password are replaced only for SQL login; with Windows security
					// the stored values stay in the builder.
					conn.IntegratedSecurity = (bool)rdoWindows.IsChecked;
					if (!conn.IntegratedSecurity) { conn.UserID = user; conn.Password = password; }
					// The test opens against the initial catalog stored in the file, not
					// Constants.DATABASE_NAME, which SaveConfigConnection writes afterwards.
					using (SqlConnection testConn = new SqlConnection(conn.ConnectionString)) {
						try {
							testConn.Open();
							isSuccessful = true;
						} catch {
							MessageBox.Show("Could Not Connect.");
						}
					}
					// The empty database argument is replaced inside SaveConfigConnection by
					// Constants.DATABASE_NAME.
					SaveConfigConnection("ScriptFooeyEntities", serverName, string.Empty, user, password, (bool)rdoWindows.IsChecked);
					SaveConfigConnection("AppBarDBEntities", serverName, string.Empty, user, password, (bool)rdoWindows.IsChecked);
				}
				// After a failed test the window stays open, and no event is raised, so the user
				// can change the settings and try again.
				if (!isSuccessful) {
					return;
				}
				if(SettingsFinished!=null) {
					SettingsFinished(sender, e);
				}
			} catch (Exception err) {
				MessageBox.Show("error: " + err);
				
			}
			
		}
		/// <summary>
		/// Only the provider part of the named entity connection is rewritten, so its metadata and
		/// provider name are kept, and the database parameter is always overwritten by
		/// Constants.DATABASE_NAME.
		/// </summary>
		private void SaveConfigConnection( string connName, string server,string database, string user, string password, bool isSSPI) {
			database = Constants.DATABASE_NAME;

			try {
				var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = txtConfigPath.Text }, ConfigurationUserLevel.None);
				var connEntity = config.ConnectionStrings.ConnectionStrings[connName].ConnectionString;
				EntityConnectionStringBuilder secureConn = new EntityConnectionStringBuilder(connEntity);
				SqlConnectionStringBuilder conn = new System.Data.SqlClient.SqlConnectionStringBuilder(secureConn.ProviderConnectionString);
				conn.DataSource = server;
				conn.InitialCatalog = database;
				if (isSSPI) {
					conn.IntegratedSecurity = true;
				} else {
					conn.UserID = user;
					conn.Password = password;
					conn.IntegratedSecurity = false;
				}
				
				 
				secureConn.ProviderConnectionString = conn.ConnectionString;
				config.ConnectionStrings.ConnectionStrings[connName].ConnectionString = secureConn.ConnectionString;
				// Saving with forceSaveAll true writes the file even if nothing changed;
				// RefreshSection makes later ConfigurationManager reads in this process reload
				// connectionStrings instead of using a cached copy.
				config.Save(ConfigurationSaveMode.Modified, true);
				ConfigurationManager.RefreshSection("connectionStrings");
			} catch ( Exception e) {
				// The error is shown and swallowed, so a caller saving two entries still attempts
				// the second.
				MessageBox.Show("error: " +e);
			}
		}

		/// <summary>
		/// With Windows security the login boxes are disabled, because those connection strings
		/// carry no user or password.
		/// </summary>
		private void UpdateDisplay() {
			if (rdoWindows.IsChecked.Value) {
				this.txtUsername.IsEnabled = false;
				this.txtPassword.IsEnabled = false;
			} else {
				this.txtUsername.IsEnabled = true;
				this.txtPassword.IsEnabled = true;
			}
		}

		private void rdoWindows_Checked(object sender, RoutedEventArgs e) {
			UpdateDisplay();
		}

		/// <summary>
		/// Checks sys.databases on Constants.DATABASE_MASTER; if Constants.DATABASE_NAME already
		/// exists nothing else happens and no message is shown.
		/// </summary>
		private void btnTest_Click(object sender, RoutedEventArgs e) {
			string server = txtServer.Text;
			if (string.IsNullOrWhiteSpace(server)) { return; }
			string connectionString = "Data Source={0};Initial Catalog={1};";

			string securityConn = GetSecurityConnection();

			connectionString = string.Format(connectionString, server,Constants.DATABASE_MASTER);
			connectionString += securityConn;
			SqlConnection testConn = null;
			SqlCommand cmd = null;
			try {
				testConn = new SqlConnection(connectionString);
				
				string checkIfExistsCommand = string.Format( "select * from sys.databases where NAME= '{0}'",Constants.DATABASE_NAME);
				cmd = new SqlCommand(checkIfExistsCommand, testConn);
				testConn.Open();
				var reader = cmd.ExecuteReader();
				if(!reader.HasRows) {
					// The first connection is disposed and a fresh one to the same master catalog
					// is opened for the CREATE and the script.
					testConn.Dispose();
					connectionString = @"Data Source={0};Initial Catalog={1};";
					connectionString = string.Format(connectionString, server,Constants.DATABASE_MASTER);
					connectionString += securityConn;
					testConn = new SqlConnection(connectionString);
					testConn.Open();
					string createCommand = string.Format( "CREATE database {0}",Constants.DATABASE_NAME);
					cmd = new SqlCommand(createCommand, testConn);
					cmd.ExecuteNonQuery();
					// The script is read from the program's folder, whatever the working directory.
					System.IO.FileInfo sqlFile = new System.IO.FileInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SQL\TaskFu.sql"));
					// The script is read from SQL\TaskFu.sql and its whole text runs as one
					// command on the master connection.
					using (var sqlReader = sqlFile.OpenText()) { createCommand = sqlReader.ReadToEnd(); }
					cmd = new SqlCommand(createCommand, testConn);
					cmd.ExecuteNonQuery();
					connectionString = @"Data Source={0};Initial Catalog={1};";
					connectionString = string.Format(connectionString, server, Constants.DATABASE_NAME);
					connectionString += securityConn;
					string username = this.txtUsername.Text;
					string password = this.txtPassword.Text;
					bool isSSPI = (bool)rdoWindows.IsChecked;
					// The config is written only after the create and the script succeed; any
					// exception skips to the catch and leaves the file unchanged.
					SaveConfigConnection("ScriptFooeyEntities", server, string.Empty, username, password, isSSPI);
					SaveConfigConnection("AppBarDBEntities", server, string.Empty, username, password, isSSPI);
					MessageBox.Show("Successfully Created Database");
				}
			} catch (Exception err) {
				MessageBox.Show("Error: " + err.Message);
			} finally {
				// These hold the last connection and command assigned; the first connection was
				// already disposed above when the database was missing.
				if (testConn!=null) { testConn.Dispose(); }
				if (cmd!=null) { cmd.Dispose(); }
			}
		}
		/// <summary>
		/// Returns the first ';'-separated segment containing "integrated" or "user", matched
		/// case-sensitively, or an empty string; for example, "data source=x;user id=a;password=b"
		/// gives "user id=a".
		/// </summary>
		private string FindSecuritySection(string connstr) {
			string[] attribs = connstr.Split(';');
			foreach (string config in attribs) {
				if (config.Contains("integrated") || config.Contains("user")) {
					return config;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Opens a connection to Constants.DATABASE_MASTER to test the server and login; with
		/// Windows security the string ends in "Integrated Security=SSPI;".
		/// </summary>
		private void button1_Click(object sender, RoutedEventArgs e) {
			string server = txtServer.Text;
			if (string.IsNullOrWhiteSpace(server)) { return; }
			string connectionString = "Data Source={0};Initial Catalog={1};";
			string connstr = connectionString;
			string securityStr = "User Id={0};Password={1};";
			string sspiSString = "Integrated Security=SSPI;";

			string securitystr = string.Empty;
			
			connstr = string.Format(connstr, server,Constants.DATABASE_MASTER);

			if (rdoWindows.IsChecked.Value) {
				securitystr += sspiSString;
			} else {
				string username = txtUsername.Text;
				string password = this.txtPassword.Text;
				// With SQL login, an empty username or password ends the test with no message.
				if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password)) { return; }
				securityStr = string.Format(securityStr, username, password);
				securitystr += securityStr;
			}
			
			connstr += securitystr;

			SqlConnection testConn = null;
			SqlCommand cmd = null;
			try {
				testConn = new SqlConnection(connstr);
				testConn.Open();
				MessageBox.Show("Connected Successfully.");
			} catch (Exception) {
				MessageBox.Show("Could Not Connect.");
			} finally {
				if (cmd != null) { cmd.Dispose(); }
				if (testConn != null) { testConn.Dispose(); }
			}
		}

		/// <summary>
		/// Builds the same master connection as the test button, with the same empty-login early
		/// return, before dropping the database.
		/// </summary>
		private void btnDelete_Click(object sender, RoutedEventArgs e) {
			string server = txtServer.Text;
			if (string.IsNullOrWhiteSpace(server)) { return; }
			string connectionString = "Data Source={0};Initial Catalog={1};";
			string connstr = connectionString;
			string securityStr = "User Id={0};Password={1};";
			string sspiSString = "Integrated Security=SSPI;";

			string securitystr = string.Empty;

			connstr = string.Format(connstr, server,Constants.DATABASE_MASTER);

			if (rdoWindows.IsChecked.Value) {
				securitystr += sspiSString;
			} else {
				string username = txtUsername.Text;
				string password = this.txtPassword.Text;
				if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password)) { return; }
				securityStr = string.Format(securityStr, username, password);
				securitystr += securityStr;
			}

			connstr += securitystr;

			SqlConnection testConn = null;
			SqlCommand cmd = null;
			string singleUserText;
			string dropText;
			try {
				testConn = new SqlConnection(connstr);
				testConn.Open();
				testConn.ChangeDatabase(Constants.DATABASE_MASTER);
				// SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects other sessions on
				// scriptfooey, so the DROP is not blocked by them.
				singleUserText = @"ALTER DATABASE scriptfooey
                    SET SINGLE_USER
                    WITH ROLLBACK IMMEDIATE";
				dropText = @"DROP DATABASE scriptfooey";

				cmd = new SqlCommand(singleUserText, testConn);
				cmd.ExecuteNonQuery();
				
				cmd = new SqlCommand(dropText, testConn);
				cmd.ExecuteNonQuery();
				MessageBox.Show("Successfully deleted database.");
			} catch (Exception err) {
				MessageBox.Show("Could not delete database: " + err);
			} finally {
				if (cmd != null) { cmd.Dispose(); }
				if (testConn != null) { testConn.Dispose(); }
			}
		}

		/// <summary>
		/// The chosen file is shown, read, and written by Save and Create Database.
		/// </summary>
		private void btnBrowse_Click(object sender, RoutedEventArgs e) {
			// The Windows Forms dialog is used with no filter, so any file can be chosen;
			// cancelling keeps the current path.
			System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
			if (fd.ShowDialog() != System.Windows.Forms.DialogResult.OK) { return; }
			string fileName = fd.FileName;
			this.txtConfigPath.Text = fileName;
			// The file is read straight away; an exception from UpdatePage is not caught in this
			// handler.
			UpdatePage(fileName);
		}

	}
}
