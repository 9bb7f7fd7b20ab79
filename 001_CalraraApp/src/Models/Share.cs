/*
 * Maps the share table; each share links one contact to one story, and both links are required.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models
{
    [Table("share")]
    public class Share : ShareBase
    {
        public Contact contact { get; set; }
        public Story story { get; set; }
    }
}
