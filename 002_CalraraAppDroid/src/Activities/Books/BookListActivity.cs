using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Snackbar;
using Calrara.App.Models;
using Calrara.App.Presenters;

namespace Calrara.App.Droid.Activities.Books
{
    /// <summary>
    /// The e-book library, started for a new e-book story: the server's books and those kept on
    /// the phone, by title. A row opens the book; a guest's account id is passed on.
    /// </summary>
    [Activity(Label = "Library")]
    public class BookListActivity : BaseActivity, IBookListView
    {
        /// <summary>
        /// This key carries the account id both into this screen and on to BookDetailActivity.
        /// </summary>
        public const string ARG_ACCOUNT_ID = "ARG_ACCOUNT_ID";

        private IBookListPresenter _bookListPresenter;
        private RecyclerView _recyclerView;
        private BookRecyclerViewAdapter _booksAdapter;
        private string _accountId;

        protected override int LayoutResource => Resource.Layout.activity_book_list;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _accountId = Intent.GetStringExtra(ARG_ACCOUNT_ID);
            _bookListPresenter = new BookListPresenter();
            _recyclerView = FindViewById<RecyclerView>(Resource.Id.recycler_view);
            _recyclerView.SetAdapter(_booksAdapter = new BookRecyclerViewAdapter());
        }

        /// <summary>
        /// Attaching fetches the titles, so they are read again on each return to the list.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            // Added here and removed in OnStop, so taps are handled only while the list is on
            // screen, and each start adds the handler once.
            _booksAdapter.ItemClick += BooksAdapter_ItemClick;
            // OnStart returns at this await, before the titles arrive.
            await _bookListPresenter.AttachViewAsync(this);
        }

        protected override void OnStop()
        {
            _bookListPresenter.DetachView();
            _booksAdapter.ItemClick -= BooksAdapter_ItemClick;
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            // The presenter is made once in OnCreate and only detached at each stop, so it is
            // disposed here, at the end of the activity.
            _bookListPresenter.Dispose();
            base.OnDestroy();
        }

        private void BooksAdapter_ItemClick(object sender, RecyclerClickEventArgs e)
        {
            var intent = new Intent(this, typeof(BookDetailActivity));
            // The detail screen gets the tapped book's resource path and the same account id,
            // which is null when the starting intent had none.
            intent.PutExtra(BookDetailActivity.ARG_RESOURCE_PATH, _booksAdapter.Books[e.Position].ResourcePath);
            intent.PutExtra(ARG_ACCOUNT_ID, _accountId);
            StartActivity(intent);
        }

        public void OnDataChanged(List<Book> response)
        {
            _booksAdapter.Books = response;
        }

        public void OnError(int messageId)
        {
            Snackbar.Make(_recyclerView, messageId, Snackbar.LengthLong).Show();
        }

        public void OnUnauthorized()
        {
            var loginIntent = new Intent(this, typeof(AuthActivity));
            // With ClearTop and SingleTop, an AuthActivity already in the back stack gets this
            // intent, and the screens above it are closed, instead of a new one being made.
            loginIntent.AddFlags(ActivityFlags.ClearTop);
            loginIntent.AddFlags(ActivityFlags.SingleTop);
            StartActivity(loginIntent);
            Finish();
        }
    }
}
