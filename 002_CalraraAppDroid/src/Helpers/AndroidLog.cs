/*
 * Sends the core's log calls to logcat with tag and message unchanged.
 */
using System;
using Calrara.App.Services;
using Log = Android.Util.Log;

namespace Calrara.App.Droid.Helpers
{
    public class AndroidLog : ILog
    {
        public void Info(string tag, string message) => Log.Info(tag, message);

        public void Error(string tag, string message) => Log.Error(tag, message);

        public void Debug(string tag, string message) => Log.Debug(tag, message);

        /// <summary>
        /// GetTotalMemory(false) does not force a collection first, so the figure can include
        /// objects that are already unreachable.
        /// </summary>
        public void MemoryCheck(string tag, string message) =>
            Log.Debug(tag, $"{message} (managed memory: {GC.GetTotalMemory(false)} bytes)");
    }
}
