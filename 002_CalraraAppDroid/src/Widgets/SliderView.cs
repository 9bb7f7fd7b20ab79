using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Calrara.App.Droid.Widgets
{
    /// <summary>
    /// A bar with a start and an end thumb, each at a value from 0 to 1000; the start never
    /// passes the end. A touch moves the thumb nearer to the finger.
    /// </summary>
    public class SliderView : View
    {
        public const int MaxValue = 1000;
        private const float BarHeight = 8;
        private const float ThumbRadius = 24;

        private readonly Paint _barPaint = new Paint { Color = Color.LightGray };
        private readonly Paint _rangePaint = new Paint { Color = Color.DarkGray };
        private readonly Paint _thumbPaint = new Paint { Color = Color.White };
        private int _startValue;
        private int _endValue = MaxValue;
        private bool _draggingStart;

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
            set
            {
                _startValue = Math.Clamp(value, 0, _endValue);
                Invalidate();
            }
        }

        public int EndValue
        {
            get => _endValue;
            set
            {
                _endValue = Math.Clamp(value, _startValue, MaxValue);
                Invalidate();
            }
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
            Invalidate();

            if (startMoved || endMoved)
            {
                ThumbChangedListener?.Invoke(startMoved, endMoved, _startValue, _endValue);
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            float middle = Height / 2f;
            float start = _startValue * Width / (float)MaxValue;
            float end = _endValue * Width / (float)MaxValue;
            canvas.DrawRect(0, middle - BarHeight / 2, Width, middle + BarHeight / 2, _barPaint);
            canvas.DrawRect(start, middle - BarHeight / 2, end, middle + BarHeight / 2, _rangePaint);
            canvas.DrawCircle(start, middle, ThumbRadius, _thumbPaint);
            canvas.DrawCircle(end, middle, ThumbRadius, _thumbPaint);
        }

        /// <summary>
        /// Down picks the thumb nearer to the finger (the start one when the finger is before
        /// it); down, move and up drag it to the finger's x, as a value over the view's width.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            var value = Math.Clamp((int)(e.GetX() * MaxValue / Width), 0, MaxValue);
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _draggingStart = value < _startValue || Math.Abs(value - _startValue) < Math.Abs(value - _endValue);
                    break;
                case MotionEventActions.Move:
                case MotionEventActions.Up:
                    break;
                default:
                    return base.OnTouchEvent(e);
            }

            if (_draggingStart)
            {
                DragThumbs(Math.Min(value, _endValue), _endValue);
            }
            else
            {
                DragThumbs(_startValue, value);
            }
            return true;
        }
    }
}
