using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Calrara.Sdk;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models
{
    [Table("story")]
    public class Story : StoryBase, IClientTemporal
    {
        public ClientStatus client_status { get; set; }
        public bool ready_to_upload { get; set; }

        public Account account { get; set; }
        public Image book_image { get; set; }
        public Video video_image { get; set; }
        /// <summary>
        /// Never null, so a story read without its shares can still take new ones.
        /// </summary>
        public ICollection<Share> shares { get; set; } = new List<Share>();
    }
}
