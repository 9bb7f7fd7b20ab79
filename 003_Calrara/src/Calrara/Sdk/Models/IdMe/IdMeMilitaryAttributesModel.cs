/*
 * Military-specific models that extend the common base. The mapper creates the service member,
 * spouse or family model from the status subgroup. CopyToModel fills their extra string properties
 * only when an attribute handle matches the property name exactly.
 */
namespace Calrara.Sdk.Models.IdMe
{
    /// <summary>
    /// Base military model
    /// </summary>
    public class IdMeServiceMemberAttributesModel : IdMeCommonAttributesModel
    {
        #region Military

        public string military_branch { get; set; }
        public string military_service_component { get; set; }
        public string military_service_started { get; set; }
        public string military_service_ended { get; set; }

        #endregion
    }

    public class IdMeVeteranAttributesModel : IdMeServiceMemberAttributesModel
    {

    }

    public class IdMeRetireeAttributesModel : IdMeServiceMemberAttributesModel
    {

    }

    /// <summary>
    /// Military spouse
    /// </summary>
    public class IdMeMilitarySpouseAttributesModel : IdMeCommonAttributesModel
    {
        #region MilitarySpouse

        /// <summary>
        /// These names differ from the service member ones by the member_ part. Handles are
        /// compared case-sensitively, so an attribute must use this exact spelling. The family
        /// model inherits these four properties.
        /// </summary>
        public string military_member_branch { get; set; }
        public string military_member_service_component { get; set; }
        public string military_member_service_started { get; set; }
        public string military_member_service_ended { get; set; }

        #endregion
    }

    /// <summary>
    /// Military family
    /// </summary>
    public class IdMeMilitaryFamilyAttributesModel : IdMeMilitarySpouseAttributesModel
    {

    }
}
