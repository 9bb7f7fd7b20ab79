/*
 * Maps the account table, adding to AccountBase the local sync state and the profile_image and
 * stories navigations.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Calrara.Sdk;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models
{
    [Table("account")]
    public class Account : AccountBase, IClientTemporal
    {
        public ClientStatus client_status { get; set; }
        public bool ready_to_upload { get; set; }

        public Image profile_image { get; set; }
        public ICollection<Story> stories { get; set; }
    }
}
