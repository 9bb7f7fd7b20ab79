// A stand-in replacement of the maker's API: the images, videos and stories the app uploads, the stories
// each account may watch, and the video frames list (Data/videoframes.json).
using Calrara.Sdk;
using Calrara.Sdk.Models.V1;
using Newtonsoft.Json;

namespace Calrara.Server
{
    public static class StoryEndpoints
    {
        private static readonly List<VideoFrameModel> VideoFrames =
            JsonConvert.DeserializeObject<List<VideoFrameModel>>(SeedFiles.ReadText("Data/videoframes.json"));

        public static void Map(IEndpointRouteBuilder api)
        {
            api.MapPost("/image", async (HttpContext http, Store store) =>
                Upsert(http, store, store.Data.images, await Api.ReadAsync<ImageModel>(http.Request), i => i.id, i => i.account_id));
            api.MapPost("/video", async (HttpContext http, Store store) =>
                Upsert(http, store, store.Data.videos, await Api.ReadAsync<VideoModel>(http.Request), v => v.id, v => v.account_id));
            api.MapGet("/videoframes", () => Api.Json(VideoFrames));

            api.MapGet("/story", ReadStories);
            api.MapGet("/story/{id:guid}", ReadStory);
            api.MapPost("/story", async (HttpContext http, Store store) =>
                SaveStory(http, store, await Api.ReadAsync<StoryModel>(http.Request), null));
            api.MapPut("/story/{id:guid}", async (Guid id, HttpContext http, Store store) =>
                SaveStory(http, store, await Api.ReadAsync<StoryModel>(http.Request), id));
            api.MapDelete("/story/{id:guid}", DeleteStory);
        }

        /// <summary>
        /// Creates or replaces a record by its id, for the caller's own account or its guests.
        /// </summary>
        private static IResult Upsert<T>(HttpContext http, Store store, Dictionary<Guid, T> table, T model, Func<T, Guid> id, Func<T, Guid> owner)
            where T : class, ITemporal
        {
            if (model == null)
            {
                return Api.BadBody();
            }
            lock (store)
            {
                var caller = http.Caller();
                var exists = table.TryGetValue(id(model), out var existing);
                if (!store.CanWrite(caller, owner(model)) || exists && !store.CanWrite(caller, owner(existing)))
                {
                    return Api.Error(StatusCodes.Status403Forbidden, "This record belongs to another account.");
                }
                model.created = exists ? existing.created : DateTime.UtcNow;
                model.updated = DateTime.UtcNow;
                table[id(model)] = model;
                store.Save();
                return Api.Json(model);
            }
        }

        /// <summary>
        /// POST creates or updates a story by id, PUT updates an existing one. Shares are merged by
        /// id (a share's deleted date removes it), and a share's new contact is created with it.
        /// Spotlight stories are chosen by the maker's staff, so is_spotlight is never taken from here.
        /// </summary>
        private static IResult SaveStory(HttpContext http, Store store, StoryModel model, Guid? routeId)
        {
            if (model == null)
            {
                return Api.BadBody();
            }
            model.id = routeId ?? model.id;
            var shares = model.shares ?? new List<ShareModel>();
            lock (store)
            {
                var data = store.Data;
                var caller = http.Caller();
                data.stories.TryGetValue(model.id, out var story);
                if (routeId != null && story == null)
                {
                    return Api.Error(StatusCodes.Status404NotFound, "Story not found.");
                }
                if (!store.CanWrite(caller, model.account_id) || story != null && !store.CanWrite(caller, story.account_id))
                {
                    return Api.Error(StatusCodes.Status403Forbidden, "This story belongs to another account.");
                }
                if (model.book_image_id is Guid imageId && !data.images.ContainsKey(imageId)
                    || model.video_image_id is Guid videoId && !data.videos.ContainsKey(videoId))
                {
                    return Api.Error(StatusCodes.Status400BadRequest, "The story's image or video has not been uploaded.");
                }
                foreach (var share in shares)
                {
                    var known = data.contacts.ContainsKey(share.contact_id);
                    if (!known && share.contact == null)
                    {
                        return Api.Error(StatusCodes.Status400BadRequest, $"Unknown contact {share.contact_id}.");
                    }
                    if (!known && !store.CanWrite(caller, share.contact.account_id))
                    {
                        return Api.Error(StatusCodes.Status403Forbidden, "A shared contact belongs to another account.");
                    }
                }

                var now = DateTime.UtcNow;
                if (story == null)
                {
                    story = new StoryModel { id = model.id, is_spotlight = false, created = now, shares = new List<ShareModel>() };
                    data.stories[story.id] = story;
                }
                story.account_id = model.account_id;
                story.title = model.title;
                story.description = model.description;
                story.book_image_id = model.book_image_id;
                story.video_image_id = model.video_image_id;
                story.frame_watermark = model.frame_watermark;
                story.updated = now;
                foreach (var share in shares)
                {
                    if (!data.contacts.ContainsKey(share.contact_id))
                    {
                        store.UpsertContact(share.contact);
                    }
                    var stored = story.shares.FirstOrDefault(s => s.id == share.id);
                    if (stored == null)
                    {
                        stored = new ShareModel { id = share.id, created = now };
                        story.shares.Add(stored);
                    }
                    stored.story_id = story.id;
                    stored.contact_id = share.contact_id;
                    stored.deleted = share.deleted;
                    stored.updated = now;
                }
                store.Save();
                return Api.Json(story);
            }
        }

