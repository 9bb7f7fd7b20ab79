using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Models;
using Calrara.App.Services;

namespace Calrara.App.Presenters
{
	public class CameraHelpPresenter : Presenter<ICameraHelpView>, ICameraHelpPresenter
	{
        private const string TAG = "CALRARA CameraHelpPresenter";

        /// <summary>
        /// Page numbers used by PageDone; only the first page advances to another page.
        /// </summary>
        public const int FIRST_PAGE = 1;
        public const int SECOND_PAGE = 2;

        private ILog _log;

        /// <summary>
        /// Attach the view
        /// </summary>
        /// <returns></returns>
        public override async Task AttachViewAsync(ICameraHelpView view)
        {
            // Resolved on attach, so the log is unavailable before a view is attached.
            _log = App.Container.GetService<ILog>();
            try
            {
                await base.AttachViewAsync(view);

                // If the user checked "don't show me this again, check that value"
                string result = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("DontShowHelp");
                // Anything other than the exact string "true", including a missing value, shows
                // the help page.
                if ((result == null) || (!result.Equals("true")))
                    View?.ShowHelp(App.CameraHelpPage);
                else
                    View?.StartVideoIntent();
            }
            catch (Exception ex)
            {
                _log.Error(TAG, "Camera help attach error: " + ex.Message);
                // Attach failures show error resource 62 and do not fall through to the camera.
                View?.OnError((int)StringEnum.error_camera_attach);
            }
        }

        /// <summary>
        /// The user clicks the done button
        /// </summary>
        /// <returns></returns>
        public async Task HelpDone(bool dontShowHelpAgain)
        {
            // Check if we need to save this back to kv store
            if (dontShowHelpAgain)
                await KeyValueStoreFactory.EditGroup("CalraraPrefs").PutAsync("DontShowHelp", "true");

            // Open the camera app
            View?.StartVideoIntent();
        }


        /// <summary>
        /// The user viewed a page and clicked Done
        /// </summary>
        /// <returns></returns>
        public void PageDone(int page)
        {
            // Any page other than the first is treated as the last page and closes help.
            if(page == FIRST_PAGE)
            {
                // Display page 2
                App.CameraHelpPage = SECOND_PAGE;
                // The page is kept in App.CameraHelpPage, so reattaching shows help starting from
                // page 2.
                View?.ShowHelp(App.CameraHelpPage);
            }
            else
            {
                // Close the help view
                View?.HelpDone();
            }
        }
    }
}
