/*
 * Checks the data model, built as the programs build it with new TaskFuEntities() over the test
 * config, against the SQL schema script read from disk. The script's CREATE TABLE blocks are
 * parsed into a map of table names to column names, and each query's generated SQL, got from
 * ToString without running it, is matched against that map. Other tests check the connection
 * entry, the password format against the column width, and the script's opening and default
 * categories.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AllaVel;
using Xunit;

/// <summary>
/// The data model as the programs build it, new TaskFuEntities() over their own config, checked
/// against the schema script the Settings pages run. No SQL Server is needed: queries are only
/// translated.
/// </summary>
public class TaskFuEntitiesTests
{
    /// <summary>
    /// Read once per test class; a missing file fails every test here.
    /// </summary>
    private static readonly string Script = File.ReadAllText(Path.Combine("SQL", "TaskFu.sql"));

    private static Dictionary<string, List<string>> SchemaTables()
    {
        // Each body runs lazily up to the first line starting with ");"; only lines opening with a
        // bracketed name count as columns, and a table created twice makes ToDictionary throw.
        return Regex.Matches(Script, @"CREATE TABLE \[dbo\]\.\[(\w+)\] \((.*?)\n\);", RegexOptions.Singleline)
            .ToDictionary(m => m.Groups[1].Value,
                          m => Regex.Matches(m.Groups[2].Value, @"^\s*\[(\w+)\]", RegexOptions.Multiline).Select(c => c.Groups[1].Value).ToList());
    }

    [Fact]
    public void EverySetReadsTablesAndColumnsTheScriptCreates()
    {
        var tables = SchemaTables();
        using (var db = new TaskFuEntities())
        {
            var queries = new object[] { db.Users, db.Metas, db.Tutorials, db.Projects, db.Categories, db.Tasks, db.TaskTimes };
            foreach (var query in queries)
            {
                // ToString on a set gives its translated SQL, with the root table aliased Extent1.
                string sql = query.ToString();
                string table = Regex.Match(sql, @"FROM \[dbo\]\.\[(\w+)\]").Groups[1].Value;
                Assert.True(tables.ContainsKey(table), table + " is not in the script");
                // Every column the set selects must be one the script creates for that table.
                foreach (Match column in Regex.Matches(sql, @"\[Extent1\]\.\[(\w+)\]"))
                {
                    Assert.Contains(column.Groups[1].Value, tables[table]);
                }
            }
        }
        // Besides each set finding its table, the script creates exactly seven tables.
        Assert.Equal(7, tables.Count);
    }

    [Fact]
    public void NavigationsJoinOnTheirKeys()
    {
        using (var db = new TaskFuEntities())
        {
            string byCategory = db.Tasks.Where(o => o.Category.Name == "Inbox" && o.ParentTask == null).ToString();
            Assert.Contains("[Extent1].[CategoryID] = [Extent2].[Id]", byCategory);

            string withOpenTasks = db.Projects.Where(o => o.Tasks.FirstOrDefault(x => x.IsComplete == false) != null).ToString();
            Assert.Contains("[Extent1].[Id] = [Extent2].[ProjectID]", withOpenTasks);

            string byProjectName = db.TaskTimes.Where(o => o.Task.Project.Name == "TaskFu").ToString();
            // Only the key column and the joined alias are matched for the two joins from TaskTime
            // through Task to Project.
            Assert.Contains("[TaskID] = [Extent2].[Id]", byProjectName);
            Assert.Contains("[ProjectID] = [Extent3].[Id]", byProjectName);
        }
    }

    [Fact]
    public void ConnectsToScriptFooeyOnSqlServerFromTheScriptFooeyEntitiesEntry()
    {
        var entry = ConfigurationManager.ConnectionStrings["ScriptFooeyEntities"];
        using (var db = new TaskFuEntities())
        {
            var connection = Assert.IsType<SqlConnection>(db.Database.Connection);
            // The entry can wrap the provider's connection string, so containment is checked, not
            // equality.
            Assert.Contains(connection.ConnectionString, entry.ConnectionString);
            var settings = new SqlConnectionStringBuilder(connection.ConnectionString);
            Assert.Equal("ScriptFooey", settings.InitialCatalog);
            Assert.True(settings.MultipleActiveResultSets);
        }
    }

    [Fact]
    public void PasswordsAreStoredAsSaltedHashesThatFitTheColumnAndMatchOnlyTheirPassword()
    {
        var user = new User { Password = User.HashPassword("secret") };
        Assert.NotEqual("secret", user.Password);
        Assert.NotEqual(user.Password, User.HashPassword("secret"));
        // With a 16-byte salt (24 base64 chars), ':' and a 32-byte hash (44 chars), a stored
        // password is 69 chars, so the script's first Password column must be at least that wide.
        int column = int.Parse(Regex.Match(Script, @"\[Password\] NVARCHAR\((\d+)\)").Groups[1].Value);
        Assert.True(user.Password.Length <= column);
        Assert.True(user.CheckPassword("secret"));
        Assert.False(user.CheckPassword("Secret"));
    }

    [Fact]
    public void ScriptStartsInScriptFooeyAndAddsTheDefaultCategoriesInboxFirst()
    {
        // Leading comment lines are removed before the USE statement is looked for.
        Assert.StartsWith("USE ScriptFooey;", Regex.Replace(Script, @"^(--.*\n)+", ""));
        Assert.DoesNotMatch(@"(?m)^\s*GO\s*$", Script);
        // Names come from the N'...' literals of the first Categories insert, in order.
        string values = Regex.Match(Script, @"INSERT INTO \[dbo\]\.\[Categories\] \(\[Name\]\) VALUES(.*?);", RegexOptions.Singleline).Groups[1].Value;
        var names = Regex.Matches(values, @"N'([^']*)'").Select(m => m.Groups[1].Value);
        Assert.Equal(new[] { "Inbox", "Immediate", "Five Minute", "Short", "Medium", "Long", "Outbox", "Deferred" }, names);
    }
}
