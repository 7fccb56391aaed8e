/*
 * Holds the program's shared strings: a version, labels for missing projects and waiting tasks,
 * database names, the wiki heading markers for categories, projects and tasks, default category
 * names, and help texts.
 */
using System;

namespace TrackFu
{
    class Constants
    {
        /// <summary>
        /// Being const, this value is copied into any assembly that uses it at compile time, while
        /// the static readonly fields below are read at run time.
        /// </summary>
        public const String VERSION = "1.0.0.1";
        public static readonly String NoProject = "No Project";
        public static readonly String NotRecorded = "Not Recorded";
        /// <summary>
        /// The trailing space is part of the value, so any comparison against it must keep it.
        /// </summary>
        public static readonly String WaitingOnYouTasks = "Tasks Waiting On YOU ";
        public static readonly String DATABASE_NAME = "ScriptFooey";
        public static readonly String DATABASE_MASTER = "master";

        /// <summary>
        /// Each shorter marker is a prefix of the longer ones, so a line must be tested against the
        /// four-sign marker first, or a category would also match project and task.
        /// </summary>
        public class WikiMarkup
        {
            public static readonly String Category = "====";
            public static readonly String Project = "===";
            public static readonly String Task = "==";
            public static readonly String NewSection = "----";
        }

        public class CategoryTemplates
        {
            public class Default
            {
                public static readonly String Inbox = "Inbox";
                public static readonly String Immediate = "Immediate";
                public static readonly String FiveMinute = "Five Minute";
                public static readonly String Short = "Short";
                public static readonly String Medium = "Medium";
                public static readonly String Long = "Long";
                public static readonly String Outbox = "Outbox";
                public static readonly String Deferred = "Deferred";

            }


        }

        public class HelpTexts
        {
            public static readonly String NO_TASKS =
                "Welcome! You appear to have no tasks just yet, please press the 'Edit Tasks' button to get started!";

            /// <summary>
            /// The verbatim string keeps its line breaks, so the example lines show the same
            /// markers as WikiMarkup.
            /// </summary>
            public static readonly String WIKI_DESCRIPTION =
                @"TaskFu is based on a wiki editing format. This is to allow you to create and edit tasks in a manner that flows more naturally and will feel more comfortable using.

Use the buttons in the 'Wiki Markup' section to the right to help you get started. Here is an example: 
====Inbox
===TaskFu
==This is a task
==This is another task


As you can see, ==== denotes a Category, === a project, and == a task. This syntax allows you to quickly and easily add or make changes to your tasks.

When finished editing tasks, press the 'Normal View' button to save and view your changes.";
        }
    }
}
