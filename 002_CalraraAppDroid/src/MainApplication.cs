using System;
using Android.App;
using Android.Runtime;
using Calrara.App.Droid.Helpers;
using Calrara.App.Services;

namespace Calrara.App.Droid
{
    /// <summary>
    /// Runs before any screen: the preferences store and the core (settings, mapping, container,
    /// database migration) are ready when the first activity starts.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            KeyValueStoreFactory.EditGroup = group => new KeyValueStore(group);

            App.Initialize(new FileHelper(this), new NetworkHelper(), new AndroidLog(), new StringResolver(), new CameraHelper(), new HashHelper());
        }
    }
}
