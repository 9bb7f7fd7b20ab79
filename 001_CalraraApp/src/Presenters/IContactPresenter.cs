/*
 * Declares a presenter that asynchronously saves a single app-model Contact.
 */
using System.Threading.Tasks;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface IContactPresenter : IPresenter<IContactView>
    {
        Task SaveAsync(Models.Contact contact);
    }
}
