/*
 * Declares an internal class with no members, holding no state or behavior.
 */
namespace TaskFooey
{
    internal class TrackFu
    {
    }
}
