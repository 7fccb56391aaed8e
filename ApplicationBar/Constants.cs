/*
 * Holds shared string constants, namely two database names and two application identifiers, for
 * other code to reference.
 */
namespace ApplicationBar
{
    class Constants
    {
        public static readonly string DATABASE_NAME = "ScriptFooey";
        public static readonly string DATABASE_MASTER = "master";

        /// <summary>
        /// These are const, so callers embed their values at compile time, unlike the static
        /// readonly names above.
        /// </summary>
        public class Applications
        {
            public const string TASKFU = "TASKFU";
            public const string TRACKFU = "TRACKFU";
        }
    }
}
