/*
 * Adds the device file path, client_path, to ImageDetailsModel.
 */
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models.View
{
    public class ImageClientModel : ImageDetailsModel
    {
        public string client_path { get; set; }
    }
}
