/*
 * Maps VideoSourceBase unchanged to the video_source table, which the model links to no other
 * table.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models
{
    [Table("video_source")]
    public class VideoSource : VideoSourceBase
    {
    }
}
