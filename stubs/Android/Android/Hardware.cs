// A stand-in of the Android host: the camera and sensors. The phone has a back camera (0) and a
// front camera (1); a picture is a blank placeholder JPEG; the phone is held upright.
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Host;

namespace Android.Hardware
{
    public enum CameraFacing { Back = 0, Front = 1 }

    public class Camera : Java.Lang.Object
    {
        static readonly Size[] Sizes = { new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };

        Parameters _parameters = new Parameters();

        Camera() { }

        public static int NumberOfCameras => 2;

        public static Camera Open() => new Camera();

        public static Camera Open(int cameraId) => new Camera();

        public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo)
        {
            // Any id other than 1 is reported as a back camera; Android throws for a camera id the
            // device does not have.
            cameraInfo.Facing = cameraId == 1 ? CameraFacing.Front : CameraFacing.Back;
            cameraInfo.Orientation = cameraId == 1 ? 270 : 90;
        }

        /// <summary>
        /// Returns the stored instance itself, so changes to it show before SetParameters is
        /// called; Android returns a new copy on each call.
        /// </summary>
        public virtual Parameters GetParameters() => _parameters;
        public virtual void SetParameters(Parameters @params) => _parameters = @params;
        public virtual void SetPreviewTexture(SurfaceTexture surfaceTexture) { }
        public virtual void SetDisplayOrientation(int degrees) { }
        public virtual void StartPreview() { }
        public virtual void StopPreview() { }
        public virtual void Lock() { }
        public virtual void Unlock() { }
        public virtual void Release() { }

        /// <summary>The JPEG callback gets the placeholder photo, later on the looper.</summary>
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg) =>
            Phone.Current.Looper.Post(() => jpeg?.OnPictureTaken(Placeholders.Bytes("placeholder.jpg"), this));

        public interface IShutterCallback { }

        public interface IPictureCallback
        {
            void OnPictureTaken(byte[] data, Camera camera);
        }

        public class CameraInfo : Java.Lang.Object
        {
            public CameraInfo() { }

            public CameraFacing Facing { get; internal set; }
            public int Orientation { get; internal set; }
        }

        public class Size : Java.Lang.Object
        {
            internal Size(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }

            public override bool Equals(object obj) => obj is Size s && s.Width == Width && s.Height == Height;
            public override int GetHashCode() => Width * 31 + Height;
        }

        public class Parameters : Java.Lang.Object
        {
            internal Parameters() { }

            public virtual IList<Size> SupportedPreviewSizes => Sizes;
            public virtual IList<Size> SupportedVideoSizes => Sizes;
            public virtual IList<Size> SupportedPictureSizes => Sizes;
            public virtual IList<Java.Lang.Integer> SupportedPictureFormats => new[] { new Java.Lang.Integer((int)ImageFormatType.Jpeg) };
            public virtual ImageFormatType PictureFormat { set { } }

            /// <summary>
            /// The chosen sizes are not kept; Android stores them in these parameters.
            /// </summary>
            public virtual void SetPreviewSize(int width, int height) { }
            public virtual void SetPictureSize(int width, int height) { }
        }
    }

    public enum SensorType { Accelerometer = 1 }

    public enum SensorDelay { Normal = 3 }

    public enum SensorStatus { }

    public sealed class Sensor : Java.Lang.Object
    {
        internal Sensor() { }
    }

    public class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(Sensor sensor, IList<float> values)
        {
            Sensor = sensor;
            Values = values;
        }

        public Sensor Sensor { get; }
        public IList<float> Values { get; }
    }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    /// <summary>A registered listener gets one reading: the phone upright, gravity along y.</summary>
    public abstract class SensorManager : Java.Lang.Object
    {
        readonly Sensor _accelerometer = new Sensor();
        readonly HashSet<ISensorEventListener> _listeners = new();

        internal SensorManager() { }

        public virtual Sensor GetDefaultSensor(SensorType type) => _accelerometer;

        public virtual bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriodUs)
        {
            _listeners.Add(listener);
            Phone.Current.Looper.Post(() =>
            {
                if (_listeners.Contains(listener))
                    listener.OnSensorChanged(new SensorEvent(sensor, new[] { 0f, 9.81f, 0f }));
            });
            return true;
        }

        public virtual void UnregisterListener(ISensorEventListener listener, Sensor sensor) => _listeners.Remove(listener);

        internal sealed class Manager : SensorManager { }
    }
}
