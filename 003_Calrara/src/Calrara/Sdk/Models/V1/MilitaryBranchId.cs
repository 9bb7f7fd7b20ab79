/*
 * Lists the branches with Display names; values count up from none at 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Calrara.Sdk.Models.V1
{
    public enum MilitaryBranchId
    {
        /// <summary>
        /// As the zero value, none is also what an unset field holds.
        /// </summary>
        [Display(Name = "")]
        none = 0,
        [Display(Name = "Army")]
        army,
        [Display(Name = "Navy")]
        navy,
        [Display(Name = "Air Force")]
        air_force,
        [Display(Name = "Marine Corps")]
        marine_corps,
        [Display(Name = "Coast Guard")]
        coast_guard
    }
}
