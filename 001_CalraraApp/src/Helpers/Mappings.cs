/*
 * Registers AutoMapper profiles that convert between the SDK's V1 models and the app's entity and
 * view models for accounts, shares, contacts and stories. Each profile adds its maps in its
 * constructor, and the maps take effect once a mapper configuration is built from these profiles.
 * A map does not write ignored members, so a new destination keeps their defaults and an existing
 * one keeps its values. Nested collections such as shares are copied through the element maps
 * defined here.
 */
using AutoMapper;
using Calrara.App.Models;
using Calrara.App.Models.View;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Helpers
{
    public class AccountMappingsV1 : Profile
    {
        public AccountMappingsV1()
        {
            // Local-state flags and the loaded stories and profile image are not taken from the
            // server model, so mapping onto an existing entity leaves them as they were.
            CreateMap<AccountModel, Account>()
                .ForMember((d) => d.client_status, (o) => o.Ignore())
                .ForMember((d) => d.ready_to_upload, (o) => o.Ignore())
                .ForMember((d) => d.stories, (o) => o.Ignore())
                .ForMember((d) => d.profile_image, (o) => o.Ignore());
            // Include makes the AccountDetailsModel map below inherit this map's settings, such as
            // ignoring roles.
            CreateMap<Account, AccountModel>()
                .Include<Account, AccountDetailsModel>()
                .ForMember((d) => d.roles, (o) => o.Ignore());
            // The details view also carries the loaded stories and profile image, while roles stay
            // unset in both account views.
            CreateMap<Account, AccountDetailsModel>()
                .ForMember((d) => d.stories, (o) => o.MapFrom((s) => s.stories))
                .ForMember((d) => d.profile_image, (o) => o.MapFrom((s) => s.profile_image))
                .ForMember((d) => d.roles, (o) => o.Ignore());
        }
    }

    public class ShareMappingsV1 : Profile
    {
        public ShareMappingsV1()
        {
            // The contact and story navigation members are not filled from the model and stay
            // unset on a newly mapped share.
            CreateMap<ShareModel, Share>()
                .ForMember((d) => d.contact, (o) => o.Ignore())
                .ForMember((d) => d.story, (o) => o.Ignore());
        }
    }

    public class ContactMappingsV1 : Profile
    {
        public ContactMappingsV1()
        {
            // A contact from the server is stored with no local state or loaded accounts.
            CreateMap<ContactModel, Contact>()
                .ForMember((d) => d.client_status, (o) => o.Ignore())
                .ForMember((d) => d.ready_to_upload, (o) => o.Ignore())
                .ForMember((d) => d.isSelected, (o) => o.Ignore())
                .ForMember((d) => d.account, (o) => o.Ignore())
                .ForMember((d) => d.contact_account, (o) => o.Ignore());
            // The reverse map relies on matching member names alone.
            CreateMap<Contact, ContactModel>();
        }
    }

    public class StoryMappingsV1 : Profile
    {
        public StoryMappingsV1()
        {
            // Server stories leave local state and navigation objects untouched but bring their
            // shares, mapped element by element.
            CreateMap<StoryModel, Story>()
                .ForMember((d) => d.client_status, (o) => o.Ignore())
                .ForMember((d) => d.ready_to_upload, (o) => o.Ignore())
                .ForMember((d) => d.account, (o) => o.Ignore())
                .ForMember((d) => d.book_image, (o) => o.Ignore())
                .ForMember((d) => d.video_image, (o) => o.Ignore())
                .ForMember((d) => d.shares, (o) => o.MapFrom((s) => s.shares));
            // Unlike the StoryModel map, client_status is not ignored here, so the upload model's
            // value is copied onto the entity.
            CreateMap<StoryUploadModel, Story>()
                .ForMember((d) => d.account, (o) => o.Ignore())
                .ForMember((d) => d.book_image, (o) => o.Ignore())
                .ForMember((d) => d.video_image, (o) => o.Ignore())
                .ForMember((d) => d.shares, (o) => o.MapFrom((s) => s.shares));
            CreateMap<Story, StoryModel>()
                .ForMember((d) => d.shares, (o) => o.MapFrom((s) => s.shares))
                .Include<Story, StoryDetailsModel>()
                .Include<Story, StoryUploadModel>();
            CreateMap<StoryDetailsModel, Story>()
                .ForMember((d) => d.account, (o) => o.Ignore())
                .ForMember((d) => d.book_image, (o) => o.Ignore())
                .ForMember((d) => d.video_image, (o) => o.Ignore())
                .ForMember((d) => d.shares, (o) => o.MapFrom((s) => s.shares))
                .ForMember((d) => d.client_status, (o) => o.Ignore())
                .ForMember((d) => d.ready_to_upload, (o) => o.Ignore());
            // The URL fields and the download flag are ignored, so this map leaves them at their
            // defaults.
            CreateMap<Story, StoryDetailsModel>()
                .ForMember((d) => d.account, (o) => o.MapFrom((s) => s.account))
                .ForMember((d) => d.book_image, (o) => o.MapFrom((s) => s.book_image))
                .ForMember((d) => d.video_image, (o) => o.MapFrom((s) => s.video_image))
                .ForMember((d) => d.shares, (o) => o.MapFrom((s) => s.shares))
                .ForMember((d) => d.book_image_url, (o) => o.Ignore())
                .ForMember((d) => d.video_urls, (o) => o.Ignore())
                .ForMember((d) => d.video_download_url, (o) => o.Ignore())
                .ForMember((d) => d.video_thumbnail_url, (o) => o.Ignore())
                .ForMember((d) => d.video_book_url, (o) => o.Ignore())
                .ForMember((d) => d.should_disable_video_download, (o) => o.Ignore());
            // upload_status is ignored and stays at its default after mapping.
            CreateMap<Story, StoryUploadModel>()
                .ForMember((d) => d.client_status, (o) => o.MapFrom((s) => s.client_status))
                .ForMember((d) => d.upload_status, (o) => o.Ignore());
        }
    }
}
