/*
 * Declares sign-in view callbacks: errors, loading and saving flags, a received access-token
 * response, sign-in completion, and account creation.
 */
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public interface ISignInView : IView
    {
        void OnError(int messageId, string messageDetail);
        void OnLoading(bool loading);
        void OnSaving(bool saving);
        void OnDataLoaded(AccessTokenResponseModel tokenResponse);
        void OnSignInComplete();
        void OnCreateAccount();
    }
}
