/*
 * Gathers shared string values in nested static classes: wiki markers that tag a line as category,
 * project or task, the default category names, help text, and names for a database, a tutorial
 * status key and boolean text. Every member is static, so callers read them through the nested
 * class path without creating instances.
 */
namespace TaskFooey
{
    internal class Constants
    {
        public class WikiMarkup
        {
            /// <summary>
            /// The markers differ only in length, and each shorter one is a prefix of the longer,
            /// so a line starting with "====" also starts with "===" and "=="; testing the longest
            /// marker first is what tells them apart.
            /// </summary>
            public static readonly string Category = "====";
            public static readonly string Project = "===";
            public static readonly string Task = "==";
            public static readonly string NewSection = "----";
        }

        public class CategoryTemplates
        {
            /// <summary>
            /// The eight names of the default category set, from Inbox through Deferred.
            /// </summary>
            public class Default
            {
                public static readonly string Inbox = "Inbox";
                public static readonly string Immediate = "Immediate";
                public static readonly string FiveMinute = "Five Minute";
                public static readonly string Short = "Short";
                public static readonly string Medium = "Medium";
                public static readonly string Long = "Long";
                public static readonly string Outbox = "Outbox";
                public static readonly string Deferred = "Deferred";
            }
        }

        public class HelpTexts
        {
            /// <summary>
            /// The example and the marker explanation restate the WikiMarkup values literally, so
            /// changing a marker there leaves this text describing the old syntax.
            /// </summary>
            public static readonly string WIKI_DESCRIPTION = "TaskFu is based on a wiki editing format. This is to allow you to create and edit tasks in a manner that flows more naturally and will feel more comfortable using.\r\n" +
                "\r\n" +
                "Use the buttons in the 'Wiki Markup' section to the right to help you get started. Here is an example: \r\n" +
                "====Inbox\r\n" +
                "===TaskFu\r\n" +
                "==This is a task\r\n" +
                "==This is another task\r\n" +
                "\r\n" +
                "\r\n" +
                "As you can see, ==== denotes a Category, === a project, and == a task. This syntax allows you to quickly and easily add or make changes to your tasks.\r\n" +
                "\r\n" +
                "When finished editing tasks, press the 'Normal View' button to save and view your changes.";

            public static readonly string NO_TASKS = "Welcome! You appear to have no tasks just yet, please press the 'Edit Tasks' button to get started!";
        }

        public static readonly string NoProject = "No Project";
        public static readonly string WaitingOnYouTasks = "Tasks Waiting On YOU ";
        public static readonly string DATABASE_NAME = "ScriptFooey";
        public static readonly string DATABASE_MASTER = "master";
        public static readonly string TUTORIAL_STATUS = "tutorial";
        /// <summary>
        /// Boolean values as text, for settings stored as strings, such as the tutorial status key.
        /// </summary>
        public static readonly string TRUE = "true";
        public static readonly string FALSE = "false";
        public const string VERSION = "1.0.0.1";
    }
}
