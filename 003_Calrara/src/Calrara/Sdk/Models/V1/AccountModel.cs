/*
 * Account data shapes: a create request carrying an access token and contact fields, a base record
 * with profile, ID.me and timestamp fields, a model adding roles, and a details model adding
 * stories and the profile image object. DisplayAttribute names supply human-readable labels for
 * the fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Calrara.Sdk.Models.V1
{
    public class AccountCreateModel
    {
        public string access_token { get; set; }

        public string first_name { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string zip { get; set; }

        public string phone { get; set; }
    }

    /// <summary>
    /// Implements ITemporal through created, updated and deleted, so the ITemporalExtensions stamps
    /// apply to accounts.
    /// </summary>
    public class AccountBase : ITemporal
    {
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "ID")]
        public Guid id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "First name")]
        public string first_name { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Last name")]
        public string last_name { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Email")]
        public string email { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Phone")]
        public string phone { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Zip code")]
        public string zip { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Is guest")]
        public bool is_guest { get; set; }

        /// <summary>
        /// Optional link to another account, labelled as its facilitator.
        /// </summary>
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Facilitator ID")]
        public Guid? parent_account_id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "ID.me UUID")]
        public string idme_uuid { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "ID.me group")]
        public string idme_group { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "ID.me subgroups")]
        public string idme_subgroups { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "ID.me military branch")]
        public string military_branch { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "ID.me military status")]
        public string military_status { get; set; }

        /// <summary>
        /// Optional image id; unlike the other fields it has no display label.
        /// </summary>
        public Guid? profile_image_id { get; set; }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Created date")]
        public DateTime created { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Updated date")]
        public DateTime updated { get; set; }
        /// <summary>
        /// Null by default; SetDeletedDateTime fills it with the UTC time.
        /// </summary>
        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Deleted date")]
        public DateTime? deleted { get; set; }
    }

    public class AccountModel : AccountBase
    {
        /// <summary>
        /// The empty constructor is marked Preserve, which keeps it for tools that retain members
        /// carrying that attribute, so reflection-based creation such as deserialization can find
        /// it.
        /// </summary>
        [Android.Runtime.Preserve]
        public AccountModel() { }

        [System.ComponentModel.DataAnnotations.DisplayAttribute(Name = "Roles")]
        public StandardRoles[] roles { get; set; }
    }

    public class AccountDetailsModel : AccountModel
    {
        [Android.Runtime.Preserve]
        public AccountDetailsModel() { }

        /// <summary>
        /// Nested stories and the profile image are full objects rather than ids.
        /// </summary>
        public StoryModel[] stories { get; set; }

        public ImageModel profile_image { get; set; }
    }
}
