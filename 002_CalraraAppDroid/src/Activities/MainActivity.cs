using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Tabs;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Droid.Activities.Stories;
using Calrara.App.Services;

namespace Calrara.App.Droid.Activities
{
    /// <summary>
    /// Home after sign-in: the tabs of the shared stories, the spotlight stories and my stories
    /// waiting to upload, with sign-out and, for a facilitator or administrator, guest mode.
    /// </summary>
    [Activity(Label = "@string/app_name")]
    public class MainActivity : BaseActivity
    {
        private ViewPager _pager;
        private TabsAdapter _tabsAdapter;
        private StoryUploadFragment _storyUploadFragment;
        private FloatingActionButton _fab;
        private Button _uploadAllButton;
        private Button _signOutButton;
        private Switch _guestModeSwitch;
        private IKeyValueStore _keyValueStore;

        protected override int LayoutResource => Resource.Layout.activity_main;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The same group holds the guest-mode choice, which is read below and written when the
            // switch changes.
            _keyValueStore = KeyValueStoreFactory.EditGroup(AppConstants.PREFS_NAME);

            // Kept so that ShowTabActions can find this tab by reference and the buttons can reach
            // it.
            _storyUploadFragment = StoryUploadFragment.NewInstance();
            // Titles are taken by tab position, so main_tabs needs an entry for each of the three
            // fragments, in this order.
            _tabsAdapter = new TabsAdapter(SupportFragmentManager,
                new Fragment[] { StoryListFragment.NewInstance(), SpotlightStoryListFragment.NewInstance(), _storyUploadFragment },
                Resources.GetStringArray(Resource.Array.main_tabs));

            _pager = FindViewById<ViewPager>(Resource.Id.pager);
            _pager.Adapter = _tabsAdapter;
            FindViewById<TabLayout>(Resource.Id.tabs).SetupWithViewPager(_pager);

            _fab = FindViewById<FloatingActionButton>(Resource.Id.fab);
            _uploadAllButton = FindViewById<Button>(Resource.Id.upload_all_button);
            _signOutButton = FindViewById<Button>(Resource.Id.signout_button);
            _guestModeSwitch = FindViewById<Switch>(Resource.Id.guest_mode_switch);

            // Guest mode is offered to facilitators and administrators only, and their last
            // choice is kept across starts.
            var isFacilitatorOrAdmin = App.Container.GetService<SignInService>().IsFacilitatorOrAdmin();
            _guestModeSwitch.Visibility = isFacilitatorOrAdmin ? ViewStates.Visible : ViewStates.Gone;
            // The choice is stored as bool.TrueString ("True"). A stored "True" still gives no
            // guest mode to a user who is neither facilitator nor administrator.
            App.isGuestMode = isFacilitatorOrAdmin && _keyValueStore.Get(AppConstants.IS_GUEST_MODE_KEY) == bool.TrueString;
            // Set before OnStart adds the CheckedChange handler, so restoring the switch does not
            // write the preference again.
            _guestModeSwitch.Checked = App.isGuestMode;

            // ViewPager raises no PageSelected for the page shown first, so the actions for tab 0
            // are set here.
            ShowTabActions(0);
        }

        protected override void OnStart()
        {
            base.OnStart();

            SetToolbarColor(App.isGuestMode);

            // Each handler added here is removed in OnStop. A handler left attached would run
            // twice after the next start.
            _pager.PageSelected += Pager_PageSelected;
            _fab.Click += Fab_Click;
            _uploadAllButton.Click += UploadAllButton_Click;
            _signOutButton.Click += SignOutButton_Click;
            _guestModeSwitch.CheckedChange += GuestModeSwitch_CheckedChange;
        }

        protected override void OnStop()
        {
            _pager.PageSelected -= Pager_PageSelected;
            _fab.Click -= Fab_Click;
            _uploadAllButton.Click -= UploadAllButton_Click;
            _signOutButton.Click -= SignOutButton_Click;
            _guestModeSwitch.CheckedChange -= GuestModeSwitch_CheckedChange;

            base.OnStop();
        }

        private void Pager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            ShowTabActions(e.Position);
            (_tabsAdapter.GetItem(e.Position) as IFragmentVisible)?.BecameVisible();
        }

        /// <summary>
        /// The new-story and upload-all actions belong to the tab of my stories.
        /// </summary>
        private void ShowTabActions(int position)
        {
            // A reference comparison. It holds because TabsAdapter returns the same instances it
            // was given.
            var visibility = _tabsAdapter.GetItem(position) == _storyUploadFragment ? ViewStates.Visible : ViewStates.Gone;
            _fab.Visibility = visibility;
            _uploadAllButton.Visibility = visibility;
        }

        private void Fab_Click(object sender, EventArgs e)
        {
            _storyUploadFragment.OnActionButtonClick();
        }

        private void UploadAllButton_Click(object sender, EventArgs e)
        {
            _storyUploadFragment.OnUploadAllButtonClick();
        }

        private void GuestModeSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            App.isGuestMode = e.IsChecked;
            // Written as "True" or "False", the form that OnCreate reads back.
            _keyValueStore.Put(AppConstants.IS_GUEST_MODE_KEY, e.IsChecked.ToString());
            SetToolbarColor(App.isGuestMode);
        }

        /// <summary>
        /// Signing out forgets the tokens and drops the local database, then returns to sign-in.
        /// </summary>
        private void SignOutButton_Click(object sender, EventArgs e)
        {
            var dialog = new AlertDialog.Builder(this).Create();
            dialog.SetTitle(GetString(Resource.String.signout_dialog_title));
            dialog.SetMessage(GetString(Resource.String.signout_dialog_message));
            dialog.SetButton(GetString(Resource.String.signout_ok_text), (c, ev) =>
            {
                App.Container.GetService<SignInService>().SignOut();
                App.Container.GetService<AccountService>().Reset();

                var intent = new Intent(this, typeof(AuthActivity));
                // As in BookListActivity, an AuthActivity already in the back stack is reused and
                // the screens above it are closed.
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.SingleTop);
                StartActivity(intent);
                Finish();
            });
            // An empty handler still shows the button, and the dialog closes after any button.
            dialog.SetButton2(GetString(Resource.String.signout_cancel_text), (c, ev) => { });
            dialog.Show();
        }

        /// <summary>
        /// Holds the three tab fragments for the whole life of the screen.
        /// </summary>
        private class TabsAdapter : FragmentStatePagerAdapter
        {
            private readonly Fragment[] _fragments;
            private readonly string[] _titles;

            public TabsAdapter(FragmentManager fm, Fragment[] fragments, string[] titles) : base(fm)
            {
                _fragments = fragments;
                _titles = titles;
            }

            public override int Count => _fragments.Length;

            /// <summary>
            /// Always the instance passed in, never a new one. ShowTabActions and
            /// Pager_PageSelected depend on that.
            /// </summary>
            public override Fragment GetItem(int position) => _fragments[position];

            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position) => new Java.Lang.String(_titles[position]);
        }
    }
}
