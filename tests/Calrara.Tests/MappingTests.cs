using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.Sdk.Models.V1;
using Xunit;

namespace Calrara.Tests
{
    public class MappingTests : IDisposable
    {
        // The static mapper takes one Initialize per process, so each test leaves it unset.
        public MappingTests() => Mapper.Reset();
        public void Dispose() => Mapper.Reset();

        [Fact]
        public void ProfilesAreValidAndMapAStoryWithShares()
        {
            // Initialize also asserts that the configuration is valid.
            AutoMapperLoader.Initialize<App.App>();

            var model = new StoryModel
            {
                id = Guid.NewGuid(),
                title = "Story",
                shares = new List<ShareModel> { new ShareModel { id = Guid.NewGuid(), contact_id = Guid.NewGuid() } }
            };
            var story = Mapper.Map<Story>(model);

            Assert.Equal(model.id, story.id);
            Assert.Equal("Story", story.title);
            var share = Assert.Single(story.shares);
            Assert.Equal(model.shares.Single().contact_id, share.contact_id);
        }
    }
}
