/*
 * Holds the meta key and the lowercase true/false strings for tutorial status.
 */
namespace AllaVel
{
    public class Constants
    {
        public static readonly string TUTORIAL_STATUS = "tutorial";
        public static readonly string TRUE = "true";
        public static readonly string FALSE = "false";

    }
}
