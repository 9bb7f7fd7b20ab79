/*
 * Image shapes: a base record with the owning account id, original and thumbnail paths and
 * ITemporal timestamps; a model that only adds a preserved constructor; and a details model
 * carrying the owning account as an object.
 */
using System;

namespace Calrara.Sdk.Models.V1
{

    public class ImageBase : ITemporal
    {
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "ID")]
        public Guid id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "User ID")]
        public Guid account_id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Original path")]
        public string original_path { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Thumbnail path")]
        public string original_thumbnail_path { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Created date")]
        public DateTime created { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Updated date")]
        public DateTime updated { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Deleted date")]
        public DateTime? deleted { get; set; }
    }

    public class ImageModel : ImageBase
    {
        /// <summary>
        /// Preserve keeps the parameterless constructor for reflection-based creation.
        /// </summary>
        [Android.Runtime.Preserve]
        public ImageModel() { }
    }

    public class ImageDetailsModel : ImageModel
    {
        [Android.Runtime.Preserve]
        public ImageDetailsModel() { }

        /// <summary>
        /// The owner as a full AccountModel alongside account_id.
        /// </summary>
        public AccountModel account { get; set; }
    }
}
