/*
 * Holds one item for a detail page, with the title taken from the item's text. Without an item,
 * both stay unset.
 */
using Calrara.App.Models;

namespace Calrara.App.ViewModels
{
    public class ItemDetailViewModel : BaseViewModel
    {
        public Item Item { get; set; }
        public ItemDetailViewModel(Item item = null)
        {
            if (item != null)
            {
                Title = item.Text;
                Item = item;
            }
        }
    }
}
