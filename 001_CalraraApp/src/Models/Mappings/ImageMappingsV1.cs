/*
 * Defines how image data moves between ImageModel, ImageClientModel, ImageDetailsModel and Image.
 * Members the source cannot fill are ignored explicitly, because the loader's configuration check
 * rejects unmapped destination members.
 */
using AutoMapper;

using Calrara.Sdk;
using Calrara.Sdk.Models.V1;
using Calrara.App.Models.View;

namespace Calrara.App.Models.Mappings
{
    // AutoMapper map configuration
    public class ImageMappingsV1 : Profile
    {
        public ImageMappingsV1()
        {
            CreateMap<ImageModel, Image>()
                .ForMember(d => d.client_status, o => o.Ignore())
                .ForMember(d => d.ready_to_upload, o => o.Ignore())
                .ForMember(d => d.client_path, o => o.Ignore())
                .ForMember(d => d.account, o => o.Ignore());

            // Unlike the ImageModel map, this map does not ignore client_path, so it is copied by
            // name from the client model.
            CreateMap<ImageClientModel, Image>()
                .ForMember(d => d.client_status, o => o.Ignore())
                .ForMember(d => d.ready_to_upload, o => o.Ignore())
                .ForMember(d => d.account, o => o.Ignore());

            // Include makes the ImageDetailsModel map inherit this one, and that map is used when
            // the destination is the derived type.
            CreateMap<Image, ImageModel>()
                .Include<Image, ImageDetailsModel>();

            CreateMap<ImageModel, ImageClientModel>()
                .ForMember(d => d.client_path, o => o.Ignore())
                .ForMember(d => d.account, o => o.Ignore());

            CreateMap<Image, ImageClientModel>();

            CreateMap<Image, ImageDetailsModel>()
                .ForMember(d => d.account, o => o.MapFrom(s => s.account));
        }
    }
}
