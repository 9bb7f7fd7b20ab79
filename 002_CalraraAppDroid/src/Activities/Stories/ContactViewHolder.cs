/*
 * Binds contacts to list rows and turns row taps into click events carrying the row position. Each
 * row shows a name and email. In editable mode it also shows a checkbox mirroring isSelected; in
 * read-only mode the checkbox is hidden. Assigning Contacts replaces the whole list and redraws
 * every row.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Calrara.App.Models;

namespace Calrara.App.Droid.Activities.Stories
{
    public class ContactRecyclerViewAdapter : BaseRecycleViewAdapter
    {
        private List<Contact> _contacts;
        private bool _isEditable;

        /// <summary>
        /// Setting a new list redraws all rows, since no finer change is reported.
        /// </summary>
        public List<Contact> Contacts
        {
            set
            {
                _contacts = value;
                NotifyDataSetChanged();
            }
            get { return _contacts; }
        }

        public ContactRecyclerViewAdapter(List<Contact> contacts, bool isEditable)
        {
            _contacts = contacts;
            _isEditable = isEditable;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context)?
                .Inflate(Resource.Layout.contact_item_layout, parent, false);

            // Rows pass their taps to the adapter's OnClick callback.
            return new ContactViewHolder(itemView, OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is ContactViewHolder viewHolder)
            {
                viewHolder.ContactName.Text = _contacts[position].nick_name;
                viewHolder.ContactEmail.Text = _contacts[position].email;
                if (_isEditable)
                {
                    viewHolder.ContactCheckBox.Checked = _contacts[position].isSelected;
                    // The checkbox only displays the state; taps go to the row, whose click
                    // handler changes the model.
                    viewHolder.ContactCheckBox.Clickable = false;
                }
                else
                {
                    // Hiding is never undone, which holds because an adapter is either editable or
                    // not for its whole life.
                    viewHolder.ContactCheckBox.Visibility = ViewStates.Gone;
                }
            }
        }

        public override int ItemCount => _contacts.Count;
    }

    public class ContactViewHolder : RecyclerView.ViewHolder
    {
        public TextView ContactName { get; }
        public TextView ContactEmail { get; }
        public CheckBox ContactCheckBox { get; }

        public ContactViewHolder(View view, Action<RecyclerClickEventArgs> clickListener) : base(view)
        {
            ContactName = view.FindViewById<TextView>(Resource.Id.contact_name);
            ContactEmail = view.FindViewById<TextView>(Resource.Id.contact_email);
            ContactCheckBox = view.FindViewById<CheckBox>(Resource.Id.contact_checkbox);
            // AdapterPosition is read when the tap happens, so a recycled holder reports its
            // current row, not the row it was first bound to.
            view.Click += (sender, args) => { clickListener(new RecyclerClickEventArgs { View = view, Position = AdapterPosition}); };
        }
    }
}
