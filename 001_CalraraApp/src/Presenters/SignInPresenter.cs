/*
 * Completes a sign-in from an access code and code verifier, then either finishes sign-in, reports
 * an error, or sends the user to account creation. On attach the code is exchanged for a token
 * response. When both access and bearer tokens are present, a local account is ensured and a
 * bearer token is fetched and stored. When only an access token comes back, the view receives the
 * token response and is sent to account creation. SaveAsync then creates the account with the
 * stored access token and fetches the bearer token. The _loading and _saving flags let the finally
 * blocks and DetachView hide only indicators that are shown.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public class SignInPresenter : Presenter<ISignInView>, ISignInPresenter
    {
        private const string TAG = "CALRARA " + nameof(SignInPresenter);
        /// <summary>
        /// The access code and verifier are fixed at construction and used once, during attach.
        /// </summary>
        private readonly string _accessCode;
        private readonly string _codeVerifier;
        private bool _loading;
        private bool _saving;

        public SignInPresenter(string accessCode, string codeVerifier)
        {
            _accessCode = accessCode;
            _codeVerifier = codeVerifier;
        }

        #region Events

        public override async Task AttachViewAsync(ISignInView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                var signInService = App.Container.GetService<SignInService>();
                var accountService = App.Container.GetService<AccountService>();

                View.OnLoading(_loading = true);

                // These two flags choose one outcome after loading ends: hasAccount completes
                // sign-in, error shows the sign-in error, and neither sends the user to account
                // creation.
                var error = false;
                var hasAccount = false;

                var tokenResponse = await signInService.GetAndStoreAccessTokenAsync(_accessCode, _codeVerifier);

                // An empty access token is an error, as a missing account is.
                if (!String.IsNullOrWhiteSpace(tokenResponse.access_token))
                {
                    // Example: an access token with a blank bearer token sets neither flag, so the
                    // view gets the token response and then OnCreateAccount.
                    if (!String.IsNullOrWhiteSpace(tokenResponse.bearer_token))
                    {
                        var accountModel = await accountService.EnsureLocalAccountAsync(tokenResponse.idme_uuid, tokenResponse.bearer_token);
                        if (null != accountModel)
                        {
                            // If the bearer token is not saved, hasAccount stays false and the
                            // user is sent to an error, not to account creation.
                            var tokenSaved = await signInService.GetAndStoreBearerTokenAsync(tokenResponse.access_token);
                            if (null != tokenSaved)
                            {
                                hasAccount = true;
                                _loading = false;
                            }
                            else
                            {
                                error = true;
                            }
                        }
                        else
                        {
                            error = true;
                        }
                    }
                    else
                    {
                        View?.OnDataLoaded(tokenResponse);
                    }
                }
                else
                {
                    error = true;
                }

                // The indicator is hidden before the outcome callback, and with _loading now false
                // the finally block skips its own hide.
                View?.OnLoading(_loading = false);

                if (hasAccount)
                {
                    View?.OnSignInComplete();
                }
                else if (error)
                {
                    View?.OnError((int)StringEnum.error_sign_in, "Account wasn't found.");
                }
                else
                {
                    View?.OnCreateAccount();
                }
            }
            catch (Exception ex)
            {
                // An exception skips the outcome branch; the sign-in error carries the exception
                // message, and the finally block hides the indicator if _loading is still true.
                View?.OnError((int)StringEnum.error_sign_in, ex.Message);
            }
            finally
            {
                if (_loading)
                {
                    View?.OnLoading(_loading = false);
                }
            }
        }

        public override void DetachView()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(SignInPresenter));
            }

            if (View != null)
            {
                if (_saving)
                {
                    View.OnSaving(false);
                }

                if (_loading)
                {
                    View.OnLoading(false);
                }
            }

            _saving = false;
            _loading = false;

            base.DetachView();
        }

        #endregion

        #region Action methods

        public async Task SaveAsync(AccountCreateModel model)
        {
            try
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(nameof(SignInPresenter));
                }

                // A save already in progress makes further calls return without touching the view.
                if (_saving)
                {
                    return;
                }

                View.OnSaving(_saving = true);

                var accountService = App.Container.GetService<AccountService>();
                var signInService = App.Container.GetService<SignInService>();
                // The access token is read back from the "CalraraPrefs" store, not kept from the
                // attach step.
                var accessToken = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("AccessToken");

                model.access_token = accessToken;

                // CreateAccountAsync returns a pair; a null account with its error message is
                // treated as failure below.
                var (accountModel, errorMessage) = await accountService.CreateAccountAsync(model);

                // The bearer token is fetched whether or not account creation succeeded, and its
                // result is not checked.
                await signInService.GetAndStoreBearerTokenAsync(accessToken);


                View?.OnSaving(_saving = false);

                if (null != accountModel)
                {
                    View?.OnSignInComplete();
                }
                else
                {
                    View?.OnError((int)StringEnum.error_cant_create_account, errorMessage);
                }
            }
            catch (Exception)
            {
                // Any exception gives the account-creation error with an empty message, so the
                // exception's text is not passed on.
                View?.OnError((int)StringEnum.error_cant_create_account, "");
            }
            finally
            {
                if (_saving)
                {
                    View?.OnSaving(_saving = false);
                }
            }
        }

        #endregion
    }
}
