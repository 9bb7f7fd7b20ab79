// A stand-in of the Android host: Android.Content (contexts, intents, receivers, preferences).
using System;
using System.Collections.Generic;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string SensorService = "sensor";
        public const string ConnectivityService = "connectivity";

        public abstract Resources Resources { get; }
        public abstract Java.IO.File FilesDir { get; }

        public abstract Permission CheckSelfPermission(string permission);
        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract void StartActivity(Intent intent);
        public abstract Java.IO.File GetExternalFilesDir(string type);
        public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);

        public abstract string PackageName { get; }

        public string GetString(int resId) => Resources.GetString(resId);
    }

    /// <summary>Every context of the app reaches the same host (the running Phone).</summary>
    public class ContextWrapper : Context
    {
        public override Resources Resources => Phone.Current.AppResources;
        public override Java.IO.File FilesDir => Phone.Current.DataFolder("files");
        public override string PackageName => Phone.Current.Resources.App.GetName().Name;

        /// <summary>
        /// Every permission reads as granted in this stub; on Android this gives Denied for a
        /// runtime permission the user has not granted.
        /// </summary>
        public override Permission CheckSelfPermission(string permission) => Permission.Granted;
        public override Java.Lang.Object GetSystemService(string name) => Phone.Current.SystemService(name);
        public override void StartActivity(Intent intent) => Phone.Current.Screens.Start(intent);

        public override Java.IO.File GetExternalFilesDir(string type) =>
            Phone.Current.DataFolder(type == null ? "external/files" : "external/files/" + type);

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) =>
            Phone.Current.SharedPreferences(name);
    }

    public class ContextThemeWrapper : ContextWrapper { }

    public enum FileCreationMode { Private = 0 }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, SingleTop = 0x20000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        internal readonly Bundle Extras = new();

        /// <summary>
        /// The package context is ignored in this stub; on Android it supplies the package of the
        /// component to start.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }

        internal Intent(string action, Type type) : this(action) { Component = type; }

        public Intent(string action) { Action = action; }

        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        internal Type Component { get; }
        public virtual string Action { get; }
        internal ActivityFlags Flags { get; private set; }

        public virtual Android.Net.Uri Data { get; }

        public virtual Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public virtual Intent PutExtra(string name, bool value)
        {
            Extras.Put(name, value);
            return this;
        }

        public virtual Intent PutExtra(string name, string value)
        {
            Extras.Put(name, value);
            return this;
        }

        public virtual bool HasExtra(string name) => Extras.ContainsKey(name);
        public virtual bool GetBooleanExtra(string name, bool defaultValue) => Extras.Get(name) is bool b ? b : defaultValue;
        public virtual string GetStringExtra(string name) => Extras.Get(name) as string;
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action) { Action = action; }

        internal string Action { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataPathPattern { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which) { Which = which; }

        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Locale = 0x4, KeyboardHidden = 0x20, Orientation = 0x80, ScreenSize = 0x400 }

    public enum Permission { Granted = 0 }

    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content.Res
{
    public enum Orientation { Portrait = 1 }

    /// <summary>The phone is held upright.</summary>
    public class Configuration : Java.Lang.Object
    {
        internal Configuration() { }

        public Orientation Orientation => Orientation.Portrait;
    }

    public class Resources : Java.Lang.Object
    {
        readonly ResourceTable _table;

        internal Resources(ResourceTable table) { _table = table; }

        public virtual Configuration Configuration { get; } = new Configuration();

        public virtual string GetString(int id) => _table.GetString(id);

        /// <summary>The id of Resource.DefType.Name (defType "string", "id", "drawable"...), or 0.</summary>
        public virtual int GetIdentifier(string name, string defType, string defPackage) => _table.Id(defType, name);

        public virtual string[] GetStringArray(int id) => _table.GetStringArray(id);
    }
}
