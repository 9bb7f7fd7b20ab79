/*
 * Contact shapes: a base record linking an owning account to an email and, optionally, to another
 * account; a plain model; and a details model that carries both accounts as objects.
 */
using System;

namespace Calrara.Sdk.Models.V1
{

    public class ContactBase : ITemporal
    {
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "ID")]
        public Guid id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "User ID")]
        public Guid account_id { get; set; }

        /// <summary>
        /// Nullable, unlike account_id, so a contact can be stored without a second account.
        /// </summary>
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Contact ID")]
        public Guid? contact_account_id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Name")]
        public string nick_name { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Email")]
        public string email { get; set; }

        /// <summary>
        /// The two hash fields have no display labels.
        /// </summary>
        public string email_hash { get; set; }

        public string activation_hash { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Created date")]
        public DateTime created { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Updated date")]
        public DateTime updated { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Deleted date")]
        public DateTime? deleted { get; set; }
    }

    public class ContactModel : ContactBase
    {
        /// <summary>
        /// Marked Preserve so the parameterless constructor is kept for reflection-based creation.
        /// </summary>
        [Android.Runtime.Preserve]
        public ContactModel() { }
    }

    public class ContactDetailsModel : ContactModel
    {
        [Android.Runtime.Preserve]
        public ContactDetailsModel() { }

        /// <summary>
        /// Full AccountModel objects for the owner and the contact account.
        /// </summary>
        public AccountModel account { get; set; }

        public AccountModel contact_account { get; set; }
    }
}
