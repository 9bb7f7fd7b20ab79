using Android.App;

namespace Calrara.App.Droid.Activities.Books
{
    /// <summary>
    /// The e-book library screen, started for a new e-book story. Its list belongs to the
    /// library job and is not written here.
    /// </summary>
    [Activity(Label = "Library")]
    public class BookListActivity : BaseActivity
    {
        protected override int LayoutResource => Resource.Layout.activity_book_list;
    }
}
