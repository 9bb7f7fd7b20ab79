/*
 * Story shapes: a base record with owner, spotlight flag, text, optional book and video image ids,
 * watermark and ITemporal timestamps; a model adding its shares; and a details model adding the
 * owner, the book image and the video as objects, media URLs and a download switch.
 */
using System;
using System.Collections.Generic;

namespace Calrara.Sdk.Models.V1
{
    public class StoryBase : ITemporal
    {
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "ID")]
        public Guid id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "User ID")]
        public Guid account_id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Is Spotlight")]
        public bool? is_spotlight { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Title")]
        public string title { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Description")]
        public string description { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Book image ID")]
        public Guid? book_image_id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Video image ID")]
        public Guid? video_image_id { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Frame Watermark")]
        public string frame_watermark { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Created date")]
        public DateTime created { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Updated date")]
        public DateTime updated { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Deleted date")]
        public DateTime? deleted { get; set; }
    }

    public class StoryModel : StoryBase
    {
        /// <summary>
        /// Preserve keeps the parameterless constructor for reflection-based creation.
        /// </summary>
        [Android.Runtime.Preserve]
        public StoryModel() { }
        public ICollection<ShareModel> shares { get; set; }

    }

    public class StoryDetailsModel : StoryModel
    {
        [Android.Runtime.Preserve]
        public StoryDetailsModel() { }

        public AccountModel account { get; set; }

        public ImageModel book_image { get; set; }

        /// <summary>
        /// Typed VideoModel, not ImageModel, though paired with video_image_id.
        /// </summary>
        public VideoModel video_image { get; set; }

        public string book_image_url { get; set; }

        /// <summary>
        /// Several video URLs go in a list, while the download, thumbnail and book URLs each hold
        /// one.
        /// </summary>
        public List<string> video_urls { get; set; }
         
        public string video_download_url { get; set; }
        
        public string video_thumbnail_url { get; set; }
        
        public string video_book_url { get; set; }

        /// <summary>
        /// Derived, not stored: true only when video_book_url has text, so null or "" gives false.
        /// </summary>
        public bool display_reader => !string.IsNullOrEmpty(video_book_url);
 

        public bool should_disable_video_download { get; set; }
    }
}
