/*
 * Maps the contact table, adding sync state, a selection flag and two Account links: the owner by
 * account_id and the optional contact_account_id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Calrara.Sdk;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models
{
    [Table("contact")]
    public class Contact : ContactBase, IClientTemporal
    {
        public ClientStatus client_status { get; set; }
        public bool ready_to_upload { get; set; }
        public bool isSelected { get; set; }

        public Account account { get; set; }
        public Account contact_account { get; set; }
    }
}
