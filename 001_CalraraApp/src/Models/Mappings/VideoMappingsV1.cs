/*
 * Defines how video data moves between VideoModel, VideoClientModel, VideoBookClientModel,
 * VideoDetailsModel and Video. Client-side members are ignored where the source cannot supply
 * them. The sources member is copied explicitly into Video and VideoDetailsModel but ignored in
 * the maps to and from VideoClientModel.
 */
using AutoMapper;

using Calrara.Sdk;
using Calrara.Sdk.Models.V1;
using Calrara.App.Models.View;

namespace Calrara.App.Models.Mappings
{
    // AutoMapper map configuration
    public class VideoMappingsV1 : Profile
    {
        public VideoMappingsV1()
        {
            CreateMap<VideoModel, Video>()
                .ForMember(d => d.client_status, o => o.Ignore())
                .ForMember(d => d.ready_to_upload, o => o.Ignore())
                .ForMember(d => d.client_path, o => o.Ignore())
                .ForMember(d => d.account, o => o.Ignore())
                .ForMember(d => d.sources, o => o.MapFrom(v => v.sources));

            // Because sources is ignored in both directions between Video and VideoClientModel, it
            // never travels through the client model.
            CreateMap<VideoClientModel, Video>()
                .ForMember(d => d.client_status, o => o.Ignore())
                .ForMember(d => d.ready_to_upload, o => o.Ignore())
                .ForMember(d => d.account, o => o.Ignore())
                .ForMember(d => d.sources, o => o.Ignore());

            CreateMap<Video, VideoModel>()
                .Include<Video, VideoDetailsModel>();

            CreateMap<Video, VideoClientModel>()
                .ForMember(d => d.sources, o => o.Ignore());

            CreateMap<VideoModel, VideoClientModel>()
                .ForMember(d => d.client_path, o => o.Ignore())
                .ForMember(d => d.account, o => o.Ignore());

            // Only content_file needs ignoring, so every other member of the book model is filled
            // by name from the client video.
            CreateMap<VideoClientModel, VideoBookClientModel>()
                .ForMember(d => d.content_file, o => o.Ignore());

            CreateMap<Video, VideoDetailsModel>()
                .ForMember(d => d.account, o => o.MapFrom(s => s.account))
                .ForMember(d => d.sources, o => o.MapFrom(s => s.sources));
        }
    }
}
