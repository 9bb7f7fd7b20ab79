/*
 * Adds a nullable parent_account_id Guid column to the account table with EF Core, and removes it
 * again on rollback. Up and Down are exact inverses: Up adds the column and Down drops it.
 * BuildTargetModel describes the whole model as it stands once this migration is applied. That
 * model covers accounts, contacts, images, shares, stories, videos and video sources. It declares
 * their columns and keys first, then their relationships.
 */
using System;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Calrara.Sdk.Models.V1;
using Calrara.App.Models;

namespace Calrara.App.Data.Migrations {
    /// <summary>
    /// The context type ties this migration to CalraraContext. The migration id sets where it falls
    /// in the ordered migration history, so renaming that id changes its position.
    /// </summary>
    [DbContext(typeof(CalraraContext))]
    [Migration("20190129195437_add_parent_account_id")]
    public class add_parent_account_id : Migration {
        /// <summary>
        /// Because the column is nullable, existing account rows just get null, and no default
        /// value or backfill is needed.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder) {
            migrationBuilder.AddColumn<Guid>(
                name: "parent_account_id",
                table: "account",
                nullable: true);
        }

        /// <summary>
        /// Dropping the column discards any parent_account_id values that were stored after Up ran.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.DropColumn(
                name: "parent_account_id",
                table: "account");
        }

        /// <summary>
        /// EF compares this model with the following migration's target model to work out schema
        /// changes. It should therefore mirror the entity classes exactly as they are once this
        /// migration is applied.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder) {
            // Metadata that records the EF Core tooling used to produce this model; it does not
            // affect the schema.
            modelBuilder.HasAnnotation("ProductVersion", "2.1.4-rtm-31024");

            modelBuilder.Entity("Calrara.App.Models.Account", b => {
                // Unlike Contact and the two video-source entities, this key is not marked
                // ValueGeneratedOnAdd, so the model expects the caller to assign the id before
                // insert. The same applies to Image, Share, Story and Video.
                b.Property<Guid>("id");

                b.Property<int>("client_status");

                b.Property<DateTime>("created");

                b.Property<DateTime?>("deleted");

                b.Property<string>("email");

                b.Property<string>("first_name");

                b.Property<string>("idme_group");

                b.Property<string>("idme_subgroups");

                b.Property<string>("idme_uuid");

                b.Property<bool>("is_guest");

                b.Property<string>("last_name");

                b.Property<string>("military_branch");

                b.Property<string>("military_status");

                // The column added by Up. Here it is a plain nullable property: no index and no
                // relationship to Account is declared for it further down.
                b.Property<Guid?>("parent_account_id");

                b.Property<string>("phone");

                b.Property<Guid?>("profile_image_id");

                b.Property<bool>("ready_to_upload");

                b.Property<DateTime>("updated");

                b.Property<string>("zip");

                b.HasKey("id");

                // The idme_uuid and profile_image_id indexes are non-unique, since HasIndex is not
                // followed by IsUnique.
                b.HasIndex("idme_uuid");

                b.HasIndex("profile_image_id");

                b.ToTable("account");
            });

            modelBuilder.Entity("Calrara.App.Models.Contact", b => {
                // The id is generated on add, so a new Contact may be inserted without an id.
                b.Property<Guid>("id")
                    .ValueGeneratedOnAdd();

                b.Property<Guid>("account_id");

                b.Property<string>("activation_hash");

                b.Property<int>("client_status");

                b.Property<Guid?>("contact_account_id");

                b.Property<DateTime>("created");

                b.Property<DateTime?>("deleted");

                b.Property<string>("email");

                b.Property<string>("email_hash");

                // isSelected breaks the snake_case naming of the other columns, and it maps to a
                // column of exactly that name.
                b.Property<bool>("isSelected");

                b.Property<string>("nick_name");

                b.Property<bool>("ready_to_upload");

                b.Property<DateTime>("updated");

                b.HasKey("id");

                b.HasIndex("account_id");

                b.HasIndex("contact_account_id");

                b.ToTable("contact");
            });

            modelBuilder.Entity("Calrara.App.Models.Image", b => {
                b.Property<Guid>("id");

                b.Property<Guid>("account_id");

                b.Property<string>("client_path");

                b.Property<int>("client_status");

                b.Property<DateTime>("created");

                b.Property<DateTime?>("deleted");

                b.Property<string>("original_path");

                b.Property<string>("original_thumbnail_path");

                b.Property<bool>("ready_to_upload");

                b.Property<DateTime>("updated");

                b.HasKey("id");

                b.HasIndex("account_id");

                b.ToTable("image");
            });

            // Share joins a Contact to a Story. Both foreign keys are required Guids, and each has
            // its own index.
            modelBuilder.Entity("Calrara.App.Models.Share", b => {
                b.Property<Guid>("id");

                b.Property<Guid>("contact_id");

                b.Property<DateTime>("created");

                b.Property<DateTime?>("deleted");

                b.Property<Guid>("story_id");

                b.Property<DateTime>("updated");

                b.HasKey("id");

                b.HasIndex("contact_id");

                b.HasIndex("story_id");

                b.ToTable("share");
            });

            modelBuilder.Entity("Calrara.App.Models.Story", b => {
                b.Property<Guid>("id");

                b.Property<Guid>("account_id");

                b.Property<Guid?>("book_image_id");

                b.Property<int>("client_status");

                b.Property<DateTime>("created");

                b.Property<DateTime?>("deleted");

                b.Property<string>("description");

                b.Property<bool>("ready_to_upload");

                b.Property<string>("title");

                b.Property<DateTime>("updated");

                b.Property<Guid?>("video_image_id");

                b.HasKey("id");

                b.HasIndex("account_id");

                b.HasIndex("book_image_id");

                b.HasIndex("video_image_id");

                b.ToTable("story");
            });

            modelBuilder.Entity("Calrara.App.Models.Video", b => {
                b.Property<Guid>("id");

                b.Property<Guid>("account_id");

                b.Property<string>("client_path");

                b.Property<int>("client_status");

                b.Property<DateTime>("created");

                b.Property<DateTime?>("deleted");

                b.Property<string>("original_path");

                b.Property<string>("original_thumbnail_path");

                b.Property<bool>("ready_to_upload");

                b.Property<DateTime>("updated");

                b.HasKey("id");

                b.HasIndex("account_id");

                b.ToTable("video");
            });

            // VideoSource maps to video_source, but no index or relationship is declared for its
            // video_id. It stays a plain column.
            modelBuilder.Entity("Calrara.App.Models.VideoSource", b => {
                b.Property<Guid>("id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("content_type");

                b.Property<DateTime>("created");

                b.Property<DateTime?>("deleted");

                b.Property<string>("path");

                b.Property<DateTime>("updated");

                b.Property<Guid>("video_id");

                b.HasKey("id");

                b.ToTable("video_source");
            });

            modelBuilder.Entity("Calrara.Sdk.Models.V1.VideoSourceModel", b => {
                b.Property<Guid>("id")
                    .ValueGeneratedOnAdd();

                // Videoid is the foreign key used by Video.sources below. The separately declared
                // video_id takes no part in that relationship.
                b.Property<Guid?>("Videoid");

                b.Property<string>("content_type");

                b.Property<DateTime>("created");

                b.Property<DateTime?>("deleted");

                b.Property<string>("path");

                b.Property<DateTime>("updated");

                b.Property<Guid>("video_id");

                b.HasKey("id");

                b.HasIndex("Videoid");

                b.ToTable("VideoSourceModel");
            });

            // From here each entity is configured a second time, by the same name. This adds
            // relationships to the entity types declared above; it does not define new ones.
            modelBuilder.Entity("Calrara.App.Models.Account", b => {
                b.HasOne("Calrara.App.Models.Image", "profile_image")
                    .WithMany()
                    .HasForeignKey("profile_image_id");
            });

            modelBuilder.Entity("Calrara.App.Models.Contact", b => {
                // A required link: deleting an Account deletes its contacts. Image, Story and
                // Video follow the same pattern through their account_id.
                b.HasOne("Calrara.App.Models.Account", "account")
                    .WithMany()
                    .HasForeignKey("account_id")
                    .OnDelete(DeleteBehavior.Cascade);

                // contact_account is nullable and has no OnDelete, so deleting the referenced
                // Account does not cascade to the contact.
                b.HasOne("Calrara.App.Models.Account", "contact_account")
                    .WithMany()
                    .HasForeignKey("contact_account_id");
            });

            modelBuilder.Entity("Calrara.App.Models.Image", b => {
                // Each Image belongs to one Account through a required key.
                // Account.profile_image_id points the other way, which links the two tables in
                // both directions.
                b.HasOne("Calrara.App.Models.Account", "account")
                    .WithMany()
                    .HasForeignKey("account_id")
                    .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Calrara.App.Models.Share", b => {
                // Deleting a Contact cascades to its shares. Together with the Account→Contact
                // cascade, deleting an Account also removes shares made to that account's
                // contacts.
                b.HasOne("Calrara.App.Models.Contact", "contact")
                    .WithMany()
                    .HasForeignKey("contact_id")
                    .OnDelete(DeleteBehavior.Cascade);

                // Unlike the contact link, this one names a collection navigation, so Story.shares
                // is populated from share.story_id.
                b.HasOne("Calrara.App.Models.Story", "story")
                    .WithMany("shares")
                    .HasForeignKey("story_id")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Calrara.App.Models.Story", b => {
                // Story.account is paired with Account.stories, which makes this the only Account
                // collection the model declares.
                b.HasOne("Calrara.App.Models.Account", "account")
                    .WithMany("stories")
                    .HasForeignKey("account_id")
                    .OnDelete(DeleteBehavior.Cascade);

                // book_image and video_image are optional references without OnDelete. Deleting
                // the image or video does not cascade to the story.
                b.HasOne("Calrara.App.Models.Image", "book_image")
                    .WithMany()
                    .HasForeignKey("book_image_id");

                // video_image points to Video, not Image, despite its name.
                b.HasOne("Calrara.App.Models.Video", "video_image")
                    .WithMany()
                    .HasForeignKey("video_image_id");
            });

            modelBuilder.Entity("Calrara.App.Models.Video", b => {
                // Deleting an Account cascades to its videos in the same way as its images and
                // stories.
                b.HasOne("Calrara.App.Models.Account", "account")
                    .WithMany()
                    .HasForeignKey("account_id")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Calrara.Sdk.Models.V1.VideoSourceModel", b => {
                // No navigation is declared on VideoSourceModel, so the relationship is visible
                // only from Video.sources, through the Videoid key.
                b.HasOne("Calrara.App.Models.Video")
                    .WithMany("sources")
                    .HasForeignKey("Videoid");
            });
#pragma warning restore 612, 618
        }
    }
}
