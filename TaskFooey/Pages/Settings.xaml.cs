/*
 * Lets the user pick an application configuration file, view and edit the SQL Server connection
 * held inside its ScriptFooeyEntities Entity Framework connection string, and create, test or drop
 * the application's database. UpdatePage reads that entry through GetConnectionFromConfig and
 * fills the server, login and security controls from it. Save, and Test when it creates the
 * database, write the values back through SaveConfigConnection, which rewrites only the provider
 * part of the entity string in the file named by txtConfigPath. Test, connect and delete each
 * build their own connection string to master from the controls. SettingsFinished is raised by
 * Cancel, and by Save only when its test connection opened.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.IO;
using System.Configuration;
using System.Data.EntityClient;

namespace TaskFooey.Pages
{
    public partial class Settings : UserControl
    {
        /// <summary>
        /// Default config file name, relative on purpose; the constructor joins it with the
        /// executable's folder before use.
        /// </summary>
        string ConfigFilePath = "TaskFooey.exe.config";

        public Settings()
        {
            InitializeComponent();

            // InitializeComponent runs first so txtConfigPath exists; any path it already holds
            // wins over the default.
            string configPath = txtConfigPath.Text;
            
            if (string.IsNullOrWhiteSpace(configPath))
            {
                configPath = ConfigFilePath;
                // The default file name is resolved against the folder the executable is in.
                configPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configPath);
            }
            UpdatePage(configPath);
        }

        /// <summary>
        /// Shows the given path and, when the stored provider connection string is not empty,
        /// copies its security mode, login and server into the controls; with an empty string the
        /// controls keep what they had.
        /// </summary>
        public void UpdatePage(string configPath)
        {
            txtConfigPath.Text = configPath;
            SqlConnectionStringBuilder conn = GetConnectionFromConfig(configPath);
            
            if (!string.IsNullOrWhiteSpace(conn.ConnectionString))
            {
                // Exactly one radio button is set here, so the login boxes follow the stored mode
                // rather than whatever was selected before.
                if(conn.IntegratedSecurity)
                {
                    rdoWindows.IsChecked = true;
                }
                else
                {
                    rdoSQL.IsChecked = true;
                }

                txtUsername.Text = conn.UserID;
                txtPassword.Text = conn.Password;
                txtServer.Text = conn.DataSource;
            }
        }

        /// <summary>
        /// Opens the named file as an exe configuration rather than the running app's own, then
        /// peels the entity string down to its provider part. For example, a value ending in
        /// provider connection string="data source=S;integrated security=True" yields a builder
        /// whose DataSource is S and IntegratedSecurity is true.
        /// </summary>
        public SqlConnectionStringBuilder GetConnectionFromConfig(string configPath)
        {
            // The following way we do not need to know the database or schema name at design time
            Configuration cfg = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
            // Throws a NullReferenceException if the configuration at configPath has no connection
            // string named ScriptFooeyEntities.
            string connectionString = cfg.ConnectionStrings.ConnectionStrings["ScriptFooeyEntities"].ConnectionString;
            EntityConnectionStringBuilder entityBuilder = new EntityConnectionStringBuilder(connectionString);
            SqlConnectionStringBuilder sqlConnection = new SqlConnectionStringBuilder(entityBuilder.ProviderConnectionString);
            return sqlConnection;
        }

        /// <summary>
        /// Tells the host the page is done; Cancel always raises it, Save only after a successful
        /// test connection.
        /// </summary>
        public event EventHandler SettingsFinished;

        /// <summary>
        /// Lists every SQL Server instance that answers the network enumeration; the call blocks
        /// until the enumeration finishes.
        /// </summary>
        private void btnDiscover_Click(object sender, RoutedEventArgs e)
        {
            lstServers.Items.Clear();

            DataTable table = System.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();
            string serverName;
            string instanceName;
            string server;

            foreach (DataRow dr in table.Rows)
            {
                // Column 0 is the server name and column 1 the instance name in the table the
                // enumerator returns.
                serverName = dr[0].ToString();
                instanceName = dr[1].ToString();
                // A default instance has an empty instance name, so PC1 with SQLEXPRESS gives
                // PC1\SQLEXPRESS while PC1 with no instance gives just PC1.
                server = string.IsNullOrEmpty(instanceName) ? serverName : serverName + "\\" + instanceName;
                lstServers.Items.Add(server);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (SettingsFinished != null)
            {
                SettingsFinished(sender, e);
            }
        }

        /// <summary>
        /// Returns the security part appended to the master connection string in btnTest_Click: the
        /// SSPI clause for Windows login, otherwise the user id and password clause.
        /// </summary>
        string GetSecurityConnection()
        {
            string securityConnection = string.Empty;
            // Lowercasing happens before String.Format, so the keywords become lowercase while the
            // typed user name and password keep their case; connection string keywords are not
            // case sensitive.
            string sqlSecurity = "User Id={0};Password={1};".ToLower();
            string securityType = "Integrated Security=SSPI;".ToLower();
            string windowsSecurity = "integrated security=true;".ToLower();

            string username = txtUsername.Text;
            string password = txtPassword.Text;
            sqlSecurity = String.Format(sqlSecurity, username, password);

            if (rdoWindows.IsChecked.Value)
            {
                if (!securityConnection.Contains(securityType))
                {
                    securityConnection = securityType;
                }
            }
            else
            {
                if (!securityConnection.Contains(sqlSecurity))
                {
                    securityConnection = sqlSecurity;
                }
            }
            return securityConnection;
        }

        /// <summary>
        /// Merges the server and login typed on the page into the stored connection, tries to open
        /// it, saves the values, and closes the page only if the open succeeded.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool connected = false;
                string configPath = txtConfigPath.Text;
                string server = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                //SAVE ENTITY FRAMEWORK CONNECTION
                SqlConnectionStringBuilder sqlConfigConnection = GetConnectionFromConfig(configPath);
                
                //get changed settings
                server = txtServer.Text;
                username = txtUsername.Text;
                password = txtPassword.Text;

                // An empty stored connection string skips the test and the save, leaving connected
                // false so the method returns with the page still open.
                if (!string.IsNullOrWhiteSpace(sqlConfigConnection.ConnectionString))
                {
                    
                    // This test uses the stored connection with the server and login typed on the
                    // page.
                    sqlConfigConnection.DataSource = server;
                    sqlConfigConnection.IntegratedSecurity = rdoWindows.IsChecked.Value;
                    // With Windows security the stored user id and password are left in the
                    // builder untouched.
                    if (!sqlConfigConnection.IntegratedSecurity) { sqlConfigConnection.UserID = username; sqlConfigConnection.Password = password; }
                    using (SqlConnection testcon = new SqlConnection(sqlConfigConnection.ConnectionString))
                    {
                        try
                        {
                            testcon.Open();
                            connected = true;
                        }
                        catch
                        {
                            MessageBox.Show("Could Not Connect.");
                        }
                    }
                    // The new values are saved whether or not the test succeeded. The page only
                    // closes when the connection opened.
                    SaveConfigConnection(server, string.Empty, username, password, rdoWindows.IsChecked.Value);
                }

                // Returning here leaves the page open.
                if (!connected)
                {
                    return;
                }

                if (SettingsFinished != null)
                {
                    SettingsFinished(sender, e);
                }
            }
            catch (Exception ex)
            {
                // Also catches a missing ScriptFooeyEntities entry thrown from
                // GetConnectionFromConfig, so the page stays open with the message.
                MessageBox.Show("error: " + ex);
            }
        }

        /// <summary>
        /// The database argument is replaced by Constants.DATABASE_NAME, so callers' values for it
        /// have no effect. Reads the file named by txtConfigPath again rather than taking a builder
        /// from the caller.
        /// </summary>
        void SaveConfigConnection(string server, string database, string user, string password, bool isSSPI)
        {
            database = Constants.DATABASE_NAME;
            try
            {
                // The following way we do not need to know the database or schema name at design time
                Configuration cfg = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = txtConfigPath.Text }, ConfigurationUserLevel.None);
                string connectionString = cfg.ConnectionStrings.ConnectionStrings["ScriptFooeyEntities"].ConnectionString;
                EntityConnectionStringBuilder entityBuilder = new EntityConnectionStringBuilder(connectionString);
                SqlConnectionStringBuilder sqlConnection = new SqlConnectionStringBuilder(entityBuilder.ProviderConnectionString);

                sqlConnection.DataSource = server;
                sqlConnection.InitialCatalog = database;

                // When isSSPI is true, any user id and password already in the stored string are
                // kept as they are.
                if (isSSPI)
                {
                    sqlConnection.IntegratedSecurity = true;
                }
                else
                {
                    sqlConnection.UserID = user;
                    sqlConnection.Password = password;
                    sqlConnection.IntegratedSecurity = false;
                }

                // Only the provider connection string is replaced; the metadata and provider parts
                // of the entity string are preserved.
                entityBuilder.ProviderConnectionString = sqlConnection.ConnectionString;
                cfg.ConnectionStrings.ConnectionStrings["ScriptFooeyEntities"].ConnectionString = entityBuilder.ConnectionString;
                // The second argument forces the write even if the section is not seen as changed;
                // RefreshSection makes later ConfigurationManager reads of connectionStrings
                // reload from disk.
                cfg.Save(ConfigurationSaveMode.Modified, true);
                ConfigurationManager.RefreshSection("connectionStrings");
            }
            catch (Exception ex)
            {
                MessageBox.Show("error: " + ex);
            }
        }

        /// <summary>
        /// Disables the user name and password boxes while Windows security is selected, since that
        /// mode uses neither.
        /// </summary>
        void UpdateDisplay()
        {
            if (rdoWindows.IsChecked.Value)
            {
                txtUsername.IsEnabled = false;
                txtPassword.IsEnabled = false;
            }
            else
            {
                txtUsername.IsEnabled = true;
                txtPassword.IsEnabled = true;
            }
        }

        private void rdoWindows_Checked(object sender, RoutedEventArgs e)
        {
            UpdateDisplay();
        }

        /// <summary>
        /// Connects to master and looks for Constants.DATABASE_NAME in sys.databases; only when it
        /// is absent does it create the database, run the table script, save the connection and
        /// report success. If the database already exists nothing is shown.
        /// </summary>
        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            string server = txtServer.Text;
            // A blank server name ends the method before any connection is attempted.
            if (string.IsNullOrWhiteSpace(server)) return;

            string conn = "Data Source={0};Initial Catalog={1};";
            string securityConn = GetSecurityConnection();

            string testConnectionString = string.Format(conn, server, Constants.DATABASE_MASTER);
            testConnectionString += securityConn;
            SqlConnection myConnection = null;
            SqlCommand myCommand = null;

            try
            {
                myConnection = new SqlConnection(testConnectionString);
                string cmdText = string.Format("select * from sys.databases where NAME= '{0}'", Constants.DATABASE_NAME);
                myCommand = new SqlCommand(cmdText, myConnection);
                myConnection.Open();
                SqlDataReader reader = myCommand.ExecuteReader();

                if (!reader.HasRows)
                {
                    // The open reader holds the first connection, so it is disposed and a fresh
                    // connection to master is opened for the CREATE and script commands.
                    myConnection.Dispose();
                    testConnectionString = conn;
                    testConnectionString = string.Format(testConnectionString, server, Constants.DATABASE_MASTER);
                    testConnectionString += securityConn;
                    myConnection = new SqlConnection(testConnectionString);
                    myConnection.Open();
                    cmdText = string.Format("CREATE database {0}", Constants.DATABASE_NAME);
                    myCommand = new SqlCommand(cmdText, myConnection);
                    myCommand.ExecuteNonQuery();

                    //CREATE ALL THE TABLES NOW
                    FileInfo dbcreation = new FileInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SQL\TaskFu.sql"));
                    // The script is read from the executable's folder. The whole file is sent as
                    // one command on the connection to master.
                    using (StreamReader scriptReader = dbcreation.OpenText()) { cmdText = scriptReader.ReadToEnd(); }
                    myCommand = new SqlCommand(cmdText, myConnection);
                    myCommand.ExecuteNonQuery();

                    testConnectionString = conn;
                    testConnectionString = string.Format(testConnectionString, server, Constants.DATABASE_NAME);
                    testConnectionString += securityConn;

                    string username = txtUsername.Text;
                    string password = txtPassword.Text;
                    bool isWindows = rdoWindows.IsChecked.Value;
                    // Saved only after the database and tables were created; a failure above jumps
                    // to the catch and leaves the config file untouched.
                    SaveConfigConnection(server, string.Empty, username, password, isWindows);
                    MessageBox.Show("Successfully Created Database");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
            finally
            {
                if(myConnection != null) myConnection.Dispose();
                if(myCommand != null) myCommand.Dispose();
            }
        }

        /// <summary>
        /// Returns the first semicolon-separated segment containing integrated or user, or an empty
        /// string. The match is case sensitive, so it suits the lowercased clauses from
        /// GetSecurityConnection: data source=x;integrated security=sspi; gives integrated
        /// security=sspi.
        /// </summary>
        string FindSecuritySection(string connstr)
        {
            string[] split = connstr.Split(';');
            foreach (string s in split)
            {
                if(s.Contains("integrated") || s.Contains("user"))
                {
                    return s;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Only opens a connection to master with the typed server and security to report whether
        /// it succeeds; nothing is saved.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            string server = txtServer.Text;
            if (string.IsNullOrWhiteSpace(server)) return;

            string conn = "Data Source={0};Initial Catalog={1};";
            string conn2 = conn;
            string userid = "User Id={0};Password={1};";
            string sspi = "Integrated Security=SSPI;";
            string security = string.Empty;

            conn2 = string.Format(conn2, server, Constants.DATABASE_MASTER);

            if (rdoWindows.IsChecked.Value)
            {
                security += sspi;
            }
            else
            {
                string username = txtUsername.Text;
                string password = txtPassword.Text;
                // With SQL login a blank user name or password ends the method silently, before
                // any connection attempt.
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password)) return;

                userid = string.Format(userid, username, password);
                security += userid;
            }

            conn2 += security;
            SqlConnection myConnection = null;
            SqlCommand myCommand = null;

            try
            {
                myConnection = new SqlConnection(conn2);
                myConnection.Open();
                MessageBox.Show("Connected Successfully.");
            }
            catch
            {
                MessageBox.Show("Could Not Connect.");
            }
            finally
            {
                if (myCommand != null) myCommand.Dispose();
                if (myConnection != null) myConnection.Dispose();
            }
        }

        /// <summary>
        /// Drops the scriptfooey database on the typed server using the same master connection and
        /// credential checks as the connection test.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            string server = txtServer.Text;
            if (string.IsNullOrWhiteSpace(server)) return;

            string conn = "Data Source={0};Initial Catalog={1};";
            string conn2 = conn;
            string userid = "User Id={0};Password={1};";
            string sspi = "Integrated Security=SSPI;";
            string security = string.Empty;

            conn2 = string.Format(conn2, server, Constants.DATABASE_MASTER);

            if (rdoWindows.IsChecked.Value)
            {
                security += sspi;
            }
            else
            {
                string username = txtUsername.Text;
                string password = txtPassword.Text;
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password)) return;

                userid = string.Format(userid, username, password);
                security += userid;
            }

            conn2 += security;
            SqlConnection myConnection = null;
            SqlCommand myCommand = null;
            string singleUserText;
            string dropText;
            try
            {
                myConnection = new SqlConnection(conn2);
                myConnection.Open();
                // The dropped database must not be the connection's current one, so the connection
                // is moved to master first.
                myConnection.ChangeDatabase(Constants.DATABASE_MASTER);
                // Single user mode with immediate rollback disconnects other sessions and rolls
                // back their open transactions, so the DROP that follows is not blocked by them.
                singleUserText = @"ALTER DATABASE scriptfooey
                    SET SINGLE_USER
                    WITH ROLLBACK IMMEDIATE";
                dropText = @"DROP DATABASE scriptfooey";
                myCommand = new SqlCommand(singleUserText,myConnection);
                myCommand.ExecuteNonQuery();

                myCommand = new SqlCommand(dropText, myConnection);
                myCommand.ExecuteNonQuery();
                MessageBox.Show("Successfully deleted database.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not delete database: " + ex);
            }
            finally
            {
                if (myCommand != null) myCommand.Dispose();
                if (myConnection != null) myConnection.Dispose();
            }
        }

        /// <summary>
        /// Uses the Windows Forms file dialog; any result other than OK leaves the path and
        /// controls unchanged.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            string path = dialog.FileName;
            txtConfigPath.Text = path;
            // Reloads the controls from the chosen file; a file without the ScriptFooeyEntities
            // entry throws here.
            UpdatePage(path);
        }
    }
}
