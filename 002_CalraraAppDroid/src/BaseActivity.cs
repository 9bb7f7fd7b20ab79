using Android.OS;
using AndroidX.AppCompat.App;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Calrara.App.Droid
{
    /// <summary>
    /// Sets the subclass's layout as the content view and its toolbar as the action bar, so every
    /// layout of a subclass holds a toolbar.
    /// </summary>
    public abstract class BaseActivity : AppCompatActivity
    {
        protected abstract int LayoutResource { get; }

        protected Toolbar Toolbar { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(LayoutResource);

            Toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(Toolbar);
        }

        /// <summary>
        /// Guest mode paints the toolbar in its own colour, so the facilitator sees whose story
        /// is being made.
        /// </summary>
        protected void SetToolbarColor(bool isGuestMode)
        {
            Toolbar?.SetBackgroundResource(isGuestMode ? Resource.Color.colorGuestMode : Resource.Color.colorPrimary);
        }
    }
}
