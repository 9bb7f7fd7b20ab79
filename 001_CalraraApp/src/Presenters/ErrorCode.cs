/*
 * Gives presenters named int constants, each cast from a StringEnum member, so a failure case
 * reads by name where it is raised while the int still selects its message.
 */
using Calrara.App.Services;

namespace Calrara.App.Presenters
{
    /// <summary>
    /// Error ids passed to the views' OnError, as StringEnum ids of the message shown.
    /// </summary>
    public static class ErrorCode
    {
        /// <summary>
        /// The cast is needed because a const int cannot take an enum value without one.
        /// </summary>
        public const int UnableToLoadStory = (int)StringEnum.story_edit_load_error;
        public const int UnableToSaveStory = (int)StringEnum.error_cant_create_story;
        public const int UnableToLoadStories = (int)StringEnum.story_list_load_error;
        public const int UnableToDownloadStory = (int)StringEnum.story_video_load_error;
        public const int UnableToDeleteStory = (int)StringEnum.story_delete_error;
        public const int UnableToLoadStoryUpload = (int)StringEnum.story_detail_load_error;
        public const int UnableToLoadStoryGuest = (int)StringEnum.error_guest_contact_attach;
        public const int UnableToSaveStoryGuest = (int)StringEnum.error_cant_create_guest_contact;
    }
}
