/*
 * Fills each row of a recipient list from the Contacts and the activity that ContactAdapter holds,
 * changing only how a row looks.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Calrara.App.Models;

namespace Calrara.App.Droid.Activities.Stories
{
    /// <summary>
    /// Rows of a guest story's recipients, by email.
    /// </summary>
    public class GuestContactAdapter : ContactAdapter
    {
        public GuestContactAdapter(Activity activity, List<Contact> contacts) : base(activity, contacts)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Every call inflates a fresh row. The cast needs the layout's root view to be a
            // TextView, or GetView throws an InvalidCastException.
            var view = (TextView)_activity.LayoutInflater.Inflate(Resource.Layout.guest_contact_item, parent, false);
            view.Text = Contacts[position].email;
            return view;
        }
    }
}
