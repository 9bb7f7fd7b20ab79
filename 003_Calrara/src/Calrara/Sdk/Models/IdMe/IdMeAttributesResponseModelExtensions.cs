using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calrara.Sdk.Models.IdMe
{
    /// <summary>
    /// Useful extensions for <see cref="IdMeAttributesResponseModel"/>.
    /// </summary>
    public static class IdMeAttributesResponseModelExtensions
    {
        /// <summary>
        /// A list of converters from the described group [e.g. military, employee] to the appropriate base class for that group.
        /// </summary>
        private static readonly Dictionary<string, Func<IdMeStatus, IdMeAttributesResponseModel, IdMeCommonAttributesModel>> _attributeCoverters = new Dictionary<string, Func<IdMeStatus, IdMeAttributesResponseModel, IdMeCommonAttributesModel>>
        {
            {"military", ConvertToMilitaryModelOrDefault},
            {"employee", ConvertToEmployeeModelOrDefault}
        };

        /// <summary>
        /// Converts the <see cref="IdMeAttributesResponseModel"/> to it's expected attributes model.
        /// </summary>
        /// <param name="attributesResponse"></param>
        /// <returns>The model described by the attributes.</returns>
        public static IdMeCommonAttributesModel ToAttributesModel(this IdMeAttributesResponseModel attributesResponse)
        {
            // Stays null unless a group converter is found and returns a model, which triggers the
            // common-model fallback below.
            IdMeCommonAttributesModel mapped = default(IdMeCommonAttributesModel);

            // Only the first status entry decides the group, and a missing or empty status array
            // goes straight to the fallback.
            if (attributesResponse?.status?.Length > 0)
            {
                var status = attributesResponse.status.First();

                // Group lookup is case-sensitive and exact, so only "military" and "employee"
                // reach a specific model. Any other group falls through to the common model.
                if (_attributeCoverters.TryGetValue(status.group, out var converter))
                {
                    // The military converter returns null for subgroups it does not recognise,
                    // which leaves the fallback to run.
                    mapped = converter(status, attributesResponse);
                }
            }

            // Every path that produced no specific model ends here, so callers get a populated
            // common model instead of null.
            if (mapped == null)
            {
                // The common model still receives the base attributes and the group, subgroups and
                // verified values from the first status.
                mapped = attributesResponse.CopyToModel(new IdMeCommonAttributesModel());
            }

            return mapped;
        }

        /// <summary>
        /// Extension method to copy all properties of <see cref="IdMeAttribute"/>s that exist on the model <paramref name="model"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="attributesResponse"></param>
        /// <param name="model"></param>
        /// <returns>The populated model.</returns>
        private static T CopyToModel<T>(this IdMeAttributesResponseModel attributesResponse, T model) where T : IdMeCommonAttributesModel
        {
            // Reads the runtime type's properties rather than those of T, so subclass fields are
            // filled even when T is the base type.
            var allModelProperties = model.GetType().GetProperties();

            foreach (var prop in allModelProperties)
            {
                // Attribute handles must match property names exactly, including case. For
                // example, handle "fname" sets fname but "FName" sets nothing.
                foreach (var attr in attributesResponse.attributes)
                {
                    if (prop.Name == attr.handle)
                    {
                        // Every value is assigned as a string, so each matched property must be a
                        // string. The models shown declare only string handle properties.
                        prop.SetValue(model, attr.value);
                        // With duplicate handles, the first one in the array wins.
                        break;
                    }
                }
            }

            // The status is copied after the attributes, so group, subgroups and verified
            // overwrite any attribute that shares those handles.
            if (attributesResponse.status?.Length > 0)
            {
                var status = attributesResponse.status.First();

                model.group = status.group;
                // Flattens the subgroups array into one comma-separated string. For example,
                // ["Service Member","Veteran"] becomes "Service Member,Veteran".
                model.subgroups = status.subgroups == null ? null : String.Join(",", status.subgroups);
                model.verified = status.verified;
            }

            return model;
        }

        /// <summary>
        /// Inspects the <see cref="IdMeStatus"/> and <see cref="IdMeAttributesResponseModel"/> to determine which military status model to return. If it's unknown null is returned.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="attributesResponse"></param>
        /// <returns></returns>
        private static IdMeCommonAttributesModel ConvertToMilitaryModelOrDefault(IdMeStatus status, IdMeAttributesResponseModel attributesResponse)
        {
            // Null is the signal to the caller that the military subgroup was not recognised.
            IdMeCommonAttributesModel mapped = default(IdMeCommonAttributesModel);

            // Checks run in order, so a status listing both "Service Member" and "Military Spouse"
            // maps to the service-member model. Matching ignores case.
            if (status.subgroups?.Contains("Service Member", StringComparer.OrdinalIgnoreCase) == true)
            {
                // The veteran and retiree subclasses are never produced here. Service members get
                // the base military model.
                mapped = attributesResponse.CopyToModel(new IdMeServiceMemberAttributesModel());
            }
            else if (status.subgroups?.Contains("Military Spouse", StringComparer.OrdinalIgnoreCase) == true)
            {
                mapped = attributesResponse.CopyToModel(new IdMeMilitarySpouseAttributesModel());
            }
            else if (status.subgroups?.Contains("Military Family", StringComparer.OrdinalIgnoreCase) == true)
            {
                mapped = attributesResponse.CopyToModel(new IdMeMilitaryFamilyAttributesModel());
            }

            return mapped;
        }

        /// <summary>
        /// Inspects the <see cref="IdMeStatus"/> and <see cref="IdMeAttributesResponseModel"/> to build the employee status model.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="attributesResponse"></param>
        /// <returns></returns>
        private static IdMeCommonAttributesModel ConvertToEmployeeModelOrDefault(IdMeStatus status, IdMeAttributesResponseModel attributesResponse)
        {
            // Employees have no extra fields, so the only difference from the fallback is the
            // runtime type.
            return attributesResponse.CopyToModel(new IdMeEmployeeAttributesModel());
        }
    }
}
