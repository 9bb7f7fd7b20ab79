// A stand-in of the Android host: the activity manager, with one task's back stack. Starts and
// finishes are posted to the looper and run there, as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Host
{
    enum ActivityState { Created, Started, Resumed, Paused, Stopped, Destroyed }

    enum FragmentState { Initializing, Created, ViewCreated, Started, Resumed }

    sealed class Screens
    {
        readonly Phone _phone;
        readonly List<Activity> _stack = new();

        public Screens(Phone phone) { _phone = phone; }

        public Activity Top => _stack.LastOrDefault();

        public void Start(Intent intent) => _phone.Looper.Post(() => DoStart(intent));

        public void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            _phone.Looper.Post(() => DoFinish(activity));
        }

        /// <summary>Up to the parent: back to it when it is in the stack, else start it and finish the child.</summary>
        public void NavigateUp(Activity source, Intent upIntent) => _phone.Looper.Post(() =>
        {
            if (_stack.Any(a => a.GetType() == upIntent.Component))
                DoStart(upIntent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop));
            else
            {
                DoStart(upIntent);
                DoFinish(source);
            }
        });

        /// <summary>
        /// Another app's screen (the media picker) comes over the current activity, does its
        /// work, and goes: the activity is stopped, then started and resumed again.
        /// </summary>
        public Task<T> Visit<T>(Func<T> work)
        {
            var done = new TaskCompletionSource<T>();
            _phone.Looper.Post(() =>
            {
                var top = Top;
                if (top != null)
                    Stop(top);
                try
                {
                    done.SetResult(work());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
                if (top != null && top == Top)
                    Resume(top);
            });
            return done.Task;
        }

        /// <summary>
        /// The activity class of an intent: its component, or the app's activity whose
        /// [IntentFilter] has the intent's action and the scheme of its data. An http(s) view
        /// that no activity takes goes to the browser.
        /// </summary>
        Type Resolve(Intent intent)
        {
            if (intent.Component != null)
                return intent.Component;
            var scheme = intent.Data?.Scheme;
            var type = _phone.Resources.App.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) &&
                t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action) && f.DataScheme == scheme));
            if (type == null && intent.Action == Intent.ActionView && (scheme == "http" || scheme == "https"))
                _phone.Browser.Open(intent.Data);
            else if (type == null)
                throw new InvalidOperationException($"No activity found to handle {intent.Action} {intent.Data}");
            return type;
        }

        void DoStart(Intent intent)
        {
            var type = Resolve(intent);
            if (type == null)
                return;
            var top = Top;
            var existing = _stack.FindLastIndex(a => a.GetType() == type);
            // With ClearTop plus SingleTop, the kept activity is only resumed, and a SingleTop
            // start of the activity on top is dropped. In both cases Android would deliver the
            // intent to that activity's OnNewIntent, which this stub never calls.
            if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && existing >= 0)
            {
                foreach (var above in _stack.Skip(existing + 1).Reverse().ToList())
                    Destroy(above);
                var target = _stack[existing];
                if (intent.Flags.HasFlag(ActivityFlags.SingleTop))
                {
                    Resume(target);
                    return;
                }
                Destroy(target);
                top = Top;
            }
            else if (intent.Flags.HasFlag(ActivityFlags.SingleTop) && top?.GetType() == type)
                return;

            if (top?.State == ActivityState.Resumed)
                Pause(top);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            _stack.Add(activity);
            // Create always gets a null saved state, since nothing from PerformSaveInstanceState
            // is kept.
            activity.PerformCreate(null);
            activity.State = ActivityState.Created;
            activity.FragmentsMoveTo(FragmentState.ViewCreated);
            if (activity.IsFinishing)
            {
                Destroy(activity);
                if (top != null)
                    Resume(top);
                return;
            }
            Resume(activity);
            if (top != null)
            {
                Stop(top);
                if (Attribute(top)?.NoHistory == true)
                    Destroy(top);
            }
        }

        void DoFinish(Activity activity)
        {
            if (!_stack.Contains(activity))
                return;
            var wasTop = activity == Top;
            if (activity.State == ActivityState.Resumed)
                Pause(activity);
            _stack.Remove(activity);
            var next = Top;
            if (wasTop && next != null)
            {
                Resume(next);
            }
            Destroy(activity);
        }

        void Restart(Activity activity)
        {
            activity.PerformStart();
            activity.State = ActivityState.Started;
            activity.FragmentsMoveTo(FragmentState.Started);
        }

        /// <summary>Brings the activity to resumed, through start and restore when it was just created.</summary>
        void Resume(Activity activity)
        {
            if (activity.State is ActivityState.Created or ActivityState.Stopped)
                Restart(activity);
            if (activity.State == ActivityState.Resumed)
                return;
            activity.PerformResume();
            activity.State = ActivityState.Resumed;
            activity.FragmentsMoveTo(FragmentState.Resumed);
            _phone.Looper.Post(() =>
            {
                if (activity.State == ActivityState.Resumed)
                    activity.OnWindowFocusChanged(true);
            });
        }

        void Pause(Activity activity)
        {
            activity.FragmentsMoveTo(FragmentState.Started);
            activity.PerformPause();
            activity.State = ActivityState.Paused;
        }

        void Stop(Activity activity)
        {
            if (activity.State == ActivityState.Resumed)
                Pause(activity);
            if (activity.State is not (ActivityState.Paused or ActivityState.Started))
                return;
            // A fresh Bundle receives the state and is then dropped, and a finishing activity
            // saves its state here too, where Android skips saving for an activity that is
            // finishing.
            activity.PerformSaveInstanceState(new Bundle());
            activity.FragmentsMoveTo(FragmentState.ViewCreated);
            activity.PerformStop();
            activity.State = ActivityState.Stopped;
        }

        void Destroy(Activity activity)
        {
            Stop(activity);
            _stack.Remove(activity);
            if (activity.State == ActivityState.Destroyed)
                return;
            activity.FragmentsMoveTo(FragmentState.Initializing);
            activity.PerformDestroy();
            activity.State = ActivityState.Destroyed;
            _phone.DismissDialogsOf(activity);
        }

        internal static ActivityAttribute Attribute(Activity activity) => activity.GetType().GetCustomAttribute<ActivityAttribute>();
    }
}
