using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using Calrara.App.Droid.Activities.Stories;
using Calrara.App.Models;
using Calrara.App.Presenters;

namespace Calrara.App.Droid.Activities.Books
{
    /// <summary>
    /// One book of the library: its details, and download, or record a reading and delete once it
    /// is on the phone. A guest's account id is passed on to the new story.
    /// </summary>
    [Activity(Label = "Book")]
    public class BookDetailActivity : BaseActivity, IBookDetailView
    {
        /// <summary>
        /// Intent key for the book's resource path. OnRecord passes the path on to
        /// StoryEditActivity under the same text.
        /// </summary>
        public const string ARG_RESOURCE_PATH = "resource_path";

        private IBookDetailPresenter _bookDetailPresenter;
        private BookDetail _book;
        private string _resourcePath;
        private string _accountId;
        private TextView _titleText;
        private TextView _authorText;
        private TextView _publisherText;
        private TextView _descriptionText;
        private ProgressBar _progressBar;
        private TextView _progressText;
        private Button _downloadButton;
        private Button _recordButton;
        private Button _deleteButton;

        protected override int LayoutResource => Resource.Layout.activity_book_detail;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _resourcePath = Intent.GetStringExtra(ARG_RESOURCE_PATH);
            // Read under BookListActivity's key and passed on unchecked to StoryEditActivity under
            // that activity's own key.
            _accountId = Intent.GetStringExtra(BookListActivity.ARG_ACCOUNT_ID);
            // One presenter per activity instance, bound to this book's path. It lives until
            // OnDestroy disposes it.
            _bookDetailPresenter = new BookDetailPresenter(_resourcePath);

            _titleText = FindViewById<TextView>(Resource.Id.title);
            _authorText = FindViewById<TextView>(Resource.Id.author);
            _publisherText = FindViewById<TextView>(Resource.Id.publisher);
            _descriptionText = FindViewById<TextView>(Resource.Id.description);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.progress);
            _progressText = FindViewById<TextView>(Resource.Id.status);
            _downloadButton = FindViewById<Button>(Resource.Id.download_button);
            _recordButton = FindViewById<Button>(Resource.Id.record_button);
            _deleteButton = FindViewById<Button>(Resource.Id.delete_button);
        }

        /// <summary>
        /// Handlers are added before the view is attached, and OnStop removes each one. A stop and
        /// restart therefore never leaves two handlers on a button.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            _downloadButton.Click += DownloadButton_Click;
            _recordButton.Click += RecordButton_Click;
            _deleteButton.Click += DeleteButton_Click;
            await _bookDetailPresenter.AttachViewAsync(this);
        }

        protected override void OnStop()
        {
            _bookDetailPresenter.DetachView();
            _downloadButton.Click -= DownloadButton_Click;
            _recordButton.Click -= RecordButton_Click;
            _deleteButton.Click -= DeleteButton_Click;
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            _bookDetailPresenter.Dispose();
            base.OnDestroy();
        }

        private async void DownloadButton_Click(object sender, EventArgs e)
        {
            await _bookDetailPresenter.Download(_resourcePath);
        }

        private async void RecordButton_Click(object sender, EventArgs e)
        {
            await _bookDetailPresenter.Record(_resourcePath);
        }

        private async void DeleteButton_Click(object sender, EventArgs e)
        {
            await _bookDetailPresenter.Delete(_resourcePath);
        }

        /// <summary>
        /// Download is offered for a book not on the phone; record and delete for one that is.
        /// </summary>
        private void ShowActions(bool isInLocalStorage)
        {
            _downloadButton.Visibility = isInLocalStorage ? ViewStates.Gone : ViewStates.Visible;
            _recordButton.Visibility = isInLocalStorage ? ViewStates.Visible : ViewStates.Gone;
            _deleteButton.Visibility = isInLocalStorage ? ViewStates.Visible : ViewStates.Gone;
        }

        public void OnDataChanged(BookDetail book)
        {
            _book = book;
            _titleText.Text = book.Title;
            _authorText.Text = book.Author;
            _publisherText.Text = book.Publisher;
            _descriptionText.Text = book.Description;
            ShowActions(book.IsInLocalStorage);
        }

        /// <summary>
        /// Both overloads show a long Snackbar anchored on the title view.
        /// </summary>
        public void OnError(int messageId)
        {
            Snackbar.Make(_titleText, messageId, Snackbar.LengthLong).Show();
        }

        public void OnError(string message)
        {
            Snackbar.Make(_titleText, message, Snackbar.LengthLong).Show();
        }

        public void OnUnauthorized()
        {
            // ClearTop with SingleTop reuses an AuthActivity already in the task and closes the
            // activities above it. Finish also closes this one.
            var loginIntent = new Intent(this, typeof(AuthActivity));
            loginIntent.AddFlags(ActivityFlags.ClearTop);
            loginIntent.AddFlags(ActivityFlags.SingleTop);
            StartActivity(loginIntent);
            Finish();
        }

        /// <summary>
        /// The new story reads the book from the phone and keeps its resource path.
        /// </summary>
        public void OnRecord()
        {
            // _book is set by OnDataChanged. The record button only shows once data has arrived
            // with the book on the phone.
            var intent = new Intent(this, typeof(StoryEditActivity));
            intent.PutExtra("resource_path", _book.ResourcePath);
            intent.PutExtra("file_path", _book.client_path);
            intent.PutExtra(StoryEditActivity.ARG_ACCOUNT_ID, _accountId);
            StartActivity(intent);
        }

        /// <summary>
        /// The removed book's row is read again from the server, so that it can be downloaded anew.
        /// </summary>
        public async void OnDelete()
        {
            // The buttons switch to the download state at once, before the fetch returns fresh
            // data.
            ShowActions(false);
            await _bookDetailPresenter.FetchBookDetail(_resourcePath);
        }

        public void OnDownloading(bool isDownloading)
        {
            // Download stays disabled while one runs, so a second tap cannot start another.
            _downloadButton.Enabled = !isDownloading;
            _progressBar.Visibility = isDownloading ? ViewStates.Visible : ViewStates.Gone;
            _progressText.Visibility = isDownloading ? ViewStates.Visible : ViewStates.Gone;
        }

        public void OnProgressChanged(string progress, decimal progressPercent)
        {
            _progressText.Text = progress;
        }
    }
}
