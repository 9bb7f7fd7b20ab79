/*
 * Declares a sign-in presenter that asynchronously saves an AccountCreateModel.
 */
using System.Threading.Tasks;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface ISignInPresenter : IPresenter<ISignInView>
    {
        Task SaveAsync(AccountCreateModel model);
    }
}
