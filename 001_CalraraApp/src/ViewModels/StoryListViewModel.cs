/*
 * Holds an observable list of story models, created empty, so a bound view sees stories as they
 * are added.
 */
namespace Calrara.App.ViewModels
{
    using System.Collections.ObjectModel;
    using Sdk.Models.V1;

    public class StoryListViewModel : NotifyPropertyChanged
    {
        public ObservableCollection<StoryModel> Stories { get; set; }

        public StoryListViewModel()
        {
            Stories = new ObservableCollection<StoryModel>();
        }
    }
}
