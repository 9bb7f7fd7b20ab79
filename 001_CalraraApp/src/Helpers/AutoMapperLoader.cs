/*
 * Builds the global AutoMapper configuration for the client: Initialize registers six fixed
 * mapping profiles into the static Mapper and then validates every map. Validation makes a
 * destination member left unmapped fail at startup rather than at first use. GetProfiles scans an
 * assembly for Profile subclasses and creates an instance of each.
 */
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using AutoMapper;

using Calrara.Sdk;
using Calrara.App.Models.View;
using Calrara.App.Models.Mappings;

namespace Calrara.App.Helpers
{
    public class AutoMapperLoader
    {
        // Initialize list of profiles
        public static void Initialize<T>()
        {
            // Get all profiles for client
            var profiles = GetProfiles<T>();
            AutoMapper.Mappers.EnumToEnumMapper.Map<DummyEnum, DummyEnum>(DummyEnum.none);

            // Custom profiles for client
            Mapper.Initialize(c =>
            {
                c.AddProfile<AccountMappingsV1>();
                c.AddProfile<ImageMappingsV1>();
                c.AddProfile<VideoMappingsV1>();
                c.AddProfile<StoryMappingsV1>();
                c.AddProfile<ContactMappingsV1>();
                c.AddProfile<ShareMappingsV1>();
            });

            // Validate Maps
            Mapper.AssertConfigurationIsValid();
        }

        // get list of profiles from a assembly
        public static List<Profile> GetProfiles<T>()
        {
            return GetProfiles(typeof(T).GetTypeInfo().Assembly);
        }

        public static List<Profile> GetProfiles(Assembly assembly)
        {
            // Only types assignable to Profile that have a public parameterless constructor pass
            // the filter, and each one is constructed here, so its CreateMap calls run at this
            // point.
            return assembly.GetTypes()
                .Where(t => typeof(Profile).IsAssignableFrom(t) && t.GetConstructor(System.Type.EmptyTypes) != null)
                .Select(System.Activator.CreateInstance)
                .Cast<Profile>()
                .Distinct()
                .ToList();
        }
    }
}
