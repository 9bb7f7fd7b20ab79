/*
 * Lists roles with Display names and fixed values in steps of ten, jumping from 50 to 110.
 */
using System.ComponentModel.DataAnnotations;

namespace Calrara.Sdk.Models.V1
{
    public enum StandardRoles
    {
        /// <summary>
        /// Fixed values keep stored numbers meaning the same role if members are reordered.
        /// </summary>
        [Display(Name = "Service member")]
        service_member = 10,
        [Display(Name = "Military spouse")]
        military_spouse = 20,
        [Display(Name = "Family member")]
        family_member = 30,
        [Display(Name = "Civilian")]
        civilian = 40,
        [Display(Name = "Facilitator")]
        Facilitator = 50,
        [Display(Name = "Administrator")]
        Administrator = 110,
        [Display(Name = "Operations")]
        ops = 120,
        [Display(Name = "Support")]
        support = 130
    }
}
