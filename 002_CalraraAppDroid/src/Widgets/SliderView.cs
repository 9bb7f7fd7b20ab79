using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Calrara.App.Droid.Widgets
{
    /// <summary>
    /// A bar with a start and an end thumb, each at a value from 0 to 1000; the start never
    /// passes the end.
    /// </summary>
    public class SliderView : View
    {
        public const int MaxValue = 1000;

        private int _startValue;
        private int _endValue = MaxValue;

        /// <summary>
        /// Told of a drag with (start moved, end moved, start, end).
        /// </summary>
        public Func<bool, bool, int, int, bool> ThumbChangedListener { get; set; }

        public SliderView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int StartValue
        {
            get => _startValue;
            set => _startValue = Math.Clamp(value, 0, _endValue);
        }

        public int EndValue
        {
            get => _endValue;
            set => _endValue = Math.Clamp(value, _startValue, MaxValue);
        }

        /// <summary>
        /// A drag of the thumbs to new values: the thumbs that moved are reported to the listener.
        /// </summary>
        public void DragThumbs(int start, int end)
        {
            var startMoved = start != _startValue;
            var endMoved = end != _endValue;
            _startValue = Math.Clamp(start, 0, MaxValue);
            _endValue = Math.Clamp(end, _startValue, MaxValue);

            if (startMoved || endMoved)
            {
                ThumbChangedListener?.Invoke(startMoved, endMoved, _startValue, _endValue);
            }
        }
    }
}
