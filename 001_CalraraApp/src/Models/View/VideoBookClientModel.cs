namespace Calrara.App.Models.View
{
    /// <summary>
    /// A video with content_file, the local path of the book read in it.
    /// </summary>
    public class VideoBookClientModel : VideoClientModel
    {
        public string content_file { get; set; }
    }
}
