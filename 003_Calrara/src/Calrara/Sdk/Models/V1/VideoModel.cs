/*
 * Video shapes: a base record with the owning account id, original, thumbnail and source paths, a
 * watermark and ITemporal timestamps; a model adding its sources; a details model adding the owner
 * as an object; and a separate frame model pairing a name with a watermark.
 */
using System;

namespace Calrara.Sdk.Models.V1
{

    public class VideoBase : ITemporal
    {
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "ID")]
        public Guid id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "User ID")]
        public Guid account_id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Original path")]
        public string original_path { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Thumbnail path")]
        public string original_thumbnail_path { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Frame Watermark")]
        public string frame_watermark { get; set; }

        /// <summary>
        /// The label reads "Source path" for book_path.
        /// </summary>
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Source path")]
        public string book_path { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Created date")]
        public DateTime created { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Updated date")]
        public DateTime updated { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Deleted date")]
        public DateTime? deleted { get; set; }
    }

    public class VideoModel : VideoBase
    {
        [Android.Runtime.Preserve]
        public VideoModel() { }

        /// <summary>
        /// Array of VideoSourceModel; null until set.
        /// </summary>
        public VideoSourceModel[] sources { get; set; }
    }

    public class VideoDetailsModel : VideoModel
    {
        [Android.Runtime.Preserve]
        public VideoDetailsModel() { }

        public AccountModel account { get; set; }
    }

    /// <summary>
    /// Not ITemporal and has no id, only a name and a watermark.
    /// </summary>
    public class VideoFrameModel
    {
        public string name { get; set; }
        public string frame_watermark { get; set; }
    }
}
