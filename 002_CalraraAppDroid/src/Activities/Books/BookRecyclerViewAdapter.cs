using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Calrara.App.Models;

namespace Calrara.App.Droid.Activities.Books
{
    /// <summary>
    /// Lists the books by title; a tap on a row raises ItemClick with its position in Books.
    /// </summary>
    public class BookRecyclerViewAdapter : BaseRecycleViewAdapter
    {
        private List<Book> _books = new List<Book>();

        public List<Book> Books
        {
            set
            {
                // The caller's list is held, not copied, and all rows are redrawn.
                _books = value;
                NotifyDataSetChanged();
            }
            get { return _books; }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context)?
                .Inflate(Resource.Layout.book_list_item, parent, false);

            return new BookViewHolder(itemView, OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((BookViewHolder)holder).Title.Text = _books[position].Title;
        }

        public override int ItemCount => _books.Count;
    }

    public class BookViewHolder : RecyclerView.ViewHolder
    {
        public TextView Title { get; }

        public BookViewHolder(View view, Action<RecyclerClickEventArgs> clickListener) : base(view)
        {
            Title = view.FindViewById<TextView>(Resource.Id.txtTitle);
            // AdapterPosition is read at the time of the tap, not here, because a holder is reused
            // for other rows.
            view.Click += (sender, args) => { clickListener(new RecyclerClickEventArgs { View = view, Position = AdapterPosition }); };
        }
    }
}
