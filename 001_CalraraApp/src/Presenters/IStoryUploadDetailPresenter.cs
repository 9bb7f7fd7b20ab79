/*
 * Ties the story upload detail presenter to its view type, adding no members.
 */
namespace Calrara.App.Presenters
{
    public interface IStoryUploadDetailPresenter : IPresenter<IStoryUploadDetailView>
    {
    }
}
