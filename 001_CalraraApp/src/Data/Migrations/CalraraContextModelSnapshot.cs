/*
 * Rebuilds the entity model that CalraraContext had when its last migration was added, so the
 * migrations tooling can compute the next migration as the difference from it. BuildModel works in
 * three passes over entities named by string. The first pass sets columns, keys, indexes and table
 * names. The second adds foreign-key relationships once every target exists, and the third adds
 * collection navigations on the principal side. Contacts, images, stories and videos each belong
 * to one Account, Share links a Contact to a Story, and Video owns VideoSourceModel rows. Every
 * column is typed TEXT or INTEGER, with Guid and DateTime values stored as TEXT.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Calrara.App.Data;

namespace Calrara.App.Data.Migrations
{
    /// <summary>
    /// The attribute binds this snapshot to CalraraContext, which is how the migrations tooling
    /// picks it for that context. The tooling rewrites this class whenever a migration is added or
    /// removed, so hand edits change what the next generated migration treats as already applied.
    /// </summary>
    [DbContext(typeof(CalraraContext))]
    internal class CalraraContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// Each Entity call with the same name adds to one entity type, which is why Account,
        /// Contact, Image, Share, Story, Video and VideoSourceModel appear more than once. Property
        /// names double as column names because none is renamed.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            #pragma warning disable 612, 618
            // Records the EF Core version that wrote this snapshot; it does not affect the schema.
            modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

            modelBuilder.Entity("Calrara.App.Models.Account", b =>
                {
                    // No ValueGeneratedOnAdd is recorded on this key, unlike Contact, VideoFrame,
                    // VideoSource and VideoSourceModel. EF Core therefore generates nothing on
                    // add, and the row is inserted with whatever id it already holds.
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    b.Property<int>("client_status")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("created")
                        .HasColumnType("TEXT");

                    // Nullable timestamp, unlike created and updated, which always hold a value.
                    // Setting it leaves the row in the table, so none of the cascade delete rules
                    // below fire.
                    b.Property<DateTime?>("deleted")
                        .HasColumnType("TEXT");

                    b.Property<string>("email")
                        .HasColumnType("TEXT");

                    b.Property<string>("first_name")
                        .HasColumnType("TEXT");

                    b.Property<string>("idme_group")
                        .HasColumnType("TEXT");

                    b.Property<string>("idme_subgroups")
                        .HasColumnType("TEXT");

                    b.Property<string>("idme_uuid")
                        .HasColumnType("TEXT");

                    b.Property<bool>("is_guest")
                        .HasColumnType("INTEGER");

                    b.Property<string>("last_name")
                        .HasColumnType("TEXT");

                    b.Property<string>("military_branch")
                        .HasColumnType("TEXT");

                    b.Property<string>("military_status")
                        .HasColumnType("TEXT");

                    // Holds an account id, but no relationship, index or foreign key is configured
                    // for it, so the database does not check that it matches an existing account.
                    b.Property<Guid?>("parent_account_id")
                        .HasColumnType("TEXT");

                    b.Property<string>("phone")
                        .HasColumnType("TEXT");

                    // Optional reference to an Image row, wired as a foreign key in the
                    // relationship pass; null means no profile image.
                    b.Property<Guid?>("profile_image_id")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ready_to_upload")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    b.Property<string>("zip")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    // Non-unique index, so several accounts may hold the same idme_uuid value
                    // while lookups on it still use the index.
                    b.HasIndex("idme_uuid");

                    // EF Core adds an index for each foreign key, which is where this index and
                    // the account_id, contact_id, story_id, book_image_id and video_image_id
                    // indexes come from.
                    b.HasIndex("profile_image_id");

                    b.ToTable("account");
                });

            // Standalone table: no relationship points to or from BookDetail, and it has no
            // created, updated or deleted columns. Its mixed PascalCase and snake_case property
            // names map to columns exactly as written.
            modelBuilder.Entity("Calrara.App.Models.BookDetail", b =>
                {
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    b.Property<string>("Author")
                        .HasColumnType("TEXT");

                    b.Property<string>("Description")
                        .HasColumnType("TEXT");

                    b.Property<string>("Publisher")
                        .HasColumnType("TEXT");

                    b.Property<string>("ResourcePath")
                        .HasColumnType("TEXT");

                    b.Property<string>("Title")
                        .HasColumnType("TEXT");

                    b.Property<string>("client_path")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    // Unique index: saving a second BookDetail with a non-null ResourcePath
                    // already stored fails when changes are saved.
                    b.HasIndex("ResourcePath")
                        .IsUnique();

                    b.ToTable("book_detail");
                });

            modelBuilder.Entity("Calrara.App.Models.Contact", b =>
                {
                    // ValueGeneratedOnAdd lets EF Core create a new Guid for this key when a
                    // Contact is added without one.
                    b.Property<Guid>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<Guid>("account_id")
                        .HasColumnType("TEXT");

                    b.Property<string>("activation_hash")
                        .HasColumnType("TEXT");

                    b.Property<int>("client_status")
                        .HasColumnType("INTEGER");

                    // Second, optional reference to Account, separate from the required owning
                    // account_id; a Contact can be saved with this left null.
                    b.Property<Guid?>("contact_account_id")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("deleted")
                        .HasColumnType("TEXT");

                    b.Property<string>("email")
                        .HasColumnType("TEXT");

                    b.Property<string>("email_hash")
                        .HasColumnType("TEXT");

                    b.Property<bool>("isSelected")
                        .HasColumnType("INTEGER");

                    b.Property<string>("nick_name")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ready_to_upload")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.HasIndex("account_id");

                    b.HasIndex("contact_account_id");

                    b.ToTable("contact");
                });

            // Image rows belong to one account through the required account_id.
            // Account.profile_image_id and Story.book_image_id also refer to them, both
            // optionally.
            modelBuilder.Entity("Calrara.App.Models.Image", b =>
                {
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("account_id")
                        .HasColumnType("TEXT");

                    b.Property<string>("client_path")
                        .HasColumnType("TEXT");

                    b.Property<int>("client_status")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("deleted")
                        .HasColumnType("TEXT");

                    b.Property<string>("original_path")
                        .HasColumnType("TEXT");

                    b.Property<string>("original_thumbnail_path")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ready_to_upload")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.HasIndex("account_id");

                    b.ToTable("image");
                });

            // Share connects one Contact to one Story, and both foreign keys are required. Unlike
            // Account, Contact, Image, Story and Video, it has no client_status or ready_to_upload
            // columns.
            modelBuilder.Entity("Calrara.App.Models.Share", b =>
                {
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("contact_id")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("deleted")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("story_id")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.HasIndex("contact_id");

                    b.HasIndex("story_id");

                    b.ToTable("share");
                });

            modelBuilder.Entity("Calrara.App.Models.Story", b =>
                {
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("account_id")
                        .HasColumnType("TEXT");

                    // Optional Image reference used as the story's book_image navigation.
                    b.Property<Guid?>("book_image_id")
                        .HasColumnType("TEXT");

                    b.Property<int>("client_status")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("deleted")
                        .HasColumnType("TEXT");

                    b.Property<string>("description")
                        .HasColumnType("TEXT");

                    // Nullable bool, so three states are stored: null, false and true.
                    b.Property<bool?>("is_spotlight")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ready_to_upload")
                        .HasColumnType("INTEGER");

                    b.Property<string>("title")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    // This optional key targets Video rows, not Image rows, as configured in the
                    // relationship pass.
                    b.Property<Guid?>("video_image_id")
                        .HasColumnType("TEXT");

                    // Plain text column. Video and VideoFrame have a column of the same name, but
                    // no relationship links them.
                    b.Property<string>("frame_watermark")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.HasIndex("account_id");

                    b.HasIndex("book_image_id");

                    b.HasIndex("video_image_id");

                    b.ToTable("story");
                });

            // Video rows belong to one account and own the VideoSourceModel rows reached through
            // Video.sources; Story can refer to one through video_image_id.
            modelBuilder.Entity("Calrara.App.Models.Video", b =>
                {
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("account_id")
                        .HasColumnType("TEXT");

                    b.Property<string>("book_path")
                        .HasColumnType("TEXT");

                    b.Property<string>("client_path")
                        .HasColumnType("TEXT");

                    b.Property<int>("client_status")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("deleted")
                        .HasColumnType("TEXT");

                    b.Property<string>("original_path")
                        .HasColumnType("TEXT");

                    b.Property<string>("original_thumbnail_path")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ready_to_upload")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    b.Property<string>("frame_watermark")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.HasIndex("account_id");

                    b.ToTable("video");
                });

            // VideoFrame has no foreign keys and no timestamps: a generated Guid key and two text
            // columns make up the whole table.
            modelBuilder.Entity("Calrara.App.Models.VideoFrame", b =>
                {
                    b.Property<Guid>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("frame_watermark")
                        .HasColumnType("TEXT");

                    b.Property<string>("name")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.ToTable("video_frame");
                });

            // VideoSource has the same columns as VideoSourceModel except Videoid. Its video_id
            // has no index or relationship, and Video.sources does not read from this table.
            modelBuilder.Entity("Calrara.App.Models.VideoSource", b =>
                {
                    b.Property<Guid>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<string>("content_type")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("deleted")
                        .HasColumnType("TEXT");

                    b.Property<string>("path")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("video_id")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.ToTable("video_source");
                });

            // Type from the Sdk namespace, mapped into this context as table VideoSourceModel; its
            // rows fill the Video.sources collection.
            modelBuilder.Entity("Calrara.Sdk.Models.V1.VideoSourceModel", b =>
                {
                    b.Property<Guid>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Foreign key of the Video.sources relationship, nullable and optional. It is
                    // a separate column from video_id, which no relationship here uses.
                    b.Property<Guid?>("Videoid")
                        .HasColumnType("TEXT");

                    b.Property<string>("content_type")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("created")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("deleted")
                        .HasColumnType("TEXT");

                    b.Property<string>("path")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("video_id")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.HasIndex("Videoid");

                    b.ToTable("VideoSourceModel");
                });

            // Relationship pass. HasOne names the target entity and this side's navigation,
            // WithMany names the inverse collection (or none), and HasForeignKey picks a column
            // declared above.
            modelBuilder.Entity("Calrara.App.Models.Account", b =>
                {
                    b.HasOne("Calrara.App.Models.Image", "profile_image")
                        .WithMany()
                        .HasForeignKey("profile_image_id");

                    b.Navigation("profile_image");
                });

            modelBuilder.Entity("Calrara.App.Models.Contact", b =>
                {
                    // Required, cascading link: removing an Account row removes its Contact rows,
                    // and each removed Contact removes its Share rows. For example, an account
                    // with 2 contacts, each shared on 3 stories, loses 2 contacts and 6 shares in
                    // one delete.
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany()
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Optional link with no delete behavior written, so the default for optional
                    // relationships applies instead of a cascade.
                    b.HasOne("Calrara.App.Models.Account", "contact_account")
                        .WithMany()
                        .HasForeignKey("contact_account_id");

                    b.Navigation("account");

                    b.Navigation("contact_account");
                });

            modelBuilder.Entity("Calrara.App.Models.Image", b =>
                {
                    // Removing an Account also removes its Image rows. Account.profile_image_id
                    // and Story.book_image_id are optional references to images and have no
                    // cascade written.
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany()
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("account");
                });

            modelBuilder.Entity("Calrara.App.Models.Share", b =>
                {
                    // Both Share links are required and cascade, so a share goes away when either
                    // its contact or its story is removed.
                    b.HasOne("Calrara.App.Models.Contact", "contact")
                        .WithMany()
                        .HasForeignKey("contact_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Story.shares is the inverse collection, so shares loaded through a Story
                    // fill it; the contact side has no inverse collection.
                    b.HasOne("Calrara.App.Models.Story", "story")
                        .WithMany("shares")
                        .HasForeignKey("story_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("contact");

                    b.Navigation("story");
                });

            modelBuilder.Entity("Calrara.App.Models.Story", b =>
                {
                    // Account.stories is the only collection on Account. Contacts, images and
                    // videos have no inverse navigation and are reached by filtering on
                    // account_id.
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany("stories")
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Calrara.App.Models.Image", "book_image")
                        .WithMany()
                        .HasForeignKey("book_image_id");

                    // The video_image navigation is typed Video. Like book_image, it is optional
                    // with no delete behavior written.
                    b.HasOne("Calrara.App.Models.Video", "video_image")
                        .WithMany()
                        .HasForeignKey("video_image_id");

                    b.Navigation("account");

                    b.Navigation("book_image");

                    b.Navigation("video_image");
                });

            modelBuilder.Entity("Calrara.App.Models.Video", b =>
                {
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany()
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("account");
                });

            modelBuilder.Entity("Calrara.Sdk.Models.V1.VideoSourceModel", b =>
                {
                    // A null navigation name means VideoSourceModel has no reference back to
                    // Video; only Video.sources reaches these rows, through Videoid rather than
                    // video_id.
                    b.HasOne("Calrara.App.Models.Video", null)
                        .WithMany("sources")
                        .HasForeignKey("Videoid");
                });

            // Final pass: the principal-side collection navigations whose relationships were
            // configured from the dependent side above.
            modelBuilder.Entity("Calrara.App.Models.Account", b =>
                {
                    b.Navigation("stories");
                });

            modelBuilder.Entity("Calrara.App.Models.Story", b =>
                {
                    b.Navigation("shares");
                });

            modelBuilder.Entity("Calrara.App.Models.Video", b =>
                {
                    b.Navigation("sources");
                });
            #pragma warning restore 612, 618
        }
    }
}
