/*
 * Exposes commands for the stories list through the inherited DataStore. Loading clears and
 * refills the observable collection, and IsBusy guards it so overlapping loads are skipped. Load
 * failures are logged instead of thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

using Calrara.App.Models;
using Calrara.App.Helpers;
using Calrara.App.Services;

namespace Calrara.App.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ObservableCollection<Item> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command AddItemCommand { get; set; }

        public ItemsViewModel()
        {
            Title = "Stories";
            Items = new ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            AddItemCommand = new Command<Item>(async (item) => await AddItem(item));
        }

        async Task ExecuteLoadItemsCommand()
        {
            // A load already in progress makes later calls return at once instead of filling the
            // list twice.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The list is cleared before the fetch, so a failed fetch leaves it empty rather
                // than stale.
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                App.Container.GetService<ILog>().Error("CALRARA ItemsViewModel", "Error loading items: " + ex.Message);
            }
            finally
            {
                // Resetting IsBusy in finally keeps a failed load from blocking every later one.
                IsBusy = false;
            }
        }

        async Task AddItem(Item item)
        {
            // The item appears in the list before the store call finishes. If AddItemAsync throws,
            // the item stays in Items anyway.
            Items.Add(item);
            await DataStore.AddItemAsync(item);
        }
    }
}
