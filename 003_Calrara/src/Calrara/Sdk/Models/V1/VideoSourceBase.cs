/*
 * One stored source of a video: its path and content type under a video id, with virtual ids and
 * ITemporal timestamps.
 */
using System;

namespace Calrara.Sdk.Models.V1
{

    public class VideoSourceBase : ITemporal
    {
        public virtual Guid id { get; set; }

        public virtual Guid video_id { get; set; }

        public virtual string path { get; set; }

        public virtual string content_type { get; set; }

        public DateTime created { get; set; }
        public DateTime updated { get; set; }
        public DateTime? deleted { get; set; }
    }
}
