/*
 * Event data holding a View and an int Position, both settable.
 */
using System;
using Android.Widget;
using Android.Views;

namespace Calrara.App.Droid
{
    public class RecyclerClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
