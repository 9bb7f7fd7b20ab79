/*
 * Binds an array of story details to list rows built from StoryDraftViewHolder, one row per
 * element. Each bind checks the stored account id, the network state and the camera helper's file
 * paths to set the edit button, the play or download icon and the thumbnail. The row's item view
 * is tagged with the story id as a string, and click handlers read that tag back to identify the
 * story. Replacing the array through Stories rebinds every row.
 */
using System;
using System.IO;
using Android.App;
using Android.Net;
using Android.Views;
using Android.Widget;
using AndroidX.Browser.CustomTabs;
using AndroidX.RecyclerView.Widget;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Droid.Activities.Cam;
using Calrara.App.Helpers;
using Calrara.App.Services;
using Calrara.Sdk.Models.V1;
using Uri = Android.Net.Uri;

namespace Calrara.App.Droid.Activities.Stories
{
    public class SimpleStoryRecyclerViewAdapter
    : BaseRecycleViewAdapter
    {
        private readonly Activity _parentActivity;
        private StoryDetailsModel[] _items;
        private readonly bool _isTwoPane;
        private ICameraHelper _cameraHelper;

        /// <summary>
        /// The array must not be null because the count reads its Length; an empty array gives an
        /// empty list.
        /// </summary>
        public override int ItemCount => _items.Length;

        public SimpleStoryRecyclerViewAdapter(Activity parent,
                                      StoryDetailsModel[] items,
                                      bool twoPane)
        {
            _parentActivity = parent;
            _items = items;
            _isTwoPane = twoPane;
            _cameraHelper = App.Container.GetService<ICameraHelper>();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater.From(parent.Context)?.Inflate(Resource.Layout.story_draft_list_content, parent, false);
            // The base adapter's click handlers are passed in, so clicks on the row and on both
            // buttons reach the adapter's handlers.
            return new StoryDraftViewHolder(view, OnClick, OnLongClick, OnUpperButtonClick, OnLowerButtonClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (StoryDraftViewHolder)holder;
            var accountId = KeyValueStoreFactory.EditGroup("CalraraPrefs").Get("AccountId");
            var networkHelper = App.Container.GetService<INetworkHelper>();
            var internetIsAvaialble = networkHelper.IsInternetConnected;

            // The edit button shows only when the story's account_id, compared as a string, equals
            // the stored AccountId and the device is online.
            viewHolder.LowerButton.Visibility = (_items[position].account_id.ToString() == accountId 
                && internetIsAvaialble ) ? ViewStates.Visible : ViewStates.Gone;
            viewHolder.TitleTextView.Text = _items[position].title;
            viewHolder.DescriptionTextView.Text = _items[position].description;
            var itemId = _items[position].id;
            viewHolder.ItemView.Tag = itemId.ToString();

            if (VideoHasBeenDownloaded(itemId))
            {
                viewHolder.TopButton.SetImageResource(Resource.Drawable.play);
            }
            else
            {
                viewHolder.TopButton.SetImageResource(Resource.Drawable.imgDownload);
            }

            // Shown when there is a video to download or one already stored to play; hidden when
            // the URL is null or empty and no local video exists.
            if (!String.IsNullOrEmpty(_items[position].video_download_url) || VideoHasBeenDownloaded(itemId))
            {
                viewHolder.TopButton.Visibility = ViewStates.Visible;
            }
            else
            {
                viewHolder.TopButton.Visibility = ViewStates.Gone;
            }

            // The story's image; falls back to the default story drawable when the
            // file is absent.
            var imageFilePath = _cameraHelper.GetTmpOutputImageFilePath(itemId.ToString(), MediaTypes.MEDIA_TYPE_IMAGE);
            if (File.Exists(imageFilePath))
            {
                viewHolder.IconImageView.SetImageURI(Uri.Parse(imageFilePath));
            }
            else
            {
                viewHolder.IconImageView.SetImageResource(Resource.Drawable.imgStory);
            }
        }

        /// <summary>
        /// A story counts as downloaded when a file exists at the camera helper's video path for
        /// its id; the file's content is not checked.
        /// </summary>
        private bool VideoHasBeenDownloaded(Guid storyId)
        {
            return File.Exists(_cameraHelper.GetTmpOutputImageFilePath(storyId.ToString(), MediaTypes.MEDIA_TYPE_VIDEO));
        }

        public StoryDetailsModel[] Stories
        {
            get => _items;
            // A new array triggers a full data-set change, so every visible row is bound again,
            // with the account and file checks.
            set
            {
                _items = value;
                NotifyDataSetChanged();                
            }        }
    }
}
