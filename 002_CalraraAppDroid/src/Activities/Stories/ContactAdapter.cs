using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Calrara.App.Models;

namespace Calrara.App.Droid.Activities.Stories
{
    /// <summary>
    /// Rows of contacts with a checkbox each; ticking it sets the contact's isSelected, so
    /// Contacts hands back the same objects with the user's choice.
    /// </summary>
    public class ContactAdapter : BaseAdapter<Contact>
    {
        protected readonly Activity _activity;

        public List<Contact> Contacts { get; }

        public ContactAdapter(Activity activity, List<Contact> contacts)
        {
            _activity = activity;
            Contacts = contacts;
        }

        public override Contact this[int position] => Contacts[position];

        public override int Count => Contacts.Count;

        /// <summary>
        /// Ids are positions, so they do not stay with a contact when the list changes.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var contact = Contacts[position];
            // convertView is never reused. Each row is inflated anew, so each checkbox carries one
            // handler, for its own contact only.
            var view = _activity.LayoutInflater.Inflate(Resource.Layout.contact_item_layout, parent, false);

            view.FindViewById<TextView>(Resource.Id.contact_name).Text = contact.nick_name;
            view.FindViewById<TextView>(Resource.Id.contact_email).Text = contact.email;

            var checkBox = view.FindViewById<CheckBox>(Resource.Id.contact_checkbox);
            // Set before the handler is attached, so showing the stored state does not write it
            // back.
            checkBox.Checked = contact.isSelected;
            checkBox.CheckedChange += (sender, e) => contact.isSelected = e.IsChecked;

            return view;
        }
    }
}