        private static IResult ReadStories(HttpContext http, Store store, BookLibrary books, PublicUrls urls)
        {
            lock (store)
            {
                var caller = http.Caller();
                var stories = store.Data.stories.Values
                    .Where(s => IsVisible(store, caller, s))
                    .Select(s => Details(store, books, urls, http.Request, s))
                    .Where(d => d != null)
                    .OrderByDescending(d => d.updated)
                    .ToArray();
                return Api.Json(new ReadResult<StoryDetailsModel[]> { data = stories, sync = DateTime.UtcNow });
            }
        }

        private static IResult ReadStory(Guid id, HttpContext http, Store store, BookLibrary books, PublicUrls urls)
        {
            lock (store)
            {
                var details = store.Data.stories.TryGetValue(id, out var story) && IsVisible(store, http.Caller(), story)
                    ? Details(store, books, urls, http.Request, story)
                    : null;
                return details == null ? Api.Error(StatusCodes.Status404NotFound, "Story not found.") : Api.Json(details);
            }
        }

        private static IResult DeleteStory(Guid id, HttpContext http, Store store)
        {
            lock (store)
            {
                if (!store.Data.stories.TryGetValue(id, out var story))
                {
                    return Api.Error(StatusCodes.Status404NotFound, "Story not found.");
                }
                if (!store.CanWrite(http.Caller(), story.account_id))
                {
                    return Api.Error(StatusCodes.Status403Forbidden, "This story belongs to another account.");
                }
                store.Data.stories.Remove(id);
                store.Save();
                return Results.NoContent();
            }
        }

        /// <summary>
        /// Spotlight stories, the caller's own and its guests', and those with a live share to a
        /// contact that is the caller (by account or by email).
        /// </summary>
        private static bool IsVisible(Store store, AccountModel caller, StoryModel story)
        {
            return story.deleted == null
                && (story.is_spotlight == true
                    || store.CanWrite(caller, story.account_id)
                    || story.shares.Any(share => share.deleted == null
                        && store.Data.contacts.TryGetValue(share.contact_id, out var contact)
                        && contact.deleted == null
                        && (contact.contact_account_id == caller.id
                            || !string.IsNullOrEmpty(contact.email) && string.Equals(contact.email, caller.email, StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>
        /// The story with its account, image, video, live shares with their contacts, and absolute
        /// media URLs that need no auth. Null while its account, image or video is missing.
        /// </summary>
        private static StoryDetailsModel Details(Store store, BookLibrary books, PublicUrls urls, HttpRequest request, StoryModel story)
        {
            var data = store.Data;
            if (!data.accounts.TryGetValue(story.account_id, out var account)
                || !data.images.TryGetValue(story.book_image_id ?? Guid.Empty, out var image)
                || !data.videos.TryGetValue(story.video_image_id ?? Guid.Empty, out var video))
            {
                return null;
            }
            var details = JsonConvert.DeserializeObject<StoryDetailsModel>(JsonConvert.SerializeObject(story));
            details.shares = details.shares
                .Where(share => share.deleted == null && data.contacts.ContainsKey(share.contact_id))
                .Select(share =>
                {
                    share.contact = data.contacts[share.contact_id];
                    return share;
                })
                .ToList();
            details.account = account;
            details.book_image = image;
            details.video_image = video;
            details.book_image_url = urls.Media(request, image.original_path);
            details.video_download_url = urls.Media(request, video.original_path);
            details.video_urls = details.video_download_url == null ? new List<string>() : new List<string> { details.video_download_url };
            details.video_thumbnail_url = urls.Media(request, video.original_thumbnail_path);
            details.video_book_url = books.Find(video.book_path) == null ? null : urls.Media(request, video.book_path);
            return details;
        }
    }
}
