using Calrara.Sdk;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models.View
{
    /// <summary>
    /// A story on the upload screens; upload_status is the text shown for its state.
    /// </summary>
    public class StoryUploadModel : StoryModel
    {
        public ClientStatus client_status { get; set; }
        public bool ready_to_upload { get; set; }
        public string upload_status { get; set; }
    }
}
