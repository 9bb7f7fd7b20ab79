/*
 * Presenter contract for a guest contact screen: it saves a guest asynchronously and accepts
 * contacts as they are added.
 */
using Calrara.App.Models;
using System;
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public interface IStoryGuestContactPresenter : IPresenter<IStoryGuestContactView>, IDisposable
    {
        Task SaveAsync(Guest guest);
        void ContactAdded(Contact contact);
    }
}
