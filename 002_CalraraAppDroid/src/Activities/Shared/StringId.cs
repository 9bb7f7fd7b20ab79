using Calrara.App.Services;

namespace Calrara.App.Droid.Activities.Shared
{
    /// <summary>
    /// StringEnum ids of the story screen's texts, for IStringResolver.
    /// </summary>
    public static class StringId
    {
        public const int TitleStoryAdd = (int)StringEnum.title_story_new;
        public const int ButtonEditContacts = (int)StringEnum.add_contacts;
    }
}
