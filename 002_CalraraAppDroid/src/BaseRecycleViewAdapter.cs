using System;
using AndroidX.RecyclerView.Widget;

namespace Calrara.App.Droid
{
    /// <summary>
    /// The view holders get the On*Click methods as callbacks; each raises the event of the same
    /// click, which the screens subscribe to.
    /// </summary>
    public abstract class BaseRecycleViewAdapter : RecyclerView.Adapter
    {
        public event EventHandler<RecyclerClickEventArgs> ItemClick;
        public event EventHandler<RecyclerClickEventArgs> ItemLongClick;
        public event EventHandler<RecyclerClickEventArgs> UpperButtonClick;
        public event EventHandler<RecyclerClickEventArgs> LowerButtonClick;

        protected void OnClick(RecyclerClickEventArgs args) => ItemClick?.Invoke(this, args);

        protected void OnLongClick(RecyclerClickEventArgs args) => ItemLongClick?.Invoke(this, args);

        protected void OnUpperButtonClick(RecyclerClickEventArgs args) => UpperButtonClick?.Invoke(this, args);

        protected void OnLowerButtonClick(RecyclerClickEventArgs args) => LowerButtonClick?.Invoke(this, args);
    }
}
