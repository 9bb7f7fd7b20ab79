using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Models;
using Calrara.App.Services;

namespace Calrara.App.ViewModels
{
    /// <summary>
    /// DataStore is resolved from App.Container on every read, not cached, and is null when no
    /// IDataStore&lt;Item&gt; is registered.
    /// </summary>
    public class BaseViewModel : NotifyPropertyChanged
    {
        private string _title;
        private bool _isBusy;

        /// <summary>
        /// The item store registered in App's container.
        /// </summary>
        public IDataStore<Item> DataStore => App.Container.GetService<IDataStore<Item>>();

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }
    }
}
