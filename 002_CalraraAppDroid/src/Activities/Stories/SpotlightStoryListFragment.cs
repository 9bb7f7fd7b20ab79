/*
 * A StoryListFragment subclass that only adds a factory method, which gives each new instance an
 * empty arguments bundle instead of none.
 */
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Models;
using Calrara.App.Presenters;
using Calrara.App.Services;

namespace Calrara.App.Droid.Activities.Stories
{
    public class SpotlightStoryListFragment : StoryListFragment
    {
        public static SpotlightStoryListFragment NewInstance()
        {
            var fragment = new SpotlightStoryListFragment {Arguments = new Bundle()};
            return fragment;
        }
    }
}
