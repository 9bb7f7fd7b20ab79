/*
 * Callbacks for a story edit screen: errors as a numeric message id plus detail text, loading and
 * saving flags, the loaded story with its video frames, and save completion.
 */
using Calrara.Sdk.Models.V1;
using Calrara.App.Models;
using System.Collections.Generic;

namespace Calrara.App.Presenters
{
    public interface IStoryEditView : IView
    {
        void OnError(int messageId, string messageDetail);
        void OnLoading(bool loading);
        void OnSaving(bool saving);
        void OnDataLoaded(StoryDetailsModel story, List<VideoFrame> videoFrames);
        void OnSaveComplete(bool isNewStory);
    }
}
