/*
 * Maps the video table, adding sync state and device path to VideoBase; sources loads
 * VideoSourceModel rows linked by their Videoid column, not video_source rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Calrara.Sdk;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models
{
    [Table("video")]
    public class Video : VideoBase, IClientTemporalImage
    {
        public ClientStatus client_status { get; set; }
        public bool ready_to_upload { get; set; }
        public string client_path { get; set; }

        public Account account { get; set; }
        public ICollection<VideoSourceModel> sources { get; set; }
    }
}
