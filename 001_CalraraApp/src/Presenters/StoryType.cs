/*
 * Two story kinds; because no values are given, Physical is 0 and Electronic is 1.
 */
namespace Calrara.App.Presenters
{
    public enum StoryType
    {
        Physical,
        Electronic
    }
}
