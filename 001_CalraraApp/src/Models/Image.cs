/*
 * Maps the image table, adding to ImageBase the sync state, the file's path on the device and the
 * owning account.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Calrara.Sdk;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models
{
    [Table("image")]
    public class Image : ImageBase, IClientTemporalImage
    {
        public ClientStatus client_status { get; set; }
        public bool ready_to_upload { get; set; }
        public string client_path { get; set; }

        public Account account { get; set; }
    }
}
