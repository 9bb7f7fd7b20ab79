/*
 * Runs the screen where a story is created or edited: its title, description, frame watermark,
 * cover image and video. OnCreate reads the intent extras (story id, account id, upload flag,
 * content file path, default title and description), builds the presenter and, for a new story
 * built from a content file, saves that file's cover as temporary media. OnStart wires the
 * handlers and attaches this view to the presenter, whose IStoryEditView side is OnLoading,
 * OnDataLoaded, OnSaving, OnSaveComplete and OnError. OnStop detaches the view and unwires the
 * handlers. Before opening the camera, picker, contacts or video edit screens, the typed values
 * are copied into App.EditStoryDetailModel. The App changed flag and any temporary media files
 * decide whether leaving asks the user to confirm.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.Core.Widget;
using AndroidX.LocalBroadcastManager.Content;
using Google.Android.Material.TextField;
using Microsoft.Extensions.DependencyInjection;
using Plugin.CurrentActivity;
using Calrara.App.Droid.Activities.Shared;
using Calrara.App.Models;
using Calrara.App.Presenters;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Droid.Activities.Stories
{
    [Activity(Label = "@string/title_story_edit", ParentActivity = typeof(MainActivity), ConfigurationChanges = Android.Content.PM.ConfigChanges.Locale)]
    public class StoryEditActivity : BaseActivity, IStoryEditView
    {
        /// <summary>
        /// Intent extra keys read in OnCreate; ARG_ITEM_ID is also passed on to the contacts,
        /// camera and video edit screens so they act on the same story.
        /// </summary>
        public const string ARG_ITEM_ID = "item_id";
        public const string ARG_ACCOUNT_ID = "account_id";
        public const string ARG_HAS_BEEN_UPLOADED = "has_been_uploaded";

        /// <summary>
        /// Resolved once in OnCreate from the app container; OnError uses it to turn a message id
        /// into dialog text.
        /// </summary>
        IStringResolver _stringResolver;
        private NestedScrollView _storyEditView;
        private ProgressBar _progressBar;
        private CardView _cardView;
        private TextInputLayout _titleInputLayout;
        private TextInputLayout _descriptionInputLayout;
        private EditText _titleEditText;
        private EditText _descriptionEditText;
        private ImageView _coverImage;
        private ImageView _videoImage;
        private Button _saveButton;
        private Button _cameraButton;
        private Button _videoButton;
        private Button _videoEditButton;
        private Button _pickVideoButton;
        private Button _pickImageButton;
        private Button _editContactsButton;
        private Button _deleteStoryButton;
        private TextView _captureBookText;
        private TextView _recordVideoText;
        private TextView _editFrameLabel;
        private Spinner _frameWatermarkEditSpinner;
        /// <summary>
        /// The frame_watermark value of the chosen spinner entry; set by OnDataLoaded and by
        /// spinner selection, and copied into the model on save or before leaving the screen.
        /// </summary>
        private string _frameWatermarkSelectedValue;
        private List<KeyValuePair<string, string>> _frameWatermarkOptions;
        /// <summary>
        /// Kept in the same order as the spinner adapter built in OnDataLoaded, so spinner position
        /// N is _videoFrames[N].
        /// </summary>
        private List<VideoFrame> _videoFrames;
        private IStoryEditPresenter _storyEditPresenter;
        /// <summary>
        /// Starts as an empty model and is replaced by the presenter's story in OnDataLoaded;
        /// SaveButton_Click checks its shares, and the same instance is handed to
        /// App.EditStoryDetailModel.
        /// </summary>
        private StoryDetailsModel _storyModel;
        /// <summary>
        /// Null or blank means a new story: the title and contacts button text change, and only
        /// then is a cover pulled from a content file.
        /// </summary>
        private string _storyId;
        private string _accountId;
        /// <summary>
        /// Taken from the "resource_path" extra and passed unchanged to SaveAsync.
        /// </summary>
        private string _contentResourcePath;
        /// <summary>
        /// Taken from the "file_path" extra; a non-blank value means the story starts from an
        /// external content file.
        /// </summary>
        private string _contentFilePath;
        /// <summary>
        /// When true, the delete button stays visible and OnDataLoaded hides every capture, pick
        /// and frame control.
        /// </summary>
        private bool _hasBeenUploaded;
        /// <summary>
        /// Defaults from the launching screen, used only when the loaded story's title or
        /// description is blank.
        /// </summary>
        private string _titleFromParent;
        private string _descriptionFromParent;

        protected override int LayoutResource => Resource.Layout.activity_story_edit;

        /// <summary>
        /// True for any non-blank file path; null, "" or " " all give false.
        /// </summary>
        private bool _hasContentSource
        {
            get
            {
                return !String.IsNullOrWhiteSpace(_contentFilePath);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _stringResolver = App.Container.GetService<IStringResolver>();
            _storyEditView = FindViewById<NestedScrollView>(Resource.Id.story_edit_view);
            _progressBar = FindViewById<ProgressBar>(Resource.Id.processing_data);
            _cardView = FindViewById<CardView>(Resource.Id.card_view);
            _titleInputLayout = FindViewById<TextInputLayout>(Resource.Id.title_edit_text_layout);
            _descriptionInputLayout = FindViewById<TextInputLayout>(Resource.Id.description_edit_text_layout);
            _frameWatermarkEditSpinner = FindViewById<Spinner>(Resource.Id.frame_watermark_edit_spinner);
            _titleEditText = FindViewById<EditText>(Resource.Id.title_edit_text);
            _descriptionEditText = FindViewById<EditText>(Resource.Id.description_edit_text);
            _saveButton = FindViewById<Button>(Resource.Id.save_button);
            _cameraButton = FindViewById<Button>(Resource.Id.camera_button);
            _coverImage = FindViewById<ImageView>(Resource.Id.cover_image);
            _videoButton = FindViewById<Button>(Resource.Id.video_button);
            _videoImage = FindViewById<ImageView>(Resource.Id.video_image);
            _videoEditButton = FindViewById<Button>(Resource.Id.video_edit_button);
            _pickVideoButton = FindViewById<Button>(Resource.Id.pick_video_button);
            _pickImageButton = FindViewById<Button>(Resource.Id.pick_image_button);
            _editContactsButton = FindViewById<Button>(Resource.Id.edit_contacts_button);
            _deleteStoryButton = FindViewById<Button>(Resource.Id.delete_story_button);
            _captureBookText = FindViewById<TextView>(Resource.Id.capture_book_text);
            // Both prompts start hidden; OnDataLoaded shows them only when no cover or video
            // bitmap is found.
            _captureBookText.Visibility = ViewStates.Invisible;
            _recordVideoText = FindViewById<TextView>(Resource.Id.record_video_text);
            _recordVideoText.Visibility = ViewStates.Invisible;
            _editFrameLabel = FindViewById<TextView>(Resource.Id.edit_frame_label);
            // An empty model and frame list, so handlers that run before OnDataLoaded do not meet
            // null fields.
            _storyModel = new StoryDetailsModel();
            _videoFrames = new List<VideoFrame>();

            _storyId = Intent.GetStringExtra(ARG_ITEM_ID);
            _hasBeenUploaded = Intent.GetBooleanExtra(ARG_HAS_BEEN_UPLOADED, false);

            // Delete is offered only for a story that has already been uploaded.
            if (!_hasBeenUploaded)
            {
                _deleteStoryButton.Visibility = ViewStates.Gone;
            }

            if (String.IsNullOrWhiteSpace(_storyId))
            {
                // For a new story, the action bar title and the contacts button text come from the
                // string resolver.
                SupportActionBar.Title = App.Container.GetService<IStringResolver>().GetString(StringId.TitleStoryAdd);
                _editContactsButton.Text = App.Container.GetService<IStringResolver>().GetString(StringId.ButtonEditContacts);
            }

            _accountId = Intent.GetStringExtra(ARG_ACCOUNT_ID);

            // The presenter gets the account id only when the intent supplied a non-blank one.
            if (String.IsNullOrWhiteSpace(_accountId))
            {
                _storyEditPresenter = new StoryEditPresenter(_storyId);
            }
            else
            {
                _storyEditPresenter = new StoryEditPresenter(_storyId, _accountId);
            }

            _contentResourcePath = Intent.GetStringExtra("resource_path");
            _contentFilePath = Intent.GetStringExtra("file_path");

            _titleFromParent = Intent.GetStringExtra("title");
            _descriptionFromParent = Intent.GetStringExtra("description");

            // With a content file, the cover comes from the file, so the camera, image picker and
            // capture prompt are removed and a placeholder icon is shown.
            if (_hasContentSource)
            {
                _cameraButton.Enabled = false;
                _cameraButton.Visibility = ViewStates.Gone;
                _pickImageButton.Visibility = ViewStates.Gone;
                _captureBookText.Visibility = ViewStates.Gone;

                _coverImage.Background = null;
                _coverImage.SetImageResource(Resource.Drawable.ic_baseline_image_24);

                // The cover is extracted only for a new story; an existing story keeps its stored
                // cover.
                if (String.IsNullOrWhiteSpace(_storyId))
                {
                    EPubService ePubService = new EPubService(_contentFilePath);

                    var result = ePubService.LoadBook();

                    // If loading returns null, no cover is read and nothing is saved.
                    if (result != null)
                    {
                        var bytes = ePubService.GetCoverImage();

                        // The book is closed once the cover bytes are in memory, before they are
                        // written out.
                        ePubService.CloseBook();

                        if (bytes != null)
                        {
                            // Written as a temporary image plus thumbnail with orientation 0;
                            // OnDataLoaded looks for the temporary thumbnail first, so this cover
                            // is the one shown.
                            CameraHelperStatic.SaveTmpImageAndThumbnailForOrientation(bytes, 0f);
                        }
                    }
                }
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The toolbar up arrow goes through OnBackPressed, so it gets the same
                // unsaved-changes prompt as the hardware back button.
                case Android.Resource.Id.Home:
                    {
                        OnBackPressed();
                        return true;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnDestroy()
        {
            // Disposed once and set to null; the guard keeps a second call from disposing it
            // again.
            if (_storyEditPresenter != null)
            {
                _storyEditPresenter.Dispose();
                _storyEditPresenter = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Click handlers are attached before the await. The text and spinner handlers are attached
        /// only after AttachViewAsync completes, so text set before then does not run
        /// TitleTextChanged or set the changed flag.
        /// </summary>
        protected override async void OnStart()
        {
            base.OnStart();

            _saveButton.Click += SaveButton_Click;
            _cameraButton.Click += CameraButton_Click;
            _videoButton.Click += VideoButton_Click;
            _cardView.Click += CardView_Click;
            _videoEditButton.Click += VideoEditButton_Click;
            _pickVideoButton.Click += PickVideoButton_Click;
            _pickImageButton.Click += PickImageButton_Click;
            _editContactsButton.Click += EditContactsButton_Click;
            _deleteStoryButton.Click += DeleteStoryButton_Click;

            await _storyEditPresenter.AttachViewAsync(this);

            _titleEditText.AfterTextChanged += TitleTextChanged;
            _descriptionEditText.AfterTextChanged += DescriptionTextChanged;
            _frameWatermarkEditSpinner.ItemSelected += frameWaterMark_ItemSelected;

            // Buttons disabled before leaving for the camera or video screens are enabled again
            // when this screen starts.
            EnableButtons(true);
            SetToolbarColor(App.isGuestMode);
        }

        /// <summary>
        /// In guest mode, the contacts button is disabled and removed whatever the argument is; the
        /// delete button is never touched here.
        /// </summary>
        private void EnableButtons(bool shouldEnable)
        {
            _saveButton.Enabled = shouldEnable;
            _cameraButton.Enabled = shouldEnable;
            _videoButton.Enabled = shouldEnable;
            _cardView.Enabled = shouldEnable;
            _videoEditButton.Enabled = shouldEnable;
            _pickVideoButton.Enabled = shouldEnable;
            _pickImageButton.Enabled = shouldEnable;
            if (App.isGuestMode)
            {
                _editContactsButton.Enabled = false;
                _editContactsButton.Visibility = ViewStates.Gone;
            }
            else
            {
                _editContactsButton.Enabled = shouldEnable;
            }
        }

        /// <summary>
        /// Each handler attached in OnStart is removed here, so returning to this screen does not
        /// attach it twice.
        /// </summary>
        protected override void OnStop()
        {
            // The presenter is detached first; OnStart attaches it again, so each start and stop
            // pair attaches it once.
            _storyEditPresenter.DetachView();

            _saveButton.Click -= SaveButton_Click;
            _cameraButton.Click -= CameraButton_Click;
            _videoButton.Click -= VideoButton_Click;
            _titleEditText.AfterTextChanged -= TitleTextChanged;
            _descriptionEditText.AfterTextChanged -= DescriptionTextChanged;
            _frameWatermarkEditSpinner.ItemSelected -= frameWaterMark_ItemSelected;
            _cardView.Click -= CardView_Click;
            _videoEditButton.Click -= VideoEditButton_Click;
            _pickVideoButton.Click -= PickVideoButton_Click;
            _pickImageButton.Click -= PickImageButton_Click;
            _editContactsButton.Click -= EditContactsButton_Click;
            _deleteStoryButton.Click -= DeleteStoryButton_Click;

            base.OnStop();
        }


        /// <summary>
        /// Values typed on the screen are stored in the App model before the picker takes over,
        /// because this activity stops while the picker is open.
        /// </summary>
        private async void PickImageButton_Click(object sender, EventArgs e)
        {
            SaveCurrentWorkingStoryDetail();
            var photo = await Xamarin.Essentials.MediaPicker.PickPhotoAsync();
            // A cancelled pick returns null and leaves everything as it was.
            if (photo == null)
                return;
            // Copied as temporary image media, which OnDataLoaded prefers over the stored cover.
            CameraHelperStatic.SaveSelectedMediaAsTmp(photo.FullPath, (int)CameraMedia.Image);
        }

        private void EditContactsButton_Click(object sender, EventArgs e)
        {
            // Values are copied only when an App-level working model already exists;
            // SaveButton_Click sets it to null after a save starts.
            if (App.EditStoryDetailModel != null)
            {
                SaveCurrentWorkingStoryDetail();
            }
            // Contacts open in editable mode for this story id, which is null for a new story.
            var intent = new Intent(this, typeof(ContactListActivity));
            intent.PutExtra(ARG_ITEM_ID, _storyId);
            intent.PutExtra("is_editable", true);
            StartActivity(intent);
        }

        private void DeleteStoryButton_Click(object sender, EventArgs e)
        {
            // After confirmation, deletes the story and then opens MainActivity with ClearTop and
            // SingleTop, so screens above it are cleared; Finish ends this one as well.
            ShowDeleteAreYouSureDialog(async () =>
            {
                await _storyEditPresenter.DeleteStoryAsync(_storyId);

                var intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.SingleTop);
                StartActivity(intent);
                Finish();
            });
        }

        /// <summary>
        /// The OK button runs onOk and the cancel button does nothing; the two message strings are
        /// joined with no separator.
        /// </summary>
        private void ShowDeleteAreYouSureDialog(Action onOk)
        {
            var builder = new Android.App.AlertDialog.Builder(this);
            var alert = builder.Create();

            alert.SetTitle(GetString(Resource.String.dialog_delete_title));
            alert.SetMessage(GetString(Resource.String.dialog_delete_message) +
                             GetString(Resource.String.dialog_delete_message_line_two));
            alert.SetButton(GetString(Resource.String.dialog_delete_ok_button), (c, ev) =>
            {
                onOk();
            });
            alert.SetButton2(GetString(Resource.String.dialog_delete_cancel_button), (c, ev) => { });
            alert.Show();
        }


        private async void PickVideoButton_Click(object sender, EventArgs e)
        {
            SaveCurrentWorkingStoryDetail();
            var video = await Xamarin.Essentials.MediaPicker.PickVideoAsync();
            if (video == null)
                return;
            CameraHelperStatic.SaveSelectedMediaAsTmp(video.FullPath, (int)CameraMedia.Video);
        }

        private void CameraButton_Click(object sender, EventArgs eventArgs)
        {
            // With a content file, the photo cover is fixed, so the click does nothing.
            if (_hasContentSource)
            {
                return;
            }

            EnableButtons(false);

            // On API 23 and higher, camera permission is checked at run time; if it is not
            // granted, the buttons are enabled again and nothing opens.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
            {
                bool result = CameraHelperStatic.VerifyCameraPermissions(this);
                if (!result)
                {
                    EnableButtons(true);
                    return;
                }
            }

            SaveCurrentWorkingStoryDetail();

            var intent = new Intent(this, typeof(Droid.Activities.Cam.CameraActivity));
            // Photo mode on the back camera, with no story id passed.
            intent.PutExtra("CameraMode", "Photo");
            intent.PutExtra("CameraFacing", "Back");
            StartActivity(intent);
        }

        /// <summary>
        /// Unlike the photo button, there is no content-source guard; the content file path is
        /// passed on instead.
        /// </summary>
        private async void VideoButton_Click(object sender, EventArgs eventArgs)
        {
            EnableButtons(false);

            if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
            {
                bool result = CameraHelperStatic.VerifyCameraPermissions(this);
                if (!result)
                {
                    EnableButtons(true);
                    return;
                }
            }

            SaveCurrentWorkingStoryDetail();

            var shouldShowHelp = await CameraHelperStatic.shouldShowHelpAsync();

            // When the helper asks for help first, the help screens open at their first page
            // instead of the camera.
            if (shouldShowHelp)
            {
                App.CameraHelpPage = CameraHelpPresenter.FIRST_PAGE;
                var intent = new Intent(this, typeof(Droid.Activities.Cam.CameraHelpActivity));
                if (!String.IsNullOrWhiteSpace(_contentFilePath))
                {
                    intent.PutExtra("file_path", _contentFilePath);
                }
                StartActivity(intent);
            }
            else
            {
                // Video mode on the front camera, with the story id and any content file path.
                var intent = new Intent(this, typeof(Droid.Activities.Cam.CameraActivity));
                intent.PutExtra("CameraMode", "Video");
                intent.PutExtra("CameraFacing", "Front");
                intent.PutExtra(ARG_ITEM_ID, _storyId);
                if (!String.IsNullOrWhiteSpace(_contentFilePath))
                {
                    intent.PutExtra("file_path", _contentFilePath);
                }
                StartActivity(intent);
            }

        }

        /// <summary>
        /// Buttons stay disabled until OnStart enables them again when this screen returns.
        /// </summary>
        private void VideoEditButton_Click(object sender, EventArgs eventArgs)
        {
            EnableButtons(false);

            SaveCurrentWorkingStoryDetail();

            var intent = new Intent(Application.Context, typeof(Activities.Cam.VideoEditActivity));
            intent.PutExtra(ARG_ITEM_ID, _storyId);
            StartActivity(intent);
        }

        /// <summary>
        /// Runs after every edit, typed or set in code, once attached; the App flag makes a later
        /// back press warn.
        /// </summary>
        private void TitleTextChanged(object sender, EventArgs eventArgs)
        {
            ValidateTitle();
            App.EditStoryDetailModleIsChanged = true;
        }

        private void DescriptionTextChanged(object sender, EventArgs eventArgs)
        {
            ValidateDescription();
            App.EditStoryDetailModleIsChanged = true;
        }

        /// <summary>
        /// App.EditStoryDetailModel is pointed at the same instance as _storyModel, so these writes
        /// also update _storyModel.
        /// </summary>
        private void SaveCurrentWorkingStoryDetail()
        {
            // sync up screen changes to storydetail for app scope persistance

            App.EditStoryDetailModel = _storyModel;
            App.EditStoryDetailModel.title = _titleEditText.Text;
            App.EditStoryDetailModel.description = _descriptionEditText.Text;
            App.EditStoryDetailModel.frame_watermark = _frameWatermarkSelectedValue;
        }

        private void frameWaterMark_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The position indexes _videoFrames directly, because OnDataLoaded built the adapter
            // from that list in the same order.
            _frameWatermarkSelectedValue = _videoFrames[e.Position].frame_watermark;
            App.EditStoryDetailModleIsChanged = true;
        }

        private void CardView_Click(object sender, EventArgs eventArgs)
        {
            // Tapping the card hides the keyboard for whichever edit box has focus; when neither
            // has focus, nothing happens.
            InputMethodManager inputManager = (InputMethodManager)GetSystemService(Context.InputMethodService);
            if (_titleEditText.IsFocused)
            {
                inputManager.HideSoftInputFromWindow(_titleEditText.WindowToken, HideSoftInputFlags.None);
            }
            else if (_descriptionEditText.IsFocused)
            {
                inputManager.HideSoftInputFromWindow(_descriptionEditText.WindowToken, HideSoftInputFlags.None);
            }


        }

        private async void SaveButton_Click(object sender, EventArgs e)
        {
            // A signed-in user saving a story with null or empty shares is sent to contacts
            // instead; for example, a new story with shares null opens ContactListActivity. Guests
            // skip this check.
            if (!App.isGuestMode && (_storyModel.shares == null || _storyModel.shares.Count == 0))
            {
                EditContactsButton_Click(sender, e);
                return;
            }
            else
            {
                EnableButtons(false);

                // A failed check enables the buttons again and stops. On success they stay
                // disabled while the presenter saves, and OnSaving and OnSaveComplete take over.
                if (!ValidateTitle())
                {
                    EnableButtons(true);
                    return;
                }

                if (!ValidateDescription())
                {
                    EnableButtons(true);
                    return;
                }

                // sync up screen changes 
                _storyModel.title = _titleEditText.Text;
                _storyModel.description = _descriptionEditText.Text;
                // A null or blank watermark is saved as an empty string.
                _storyModel.frame_watermark = !String.IsNullOrWhiteSpace(_frameWatermarkSelectedValue) ? _frameWatermarkSelectedValue : "";

                // done with app session level reference
                App.EditStoryDetailModel = null;
                // The App model is cleared and the flag reset before saving, so a back press now
                // warns only if temporary files remain.
                App.EditStoryDetailModleIsChanged = false;

                await _storyEditPresenter.SaveAsync(_storyModel, _contentResourcePath, _hasBeenUploaded);
            }
        }

        public override void OnBackPressed()
        {
            // For example, after the title is edited the flag is true, so a dialog appears; OK
            // cleans up and goes back, and cancel stays on the screen.
            if (hasUnsavedChanges())
            {
                ShowUnsavedDialog(cleanupAndOnBack);
            }
            else
            {
                cleanupAndOnBack();
            }
        }

        /// <summary>
        /// Changes count as unsaved when the App flag is set or temporary camera files exist.
        /// </summary>
        private bool hasUnsavedChanges()
        {

            if (App.EditStoryDetailModleIsChanged)
            {
                return true;
            }
            if (CameraHelperStatic.hasTmpFiles())
            {
                return true;
            }

            return false;
        }

        private void cleanupAndOnBack()
        {
            // The presenter cleans up with the current model before the activity goes back.
            _storyEditPresenter.CleanUp(_storyModel);
            base.OnBackPressed();
        }  

        private void ShowUnsavedDialog(Action onOk)
        {
            var builder = new Android.App.AlertDialog.Builder(this);
            var alert = builder.Create();

            alert.SetTitle(GetString(Resource.String.warning_unsaved_title));
            alert.SetMessage(GetString(Resource.String.warning_unsaved_message));
            alert.SetButton(GetString(Resource.String.ok_button), (c, ev) =>
            {
                onOk();
            });
            alert.SetButton2(GetString(Resource.String.cancel_button), (c, ev) => { });
            alert.Show();
        }

        public void OnError(int messageId, string messageDetail)
        {
            // The message id becomes the dialog title, and pressing OK ends this activity.
            var messageText = _stringResolver.GetString(messageId);
            ShowErrorDialog(messageText, messageDetail, () =>
            {
                Finish();
            });
        }

        private void ShowErrorDialog(String errorTitle, String errorMessage, Action onOk)
        {
            var builder = new Android.App.AlertDialog.Builder(this);
            var alert = builder.Create();

            alert.SetTitle(errorTitle);
            alert.SetMessage(errorMessage);
            // A touch outside the dialog does not dismiss it.
            alert.SetCanceledOnTouchOutside(false);
            alert.SetButton(GetString(Resource.String.popup_message_info_ok_button), (c, ev) =>
            {
                onOk();
            });
            alert.Show();
        }

        /// <summary>
        /// While loading, the form is made invisible (it keeps its layout space), the save button
        /// is removed and the progress bar is shown.
        /// </summary>
        public void OnLoading(bool loading)
        {
            if (loading)
            {
                _storyEditView.Visibility = ViewStates.Invisible;
                _saveButton.Visibility = ViewStates.Gone;
                _progressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                _storyEditView.Visibility = ViewStates.Visible;
                _saveButton.Visibility = ViewStates.Visible;
                _progressBar.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// While saving, the form stays visible but both edit boxes are locked through SetReadOnly.
        /// </summary>
        public void OnSaving(bool saving)
        {
            if (saving)
            {
                _saveButton.Visibility = ViewStates.Gone;
                _progressBar.Visibility = ViewStates.Visible;
            }
            else
            {
                _saveButton.Visibility = ViewStates.Visible;
                _progressBar.Visibility = ViewStates.Gone;
            }

            SetReadOnly(_titleEditText, saving);
            SetReadOnly(_descriptionEditText, saving);
        }

        public void OnDataLoaded(StoryDetailsModel story, List<VideoFrame> videoFrames)
        {

            _storyModel = story;
            _videoFrames = videoFrames;
            List<String> frameWatermarkStrings = new List<String>();

            foreach (VideoFrame vf in _videoFrames)
            {
                frameWatermarkStrings.Add(vf.name);
            }

            // Spinner entries are the frame names, in _videoFrames order.
            var adapter = new ArrayAdapter<String>(this, Android.Resource.Layout.SimpleSpinnerItem, frameWatermarkStrings);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _frameWatermarkEditSpinner.Adapter = adapter;

            // if user changes to another story or create new.   And the user comes back to this current original story, we should reflect their previous.
            _titleEditText.Text = !String.IsNullOrWhiteSpace(story.title) ? story.title : _titleFromParent;
            // Falls back to the parent's values when the story's are blank; for example, a loaded
            // title of "" with a parent title of "Book" shows "Book".
            _descriptionEditText.Text = !String.IsNullOrWhiteSpace(story.description) ? story.description : _descriptionFromParent;

            _frameWatermarkSelectedValue = !String.IsNullOrWhiteSpace(story.frame_watermark) ? story.frame_watermark : "";
            // The selection is the index of the frame whose watermark equals the story's; for
            // example, a match on the third frame selects entry 2.
            _frameWatermarkEditSpinner.SetSelection(_videoFrames.FindIndex(x => x.frame_watermark == _frameWatermarkSelectedValue));


            // Cover lookup order: the temporary thumbnail, then the stored thumbnail by story id
            // (only without a content file). If none is found, the capture prompt is shown unless
            // the story has a content file.
            var coverImage = CameraHelperStatic.GetThumbnailBitmap((int)CameraMedia.Thumbnail);
            if (coverImage == null && !_hasContentSource)
            {
                coverImage = CameraHelperStatic.GetThumbnailBitmap(_storyModel.id.ToString(), (int)CameraMedia.Image);
            }
            if (coverImage != null)
            {
                _coverImage.SetImageBitmap(coverImage);
                _captureBookText.Visibility = ViewStates.Invisible;
            }
            else if (!_hasContentSource)
            {
                _captureBookText.Visibility = ViewStates.Visible;
            }

            // Video lookup order: the temporary video bitmap, then the stored one by story id; the
            // edit button is shown only when a video bitmap exists.
            var videoImage = CameraHelperStatic.GetVideoBitmap();
            if (videoImage == null)
            {
                videoImage = CameraHelperStatic.GetVideoBitmap(_storyModel.id.ToString(), (int)CameraMedia.Video);
            }
            if (videoImage != null)
            {
                _videoEditButton.Visibility = ViewStates.Visible;
                _recordVideoText.Visibility = ViewStates.Invisible;
                _videoImage.SetImageBitmap(videoImage);
            }
            else
            {
                _videoEditButton.Visibility = ViewStates.Invisible;
                _recordVideoText.Visibility = ViewStates.Visible;
            }

            // For an uploaded story, every media and frame control is removed, overriding the
            // visibility set above.
            if (_hasBeenUploaded)
            {
                _captureBookText.Visibility = ViewStates.Gone;
                _cameraButton.Visibility = ViewStates.Gone;
                _pickImageButton.Visibility = ViewStates.Gone;
                _editFrameLabel.Visibility = ViewStates.Gone;
                _frameWatermarkEditSpinner.Visibility = ViewStates.Gone;
                _videoButton.Visibility = ViewStates.Gone;
                _pickVideoButton.Visibility = ViewStates.Gone;
                _videoEditButton.Visibility = ViewStates.Gone;
            }
        }

        public void OnSaveComplete(bool isNewStory)
        {
            // A new story made from a content file returns to MainActivity with the screens above
            // it cleared; otherwise Finish returns to the previous screen.
            if (isNewStory && _hasContentSource)
            {
                // if we create a new story story from external share and or or photo 
                //   we do not want to fall back to the event currently
                //   but rewind all the way back to main activity 
                var intent = new Intent(this, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                intent.AddFlags(ActivityFlags.SingleTop);
                StartActivity(intent);
            }

            Finish();
        }

        private void SetReadOnly(EditText editText, bool readOnly = true)
        {
            // True turns off focus, clicks, long clicks and the cursor; false turns them all back
            // on.
            editText.Focusable = !readOnly;
            editText.FocusableInTouchMode = !readOnly;
            editText.Clickable = !readOnly;
            editText.LongClickable = !readOnly;
            editText.SetCursorVisible(!readOnly);
        }

        private bool ValidateTitle()
        {
            // A title that is empty or only whitespace fails, with the empty-title error shown on
            // its layout.
            return ValidateEditLayout(_titleInputLayout, _titleEditText, Resource.String.validator_story_title_empty);
        }

        private bool ValidateDescription()
        {
            // Any description is accepted, so this check never blocks a save.
            return true;
        }

        private bool ValidateEditLayout(TextInputLayout textInputLayout, EditText editText, int stringId)
        {
            // On failure the error is shown and the field is focused with the keyboard; on success
            // the error display is turned off.
            if (String.IsNullOrWhiteSpace(editText.Text.Trim()))
            {
                textInputLayout.Error = GetString(stringId);
                RequestFocus(editText);
                return false;
            }
            else
            {
                textInputLayout.ErrorEnabled = false;
            }
            return true;
        }

        private void RequestFocus(View view)
        {
            // The keyboard is forced visible only when the view actually took focus.
            if (view.RequestFocus())
            {
                Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
            }
        }
    }
}
