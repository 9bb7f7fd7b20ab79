/*
 * Backs the About page. It sets the page title and a command that opens the project website in the
 * device browser.
 */
using System.Windows.Input;
using Plugin.Share;
using Calrara.App.Helpers;

namespace Calrara.App.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public AboutViewModel()
        {
            Title = "About";

            OpenWebCommand = new Command(() => CrossShare.Current.OpenBrowser("http://family-stories.example"));
        }

        public ICommand OpenWebCommand { get; }
    }
}
