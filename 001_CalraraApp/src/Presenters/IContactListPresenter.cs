/*
 * Declares a contact-list presenter that asynchronously saves a list of Contact models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Calrara.App.Models;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface IContactListPresenter : IPresenter<IContactListView>
    {
        Task SaveAsync(List<Contact> contacts);
    }
}
