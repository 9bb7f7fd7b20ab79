/*
 * Static helpers for the legacy Android camera API, for media files under the storage directory
 * from FileHelper, for square photo crops and thumbnails, for video thumbnails, for trimming a
 * video and for formatting byte counts. Each media file is named by a type prefix, an id and an
 * extension, and the one-argument overloads use the id "tmp" for a capture still in progress. A
 * capture is written under "tmp", either by SaveTmpImageAndThumbnailForOrientation from camera
 * bytes or by SaveSelectedMediaAsTmp from a chosen file. MoveTmpImageVideoAndThumbnails then
 * renames those files to a story id, and RemoveTmpFiles or RemoveLargeFiles delete them. The
 * methods share no state except the files on disk and the constant log tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Hardware;
using System.IO;
using Java.IO;
using Android.Runtime;
using Android.Views;
using Android.Util;
using Android.Graphics;
using Android.Content;
using Android.Provider;
using Calrara.App.Services;
using System.Threading.Tasks;
using Android.Media;
using Android.Content.PM;
using Android.Widget;
using Android.Database;
using Calrara.App.Droid.Helpers;
using Camera = Android.Hardware.Camera;
using File = Java.IO.File;

namespace Calrara.App.Droid
{
    public class CameraHelperStatic
    {
        /// <summary>
        /// Log tag used by the Log.Debug and Log.Error calls in this class.
        /// </summary>
        private const string TAG = "CALRARA CameraHelper";

        /// <summary>
        /// Returns the widest size within 0.05 of 16:9 that also appears in previewSizes, choosing
        /// from supportedVideoSizes, or from previewSizes when that is null. If no size fits the
        /// ratio, it falls back to the size whose width is nearest w. It returns null when no
        /// candidate is also in previewSizes. previewSizes must be non-null in every case.
        /// </summary>
        public static Camera.Size GetOptimalVideoSize(IList<Camera.Size> supportedVideoSizes, IList<Camera.Size> previewSizes, int w)
        {
            double ASPECT_TOLERANCE = 0.05;
            double targetRatio = (double)16 / 9;

            IList<Camera.Size> sizes = (supportedVideoSizes == null) ? previewSizes : supportedVideoSizes;
            Camera.Size optimalSize = null;
            double bestWidth = double.MinValue;

            int targetWidth = w;

            // Try to find an size match aspect ratio and size
            foreach (Camera.Size size in sizes)
            {
                double ratio = (double)size.Width / size.Height;
                // Example: 1280x720 gives 1.7778, which is a difference of 0 and is kept; 800x480
                // gives 1.6667, which is a difference of 0.111 and is skipped.
                if (Math.Abs(ratio - targetRatio) > ASPECT_TOLERANCE) continue;
                // The strict greater-than keeps the first of two equally wide sizes; w plays no
                // part in this pass.
                if (size.Width > bestWidth && previewSizes.Contains(size))
                {
                    bestWidth = size.Width;
                    optimalSize = size;
                }
            }

            // Cannot find the one match the aspect ratio, ignore the requirement
            if (optimalSize == null)
            {
                // Example: with w=1000 and widths 640 and 1280, the differences are 360 and 280,
                // so 1280 wins. On a tie the earlier size stays, because the comparison is strict.
                double currentDiff = double.MaxValue;
                foreach (Camera.Size size in sizes)
                {
                    if (Math.Abs(size.Width - targetWidth) < currentDiff && previewSizes.Contains(size))
                    {
                        optimalSize = size;
                        currentDiff = Math.Abs(size.Width - targetWidth);
                    }
                }
            }

            return optimalSize;
        }

        /// <summary>
        /// Returns the first size that matches w and h exactly, or else the first entry. First()
        /// throws InvalidOperationException on an empty list.
        /// </summary>
        public static Camera.Size GetMatchingPictureSize(IList<Camera.Size> supportedPictureSizes, int w, int h)
        {
            Camera.Size picSize = supportedPictureSizes.First();
            foreach (Camera.Size size in supportedPictureSizes)
            {
                if (size.Width == w && size.Height == h)
                {
                    picSize = size;
                    break;
                }
            }
            return picSize;
        }

        public static Camera GetDefaultCameraInstance()
        {
            return Camera.Open();
        }

        /// <summary>
        /// Returns the first back camera, opened, with its index in id, or null with id -1 when
        /// there is none.
        /// </summary>
        public static Camera GetDefaultBackFacingCameraInstance(out int id)
        {
            return GetDefaultCamera(CameraFacing.Back, out id);
        }

        internal static int NumberOfCameras()
        {
            return Camera.NumberOfCameras; ;
        }

        /// <summary>
        /// Returns the first front camera, opened, with its index in id, or null with id -1 when
        /// there is none.
        /// </summary>
        public static Camera GetDefaultFrontFacingCameraInstance(out int id)
        {
            return GetDefaultCamera(CameraFacing.Front, out id);
        }

        /// <summary>
        /// Scans the cameras in index order and opens the first whose facing matches. One
        /// CameraInfo is reused, because GetCameraInfo fills the object it is given.
        /// </summary>
        private static Camera GetDefaultCamera(CameraFacing position,  out int id)
        {
            // Find the total number of cameras available
            int cameraCount = Camera.NumberOfCameras;

            // Find teh ID of the default camera
            Camera.CameraInfo cameraInfo = new Camera.CameraInfo();
            for (int i = 0; i < cameraCount; i++)
            {
                Camera.GetCameraInfo(i, cameraInfo);
                if (cameraInfo.Facing == position)
                {
                    id = i;

                    return Camera.Open(i);
                }
            }

            // No camera with the requested facing found
            id = -1;
            return null;
        }

        /// <summary>
        /// Sets the preview rotation from the camera's sensor orientation and the current display
        /// rotation. Example, front camera: sensor 270 and display 90 give (270+90)%360=0, then
        /// (360-0)%360=0. Example, back camera: sensor 90 and display 270 give
        /// (90-270+360)%360=180.
        /// </summary>
        public static void SetCameraDisplayOrientation(Android.App.Activity activity, int cameraId, Camera camera)
        {
            Camera.CameraInfo info = new Camera.CameraInfo();
            Camera.GetCameraInfo(cameraId, info);
            SurfaceOrientation rotation = activity.WindowManager.DefaultDisplay.Rotation;
            // Any rotation value not listed below leaves degrees at 0.
            int degrees = 0;
            switch (rotation)
            {
                case SurfaceOrientation.Rotation0:
                    degrees = 0;
                    break;
                case SurfaceOrientation.Rotation90:
                    degrees = 90;
                    break;
                case SurfaceOrientation.Rotation180:
                    degrees = 180;
                    break;
                case SurfaceOrientation.Rotation270:
                    degrees = 270;
                    break;
            }

            int result;
            if (info.Facing == CameraFacing.Front)
            {
                result = (info.Orientation + degrees) % 360;
                // The front preview is mirrored, so the angle is counted the other way; the % 360
                // turns a result of 360 back into 0.
                result = (360 - result) % 360;  // compensate the mirror
            }
            else
            {  // back-facing
                // Adding 360 keeps the left operand non-negative, because C# % keeps the sign of
                // the dividend.
                result = (info.Orientation - degrees + 360) % 360;
            }
            camera.SetDisplayOrientation(result);
        }

        internal static string GetTmpOutputImageFilePath(int type)
        {
            return GetTmpOutputImageFilePath("tmp", type);
        }

        /// <summary>
        /// Builds the absolute path for id and type without creating the file. Example: id "42"
        /// with MEDIA_TYPE_VIDEO gives &lt;dir&gt;/VID_42.mp4. Returns null when storage is not
        /// mounted, when the directory cannot be created or when the type is unknown. This overload
        /// also handles MEDIA_TYPE_EBOOK.
        /// </summary>
        public static string GetTmpOutputImageFilePath(string id, int type)
        {
            // Check that the SDCard is mounted
            if (string.Compare(Android.OS.Environment.ExternalStorageState, Android.OS.Environment.MediaMounted, true) != 0)
            {
                return null;
            }

            FileHelper fh = new FileHelper(Application.Context);

            File mediaStorageDir = new File(fh.GetStoragePath());

            // Create the storage directory if it does not exist
            if (!mediaStorageDir.Exists())
            {
                // Mkdirs also creates missing parent directories; false means the directory could
                // not be made.
                if (!mediaStorageDir.Mkdirs())
                {
                    Log.Debug(TAG, "failed to create directory");
                    return null;
                }
            }

            // Create a media file name
            File retval;
            switch (type)
            {
                case Constants.MEDIA_TYPE_IMAGE:
                    retval = new File(mediaStorageDir.Path + File.Separator + "IMG_" + id + ".jpg");
                    break;
                case Constants.MEDIA_TYPE_THUMBNAIL:
                    retval = new File(mediaStorageDir.Path + File.Separator + "THB_" + id + ".png");
                    break;
                case Constants.MEDIA_TYPE_VIDEO:
                    retval = new File(mediaStorageDir.Path + File.Separator + "VID_" + id + ".mp4");
                    break;
                case Constants.MEDIA_TYPE_VIDEO_THUMBNAIL:
                    retval = new File(mediaStorageDir.Path + File.Separator + "VIDTHB_" + id + ".png");
                    break;
                case Constants.MEDIA_TYPE_EBOOK:
                    retval = new File(mediaStorageDir.Path + File.Separator + "EBOOK_" + id + ".epub");
                    break;              
                default:
                    return null;
            }

            return retval.AbsolutePath;
        }

        internal static File GetTmpOutputImageFile(int type)
        {
            return GetTmpOutputImageFile("tmp", type);
        }

        /// <summary>
        /// Uses the same naming as GetTmpOutputImageFilePath but returns a File and has no EBOOK
        /// case, so that type returns null here. Callers in this class call Exists on the result
        /// directly, so they need mounted storage and a type handled here.
        /// </summary>
        public static File GetTmpOutputImageFile(string id, int type)
        {
            // Check that the SDCard is mounted
            if (string.Compare(Android.OS.Environment.ExternalStorageState, Android.OS.Environment.MediaMounted, true) != 0)
            {
                return null;
            }

            FileHelper fh = new FileHelper(Application.Context);
            
            File mediaStorageDir = new File(fh.GetStoragePath());

            // Create the storage directory if it does not exist
            if (!mediaStorageDir.Exists())
            {
                if (!mediaStorageDir.Mkdirs())
                {
                    Log.Debug(TAG, "failed to create directory");
                    return null;
                }
            }

            // Create a media file name
            File retval;
            switch (type)
            {
                case Constants.MEDIA_TYPE_IMAGE:
                    retval = new File(mediaStorageDir.Path + File.Separator + "IMG_" + id + ".jpg");
                    break;
                case Constants.MEDIA_TYPE_THUMBNAIL:
                    retval = new File(mediaStorageDir.Path + File.Separator + "THB_" + id + ".png");
                    break;
                case Constants.MEDIA_TYPE_VIDEO:
                    retval = new File(mediaStorageDir.Path + File.Separator + "VID_" + id + ".mp4");
                    break;
                case Constants.MEDIA_TYPE_VIDEO_THUMBNAIL:
                    retval = new File(mediaStorageDir.Path + File.Separator + "VIDTHB_" + id + ".png");
                    break;               
                default:
                    return null;
            }

            return retval;
        }
        
        /// <summary>
        /// Decodes camera JPEG bytes at half resolution and crops a centred square of the shorter
        /// side. It rotates the square by orientation, writes it as a quality-100 JPEG to the tmp
        /// image file and writes a 160x160 PNG to the tmp thumbnail file. It returns true even when
        /// a target file is null and is skipped.
        /// </summary>
        internal static bool SaveTmpImageAndThumbnailForOrientation(byte[] data, float orientation)
        {
            File pictureFile = GetTmpOutputImageFile(Constants.MEDIA_TYPE_IMAGE);
            File thumbnailFile = GetTmpOutputImageFile(Constants.MEDIA_TYPE_THUMBNAIL);
            
            int w = 0;
            int h = 0;
            int x = 0;
            int y = 0;
            Bitmap tmpBitmap = null;
            Bitmap bitmap = null;
            Bitmap ThumbnailBitmap = null;
            try
            {
                BitmapFactory.Options options = new BitmapFactory.Options();
                // InSampleSize 2 halves each dimension, so the decode uses a quarter of the
                // pixels.
                options.InSampleSize = 2;
                tmpBitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length, options);
                // Afterward w holds the shorter side and h the longer one, and the crop offset is
                // half their difference along the longer axis.
                if (tmpBitmap.Width < tmpBitmap.Height)
                {
                    w = tmpBitmap.Width;
                    h = tmpBitmap.Height;
                    x = 0;
                    y = (h - w) / 2;
                }
                else
                {
                    // Example: 4000x3000 decodes to 2000x1500, which gives w=1500, h=2000 and
                    // x=250. The square then runs from x 250 to 1750.
                    w = tmpBitmap.Height;
                    h = tmpBitmap.Width;
                    y = 0;
                    x = (h - w) / 2;
                }

                //rotate
                Matrix matRotate = new Matrix();
                matRotate.PostRotate(orientation);
                

                // The matrix rotates the cropped square, and true turns on filtering while
                // transforming.
                bitmap = Bitmap.CreateBitmap(tmpBitmap, x, y, w, w, matRotate, true);
                // Recycling the source here frees its pixels before compression needs memory.
                tmpBitmap.Recycle();
                
                if (pictureFile != null)
                {
                    using (Stream fs = System.IO.File.Create(pictureFile.AbsolutePath))
                    {
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, fs);
                    }
                }
                
                if (thumbnailFile != null)
                {
                    ThumbnailBitmap = Bitmap.CreateScaledBitmap(bitmap, 160, 160, true);
                    using (Stream fs = System.IO.File.Create(thumbnailFile.AbsolutePath))
                    {
                        ThumbnailBitmap.Compress(Bitmap.CompressFormat.Png, 100, fs);
                    }
                    ThumbnailBitmap.Recycle();
                }
                return true;
            }
            catch (Java.Lang.Exception e)
            {
                Android.Util.Log.Error(TAG, e.Message);
                return false;
            }
            finally
            {
                // Every bitmap is recycled on success and failure alike, so none outlives this
                // call.
                if (tmpBitmap != null)
                {
                    tmpBitmap.Recycle();
                }
                if (bitmap != null)
                {
                    bitmap.Recycle();
                }
                if (ThumbnailBitmap != null)
                {
                    ThumbnailBitmap.Recycle();
                }
            }
        }

       /// <summary>
       /// Decodes the tmp-id file of the given type, or returns null when it does not exist.
       /// </summary>
       internal static Bitmap GetThumbnailBitmap(int type)
        {
            File f = GetTmpOutputImageFile(type);
            if (f.Exists())
            {
                return BitmapFactory.DecodeFile(f.AbsolutePath);
            }
            return null;
        }

        internal static Bitmap GetThumbnailBitmap(string id, int type)
        {
            File f = GetTmpOutputImageFile(id, type);
            if (f.Exists())
            {
                return BitmapFactory.DecodeFile(f.AbsolutePath);
            }
            return null;
        }

        /// <summary>
        /// Reads the cached tmp video thumbnail if there is one. Otherwise it builds a MiniKind
        /// frame from the tmp video and saves it as PNG, so the next call reads the file. Returns
        /// null when neither file exists.
        /// </summary>
        internal static Bitmap GetVideoBitmap()
        {
            File thumbnail = GetTmpOutputImageFile(Constants.MEDIA_TYPE_VIDEO_THUMBNAIL);
            if (thumbnail.Exists())
            {
                return BitmapFactory.DecodeFile(thumbnail.AbsolutePath);
            }
            File video = GetTmpOutputImageFile(Constants.MEDIA_TYPE_VIDEO);
            if (video.Exists())
            {
                // CreateVideoThumbnail returns null for a video it cannot read; then no thumbnail
                // is saved.
                Bitmap thumbBmp = ThumbnailUtils.CreateVideoThumbnail(video.AbsolutePath, ThumbnailKind.MiniKind);
                if (thumbBmp == null)
                {
                    return null;
                }
                using (Stream fs = System.IO.File.Create(thumbnail.AbsolutePath))
                {
                    thumbBmp.Compress(Bitmap.CompressFormat.Png, 100, fs);
                }
                return thumbBmp;
            }
            return null;
        }

        /// <summary>
        /// Reads the cached VIDTHB_ file for id, else delegates to CreateVideoThumbNail, which
        /// builds and saves one.
        /// </summary>
        internal static Bitmap GetVideoBitmap(string id, int type)
        {
            File thumbnail = GetTmpOutputImageFile(id, Constants.MEDIA_TYPE_VIDEO_THUMBNAIL);
            if (thumbnail.Exists())
            {
                return BitmapFactory.DecodeFile(thumbnail.AbsolutePath);
            }
            return CreateVideoThumbNail(id);
        }

        /// <summary>
        /// Creates and saves the thumbnail for a story's video; returns null when that video is not
        /// there or cannot be read.
        /// </summary>
        public static Bitmap CreateVideoThumbNail(string id)
        {
            File video = GetTmpOutputImageFile(id, Constants.MEDIA_TYPE_VIDEO);
            if (video.Exists())
            {
                File thumbnail = GetTmpOutputImageFile(id, Constants.MEDIA_TYPE_VIDEO_THUMBNAIL);
                Bitmap thumbBmp = ThumbnailUtils.CreateVideoThumbnail(video.AbsolutePath, ThumbnailKind.MiniKind);
                if (thumbBmp == null)
                {
                    return null;
                }

                // File.Create overwrites any thumbnail already at this path.
                using (Stream fs = System.IO.File.Create(thumbnail.AbsolutePath))
                {
                    thumbBmp.Compress(Bitmap.CompressFormat.Png, 100, fs);
                }
                return thumbBmp;
            }

            return null;
        }

        /// <summary>
        /// Copies a chosen file into the tmp video slot when mediaType is MEDIA_TYPE_VIDEO, and
        /// into the tmp image slot otherwise. The old thumbnail is deleted only when the old main
        /// file exists. For a video, that deletion makes GetVideoBitmap build a fresh thumbnail.
        /// </summary>
        public static void SaveSelectedMediaAsTmp(string path, int mediaType)
        {
            string outPath = "";
            if (mediaType == Constants.MEDIA_TYPE_VIDEO)
            {
                outPath = GetTmpOutputImageFilePath(Constants.MEDIA_TYPE_VIDEO);
                if (System.IO.File.Exists(outPath))
                {
                    System.IO.File.Delete(outPath);
                    System.IO.File.Delete(GetTmpOutputImageFilePath(Constants.MEDIA_TYPE_VIDEO_THUMBNAIL));
                }
            }
            else
            {
                outPath = GetTmpOutputImageFilePath(Constants.MEDIA_TYPE_IMAGE);
                string thumbPath = GetTmpOutputImageFilePath(Constants.MEDIA_TYPE_THUMBNAIL);
                if (System.IO.File.Exists(outPath))
                {
                    System.IO.File.Delete(outPath);
                    System.IO.File.Delete(thumbPath);
                }
                // The image thumbnail is a byte-for-byte copy of the source, not a scaled image.
                System.IO.File.WriteAllBytes(thumbPath, System.IO.File.ReadAllBytes(path));
            }
            System.IO.File.WriteAllBytes(outPath, System.IO.File.ReadAllBytes(path));
        }

        /// <summary>
        /// Renames each of the four tmp files that exists to its name under id, so a later capture
        /// under "tmp" starts empty. A rename that returns false leaves that tmp file where it is.
        /// </summary>
        internal static void MoveTmpImageVideoAndThumbnails(string id)
        {
            File tmp = GetTmpOutputImageFile(Constants.MEDIA_TYPE_IMAGE);
            if (tmp.Exists())
            {
                File newFile = GetTmpOutputImageFile(id, Constants.MEDIA_TYPE_IMAGE);
                tmp.RenameTo(newFile);
            }
            File tmpThumb = GetTmpOutputImageFile(Constants.MEDIA_TYPE_THUMBNAIL);
            if (tmpThumb.Exists())
            {
                File newTmpThumbFile = GetTmpOutputImageFile(id, Constants.MEDIA_TYPE_THUMBNAIL);
                tmpThumb.RenameTo(newTmpThumbFile);
            }

            File tmpVideo = GetTmpOutputImageFile(Constants.MEDIA_TYPE_VIDEO);
            if (tmpVideo.Exists())
            {
                File newVideoFile = GetTmpOutputImageFile(id, Constants.MEDIA_TYPE_VIDEO);
                tmpVideo.RenameTo(newVideoFile);
            }

            File tmpVideoThumb = GetTmpOutputImageFile(Constants.MEDIA_TYPE_VIDEO_THUMBNAIL);
            if (tmpVideoThumb.Exists())
            {
                File newVideoThumbFile = GetTmpOutputImageFile(id, Constants.MEDIA_TYPE_VIDEO_THUMBNAIL);
                tmpVideoThumb.RenameTo(newVideoThumbFile);
            }
        }

        /// <summary>
        /// Only the tmp image or tmp video counts; thumbnails alone give false.
        /// </summary>
        internal static bool hasTmpFiles()
        {

            File pictureFile = GetTmpOutputImageFile(Constants.MEDIA_TYPE_IMAGE);
            if (pictureFile.Exists())
            {
                return true;
            }

            File videoFile = GetTmpOutputImageFile(Constants.MEDIA_TYPE_VIDEO);
            if (videoFile.Exists())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes the full image and video for storyId and leaves the THB_ and VIDTHB_ thumbnails
        /// in place.
        /// </summary>
        internal static void RemoveLargeFiles(string storyId)
        {
            File fileI = GetTmpOutputImageFile(storyId, Constants.MEDIA_TYPE_IMAGE);
            if (fileI.Exists())
            {
                fileI.Delete();
            }

            File fileV = GetTmpOutputImageFile(storyId, Constants.MEDIA_TYPE_VIDEO);
            if (fileV.Exists())
            {
                fileV.Delete();
            }
        }

        /// <summary>
        /// Deletes all four tmp media files that exist; EBOOK files are not touched.
        /// </summary>
        internal static void RemoveTmpFiles()
        {
            File fileI = GetTmpOutputImageFile(Constants.MEDIA_TYPE_IMAGE);
            if (fileI.Exists())
            {
                fileI.Delete();
            }

            File fileIt = GetTmpOutputImageFile(Constants.MEDIA_TYPE_THUMBNAIL);
            if (fileIt.Exists())
            {
                fileIt.Delete();
            }

            File fileV = GetTmpOutputImageFile(Constants.MEDIA_TYPE_VIDEO);
            if (fileV.Exists())
            {
                fileV.Delete();
            }

            File fileVt = GetTmpOutputImageFile(Constants.MEDIA_TYPE_VIDEO_THUMBNAIL);
            if (fileVt.Exists())
            {
                fileVt.Delete();
            }
        }

        /// <summary>
        /// Computes the same angle as SetCameraDisplayOrientation with the display rotation taken
        /// as 0. Example: a front sensor at 270 gives (360-270)%360=90, and a back sensor at 90
        /// gives 90.
        /// </summary>
        internal static int GetCameraRotation(int cameraId)
        {
            Camera.CameraInfo info = new Camera.CameraInfo();
            Camera.GetCameraInfo(cameraId, info);


            int result;
            if (info.Facing == CameraFacing.Front)
            {
                result = (info.Orientation) % 360;
                result = (360 - result) % 360;  // compensate the mirror
            }
            else
            {  // back-facing
                result = (info.Orientation + 360) % 360;
            }
            return result;
        }

        /// <summary>
        /// Returns true only when RecordAudio and Camera are both granted. Otherwise it requests
        /// the missing ones with request code 99 and returns false. The user's answer arrives later
        /// in the activity's permission result callback.
        /// </summary>
        public static bool VerifyCameraPermissions(Activity activity)
        {
            List<string> requiredPermissions = new List<string>();
            if (activity.CheckSelfPermission(Android.Manifest.Permission.RecordAudio) != Permission.Granted)
            {
                requiredPermissions.Add(Android.Manifest.Permission.RecordAudio);
            }
            if (activity.CheckSelfPermission(Android.Manifest.Permission.Camera) != Permission.Granted)
            {
                requiredPermissions.Add(Android.Manifest.Permission.Camera);
            }
#pragma warning disable CA1416
            if(requiredPermissions.Count > 0)
            {
                int requestCode = 99;
                activity.RequestPermissions(requiredPermissions.ToArray(), requestCode);
                return false;
            }
#pragma warning restore CA1416
            return true;
        }

        /// <summary>
        /// Reads "DontShowHelp" from the "CalraraPrefs" group. Help is shown unless the value
        /// equals "true" exactly; the check is case-sensitive, and a missing value means help is
        /// shown.
        /// </summary>
        public static async Task<bool> shouldShowHelpAsync()
        {
            IKeyValueStore ikv = KeyValueStoreFactory.EditGroup("CalraraPrefs");
            var retVar = await ikv.GetAsync("DontShowHelp");
            return retVar == null || !retVar.Equals("true");
        }

        /// <summary>
        /// Copies the audio and video samples from the nearest key frame at or before startMs up to
        /// endMs into a new MP4 next to the input, and returns that path, or null when the copy
        /// fails. This runs on the calling thread. A zero endMs copies to the end.
        /// </summary>
        public static String TrimVideo(int startMs, int endMs, string inputPath)
        {
            MediaExtractor mediaExtractor = new MediaExtractor();
            mediaExtractor.SetDataSource(inputPath);

            int numTracks = mediaExtractor.TrackCount;

            MediaMuxer mediaMuxer;
            string outPath = GetOutputPath(inputPath);
            mediaMuxer = new MediaMuxer(outPath, MuxerOutputType.Mpeg4);
            Dictionary<int, int> indexMap = new Dictionary<int, int>(numTracks);

            int bufferSize = -1;
            // Every audio and video track is selected and added to the muxer. indexMap maps
            // extractor track indexes to muxer track indexes. Other tracks are not selected, so
            // the extractor never returns their samples.
            for (int i = 0; i < numTracks; i++)
            {
                MediaFormat format = mediaExtractor.GetTrackFormat(i);
                String mime = format.GetString(MediaFormat.KeyMime);
                bool selectCurrentTrack = false;
                if (mime.StartsWith("audio/"))
                {
                    selectCurrentTrack = true;
                }
                else if (mime.StartsWith("video/"))
                {
                    selectCurrentTrack = true;
                }

                if (selectCurrentTrack)
                {
                    mediaExtractor.SelectTrack(i);
                    int dstIndex = mediaMuxer.AddTrack(format);
                    indexMap.Add(i, dstIndex);
                    if (format.ContainsKey(MediaFormat.KeyMaxInputSize))
                    {
                        int newSize = format.GetInteger(MediaFormat.KeyMaxInputSize);
                        // The buffer must hold the largest sample of any selected track, so it
                        // keeps the maximum declared size.
                        bufferSize = newSize > bufferSize ? newSize : bufferSize;
                    }
                }
            }

            // This fallback applies when no selected track declares a maximum input size.
            if (bufferSize < 0)
            {
                bufferSize = 1337;
            }

            // The source rotation becomes the muxer's orientation hint, which MediaMuxer accepts
            // only before Start.
            MediaMetadataRetriever mmr = new MediaMetadataRetriever();
            mmr.SetDataSource(inputPath);
            String degreesStr = mmr.ExtractMetadata(MetadataKey.VideoRotation);
            mmr.Release();
            if (degreesStr != null)
            {
                int rotationDegrees = int.Parse(degreesStr);
                if (rotationDegrees >= 0)
                {
                    mediaMuxer.SetOrientationHint(rotationDegrees);
                }
            }


            // Set up the orientation and starting time for extractor.
            if (startMs > 0)
            {
                // Converts milliseconds to the extractor's microseconds: 1500 ms becomes 1,500,000
                // µs.
                mediaExtractor.SeekTo(startMs * 1000L, MediaExtractorSeekTo.ClosestSync);
            }
            int offset = 0;
            int trackIndex = -1;
            Java.Nio.ByteBuffer dstBuf = Java.Nio.ByteBuffer.Allocate(bufferSize);
            MediaCodec.BufferInfo bufferInfo = new MediaCodec.BufferInfo();
#pragma warning disable CA1416
            try
            {
                mediaMuxer.Start();
                while (true)
                {
                    // offset stays 0, so each sample overwrites the start of the same buffer
                    // before it is written out.
                    bufferInfo.Offset = offset;
                    bufferInfo.Size = mediaExtractor.ReadSampleData(dstBuf, offset);
                    // A negative size means the extractor has no more samples.
                    if (bufferInfo.Size < 0)
                    {
                        bufferInfo.Size = 0;
                        break;
                    }
                    else
                    {
                        bufferInfo.PresentationTimeUs = mediaExtractor.SampleTime;
                        // Example: endMs 5000 stops at the first sample later than 5,000,000 µs.
                        // Tracks are interleaved, so the first late sample from any track ends the
                        // whole copy.
                        if (endMs > 0 && bufferInfo.PresentationTimeUs > endMs * 1000L)
                        {
                            System.Console.WriteLine("The current sample is over the trim end time.");
                            break;
                        }
                        else
                        {
                            bufferInfo.Flags = ConvertMediaExtractorSampleFlagsToMediaCodecBufferFlags(mediaExtractor.SampleFlags);
                            trackIndex = mediaExtractor.SampleTrackIndex;
                            // Samples go to the muxer track mapped from their extractor track.
                            mediaMuxer.WriteSampleData(indexMap[trackIndex], dstBuf, bufferInfo);
                            mediaExtractor.Advance();
                        }
                    }
                }
                // Stop throws when no sample was written; that case is caught below as a malformed
                // file, and null is returned instead of the path.
                mediaMuxer.Stop();
            }
            catch (Java.Lang.IllegalStateException e)
            {
                System.Console.WriteLine("The source video file is malformed: " + e.Message);
                outPath = null;
            }
            finally
            {
                // Both objects are released on success and on failure alike.
                mediaMuxer.Release();
                mediaExtractor.Release();
            }
#pragma warning restore CA1416
            return outPath;
        }

        /// <summary>
        /// Inserts "_trimmed" before the last dot: "/a/clip.mp4" becomes "/a/clip_trimmed.mp4". A
        /// path without a dot gives LastIndexOf -1, and Substring then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static String GetOutputPath(String inputPath)
        {
            int dotPosition = inputPath.LastIndexOf('.');
            return inputPath.Substring(0, dotPosition) + "_trimmed" + inputPath.Substring(dotPosition);
        }

        /// <summary>
        /// Sync maps to KeyFrame, while None and Encrypted map to None. Any other value, including
        /// combined flags, throws NotImplementedException, which TrimVideo does not catch.
        /// </summary>
        private static MediaCodecBufferFlags ConvertMediaExtractorSampleFlagsToMediaCodecBufferFlags(MediaExtractorSampleFlags mediaExtractorSampleFlag)
        {
            switch (mediaExtractorSampleFlag)
            {
                case MediaExtractorSampleFlags.None:
                    return MediaCodecBufferFlags.None;
                case MediaExtractorSampleFlags.Encrypted:
                    return MediaCodecBufferFlags.None;
                case MediaExtractorSampleFlags.Sync:
                    return MediaCodecBufferFlags.KeyFrame;
                default:
                    throw new NotImplementedException("ConvertMediaExtractorSampleFlagsToMediaCodecBufferFlags");
            }
        }

        /// <summary>
        /// FileInfo.Length throws FileNotFoundException when the path does not exist.
        /// </summary>
        public static String GetFormattedFileSizeByPath(string path)
        {
            FileInfo fi = new FileInfo(path);
            long byteCount = fi.Length;
            return GetFormattedFileSize(byteCount);
        }

        /// <summary>
        /// Picks the largest binary unit not above the absolute value. It shifts by ten bits fewer
        /// than that unit, then divides by 1024 to keep one decimal. Example: 1,572,864 bytes is at
        /// least M, &gt;&gt;10 gives 1536, and /1024 gives 1.5, which prints "1.5 MB". Below 1024,
        /// 512 prints "512 B".
        /// </summary>
        public static String GetFormattedFileSize(long byteCount)
        {
            const long K = 1024;
            const long M = K * K;
            const long G = M * K;
            const long T = G * K;
            const long P = T * K;
            const long E = P * K;

            // The absolute value only picks the unit; the arithmetic shift keeps the sign, so
            // negative sizes print with a minus sign.
            long absByteCount = (byteCount < 0 ? -byteCount : byteCount);
            String unit;
            double result;
            if (absByteCount >= E)
            {   // Exa
                unit = "EB";
                result = (byteCount >> 50);
            }
            else if (absByteCount >= P)
            {   // Peta
                unit = "PB";
                result = (byteCount >> 40);
            }
            else if (absByteCount >= T)
            {   // Tera
                unit = "TB";
                result = (byteCount >> 30);
            }
            else if (absByteCount >= G)
            {   // Giga
                unit = "GB";
                result = (byteCount >> 20);
            }
            else if (absByteCount >= M)
            {   // Mega
                unit = "MB";
                result = (byteCount >> 10);
            }
            else if (absByteCount >= K)
            {   // Kilo
                unit = "KB";
                result = byteCount;
            }
            else
            {
                return byteCount.ToString("0 B");  // Byte
            }
            result = (result / K);
            // "0.#" prints at most one decimal and drops a zero decimal, so 2048 bytes becomes "2
            // KB".
            return result.ToString("0.# ") + unit;
        }
    }
}
