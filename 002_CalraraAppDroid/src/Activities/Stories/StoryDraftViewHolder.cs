/*
 * Holds the views of one story row and forwards its four click sources to callbacks that the
 * adapter supplies. Each event carries the row view and the holder's adapter position read at the
 * moment of the click. A row that moved after it was bound therefore reports its current index.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace Calrara.App.Droid.Activities.Stories
{
    public class StoryDraftViewHolder : RecyclerView.ViewHolder
    {
        public ImageView IconImageView { get; private set; }
        public TextView TitleTextView { get; private set; }
        public TextView DescriptionTextView { get; private set; }
        public ImageButton TopButton { get; set; }
        public ImageButton LowerButton { get; set; }

        public StoryDraftViewHolder(View view, Action<RecyclerClickEventArgs> clickListener, 
            Action<RecyclerClickEventArgs> longClickListener,
            Action<RecyclerClickEventArgs> topButtonClickListener,
            Action<RecyclerClickEventArgs> lowerButtonClickListener) : base(view)
        {
            IconImageView = view.FindViewById<ImageView>(Resource.Id.imgThumbnail);
            TitleTextView = view.FindViewById<TextView>(Resource.Id.txtTitle);
            DescriptionTextView = view.FindViewById<TextView>(Resource.Id.txtDescription);
            TopButton = view.FindViewById<ImageButton>(Resource.Id.btnDownload);
            // The top button is the download or play button, and the lower button is the edit
            // button.
            TopButton.Click += (sender, e) => topButtonClickListener(new RecyclerClickEventArgs { View = view, Position = AdapterPosition });
            LowerButton = view.FindViewById<ImageButton>(Resource.Id.btnEdit);
            LowerButton.Click += (sender, e) => lowerButtonClickListener(new RecyclerClickEventArgs { View = view, Position = AdapterPosition });
            view.Click += (sender, e) => clickListener(new RecyclerClickEventArgs { View = view, Position = AdapterPosition });
            view.LongClick += (sender, e) => longClickListener(new RecyclerClickEventArgs { View = view, Position = AdapterPosition });
        }
    }
}
