/*
 * Maps VideoFrameModel to the video_frame table, adding the Guid id used as its key.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models
{
    [Table("video_frame")]
    public class VideoFrame : VideoFrameModel
    {
        public Guid id { get; set; }
    }
}
