/*
 * Declares a story-edit presenter. Saving takes a model, a source path that defaults to null, and
 * a server-update flag that defaults to false; it also deletes by story id and cleans up a model.
 */
using System.Threading.Tasks;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface IStoryEditPresenter : IPresenter<IStoryEditView>
    {
        Task SaveAsync(StoryDetailsModel model, string sourcePath = null, bool shouldUpdateServer = false);
        Task DeleteStoryAsync(string storyId);
        Task CleanUp(StoryDetailsModel model);
    }
}
