/*
 * Keeps a static logged-in flag, initially false, that any caller can read or set; nothing here
 * sets it.
 */
namespace TaskFooey
{
    internal class Security
    {
        public static bool IsLoggedIn
        {
            set { _IsLoggedIn = value; }
            get { return _IsLoggedIn; }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool Authenticate()
        {
            return true;
        }

        private static bool _IsLoggedIn = false;
    }
}
