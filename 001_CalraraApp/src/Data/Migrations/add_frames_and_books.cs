/*
 * Moves the local database schema forward to hold books and video frames, and back again. Up adds
 * nullable columns to video and story, creates the book_detail and video_frame tables, and puts a
 * unique index on book_detail.ResourcePath. Down drops both tables, which takes that index with
 * them, then drops the four columns. BuildTargetModel describes every entity, key, index and
 * relationship as they stand once Up has run. The DbContext and Migration attributes tie the class
 * to CalraraContext and give the id that orders it among that context's migrations.
 */
using System;
using Calrara.App.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Calrara.App.Data.Migrations
{
    [DbContext(typeof(CalraraContext))]
    [Migration("20261214061332_add_frames_and_books")]
    public class add_frames_and_books : Migration
    {
        /// <summary>
        /// Every added column is nullable, so rows already in video and story need no default and
        /// read NULL for the new columns; an existing story, for example, gets is_spotlight NULL,
        /// which its bool? property reads as null, not false.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A plain text column with no foreign key, so its value need not match any book_detail
            // row.
            migrationBuilder.AddColumn<string>(
                name: "book_path",
                table: "video",
                type: "TEXT",
                nullable: true);

            // frame_watermark is added to video here and to story next, and video_frame below has
            // one too; no constraint ties these values together.
            migrationBuilder.AddColumn<string>(
                name: "frame_watermark",
                table: "video",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "frame_watermark",
                table: "story",
                type: "TEXT",
                nullable: true);

            // The bool is stored as INTEGER, the store type this schema uses for every bool, and
            // rows that existed before Up ran hold NULL.
            migrationBuilder.AddColumn<bool>(
                name: "is_spotlight",
                table: "story",
                type: "INTEGER",
                nullable: true);

            // Column names follow the property names, so Title, ResourcePath, Author, Publisher
            // and Description keep their capitals while id and client_path do not.
            migrationBuilder.CreateTable(
                name: "book_detail",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    client_path = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    ResourcePath = table.Column<string>(type: "TEXT", nullable: true),
                    Author = table.Column<string>(type: "TEXT", nullable: true),
                    Publisher = table.Column<string>(type: "TEXT", nullable: true),
                    Description = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key is the id alone, a Guid stored as TEXT. The target model gives this
                    // id no value generation, so EF inserts whatever id the object carries, and
                    // two new rows both left at Guid.Empty would clash on this key.
                    table.PrimaryKey("PK_book_detail", x => x.id);
                });

            // video_frame has no foreign key, so its rows are tied to no video or story and no
            // cascade removes them.
            migrationBuilder.CreateTable(
                name: "video_frame",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "TEXT", nullable: false),
                    name = table.Column<string>(type: "TEXT", nullable: true),
                    frame_watermark = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Unlike book_detail, the target model marks this id ValueGeneratedOnAdd, so
                    // EF fills in a new Guid when a VideoFrame is added with an empty id.
                    table.PrimaryKey("PK_video_frame", x => x.id);
                });

            // Adding a book_detail row whose ResourcePath is already stored fails at save, so a
            // lookup by ResourcePath finds at most one row.
            migrationBuilder.CreateIndex(
                name: "IX_book_detail_ResourcePath",
                table: "book_detail",
                column: "ResourcePath",
                unique: true);
        }

        /// <summary>
        /// The tables go first, then the four columns Up added; whatever those tables and columns
        /// held is lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "book_detail");

            migrationBuilder.DropTable(
                name: "video_frame");

            migrationBuilder.DropColumn(
                name: "book_path",
                table: "video");

            migrationBuilder.DropColumn(
                name: "frame_watermark",
                table: "video");

            migrationBuilder.DropColumn(
                name: "frame_watermark",
                table: "story");

            migrationBuilder.DropColumn(
                name: "is_spotlight",
                table: "story");
        }

        /// <summary>
        /// Works in three passes: properties, keys, indexes and table names first, then
        /// relationships, then the collection navigations. It also covers entities this migration
        /// leaves untouched, such as account, contact and share.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.15");

            // Account's id has no value generation, so the app assigns it; idme_uuid is indexed
            // but not unique, so two accounts may hold the same value.
            modelBuilder.Entity("Calrara.App.Models.Account", b =>
                {
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    // The ClientStatus enum of the Account class is stored as its int value.
                    b.Property<int>("client_status")
                        .HasColumnType("INTEGER");

                    // created and updated are required DateTime columns stored as TEXT, while
                    // deleted is nullable.
                    b.Property<DateTime>("created")
                        .HasColumnType("TEXT");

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

                    // No relationship below uses parent_account_id, so nothing checks that it
                    // names an existing account.
                    b.Property<Guid?>("parent_account_id")
                        .HasColumnType("TEXT");

                    b.Property<string>("phone")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("profile_image_id")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ready_to_upload")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    b.Property<string>("zip")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.HasIndex("idme_uuid");

                    b.HasIndex("profile_image_id");

                    b.ToTable("account");
                });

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

                    b.HasIndex("ResourcePath")
                        .IsUnique();

                    b.ToTable("book_detail");
                });

            // Contact's id is generated on add, unlike Account's, so a new Contact left with an
            // empty id gets a fresh Guid.
            modelBuilder.Entity("Calrara.App.Models.Contact", b =>
                {
                    b.Property<Guid>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<Guid>("account_id")
                        .HasColumnType("TEXT");

                    b.Property<string>("activation_hash")
                        .HasColumnType("TEXT");

                    b.Property<int>("client_status")
                        .HasColumnType("INTEGER");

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

                    // isSelected is mapped like any other property, so a selection made in the UI
                    // is written to the row whenever the contact is saved.
                    b.Property<bool>("isSelected")
                        .HasColumnType("INTEGER");

                    b.Property<string>("nick_name")
                        .HasColumnType("TEXT");

                    b.Property<bool>("ready_to_upload")
                        .HasColumnType("INTEGER");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    // Both Account links are indexed: account_id for the owner, and next the
                    // optional contact_account_id.
                    b.HasIndex("account_id");

                    b.HasIndex("contact_account_id");

                    b.ToTable("contact");
                });

            modelBuilder.Entity("Calrara.App.Models.Image", b =>
                {
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("account_id")
                        .HasColumnType("TEXT");

                    // client_path is its own text column beside original_path and
                    // original_thumbnail_path.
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

            // Share has no client_status or ready_to_upload column, unlike account, contact,
            // image, story and video.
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

            // book_image_id and video_image_id are both nullable and both indexed, so a story may
            // link to neither, one or both.
            modelBuilder.Entity("Calrara.App.Models.Story", b =>
                {
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("account_id")
                        .HasColumnType("TEXT");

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

                    b.Property<string>("frame_watermark")
                        .HasColumnType("TEXT");

                    // The property is bool? here, matching the nullable column Up added.
                    b.Property<bool?>("is_spotlight")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("ready_to_upload")
                        .HasColumnType("INTEGER");

                    b.Property<string>("title")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    b.Property<Guid?>("video_image_id")
                        .HasColumnType("TEXT");

                    b.HasKey("id");

                    b.HasIndex("account_id");

                    b.HasIndex("book_image_id");

                    b.HasIndex("video_image_id");

                    b.ToTable("story");
                });

            modelBuilder.Entity("Calrara.App.Models.Video", b =>
                {
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    b.Property<Guid>("account_id")
                        .HasColumnType("TEXT");

                    // book_path and frame_watermark are the two columns Up added to this table.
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

                    b.Property<string>("frame_watermark")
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

                    b.ToTable("video");
                });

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

            // video_source carries a video_id column, but no relationship is modelled for it, so
            // Video.sources does not read these rows.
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

            // The VideoSourceModel class is mapped too, to its own table. Its nullable Videoid
            // column is the key behind the Video.sources navigation and is separate from video_id;
            // only Videoid links a row to a video.
            modelBuilder.Entity("Calrara.Sdk.Models.V1.VideoSourceModel", b =>
                {
                    b.Property<Guid>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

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

            // Relationships come in this second pass. profile_image is optional and is not set to
            // cascade, so deleting an image does not delete the accounts that point at it.
            modelBuilder.Entity("Calrara.App.Models.Account", b =>
                {
                    b.HasOne("Calrara.App.Models.Image", "profile_image")
                        .WithMany()
                        .HasForeignKey("profile_image_id");

                    b.Navigation("profile_image");
                });

            modelBuilder.Entity("Calrara.App.Models.Contact", b =>
                {
                    // Required with cascade: deleting an account deletes its contacts, and the
                    // same holds below for its images, stories and videos.
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany()
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // contact_account is optional and not set to cascade, so deleting that linked
                    // account does not delete the contact.
                    b.HasOne("Calrara.App.Models.Account", "contact_account")
                        .WithMany()
                        .HasForeignKey("contact_account_id");

                    b.Navigation("account");

                    b.Navigation("contact_account");
                });

            modelBuilder.Entity("Calrara.App.Models.Image", b =>
                {
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany()
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("account");
                });

            modelBuilder.Entity("Calrara.App.Models.Share", b =>
                {
                    // A share is deleted with its contact or with its story. Deleting an account
                    // therefore reaches shares two ways: account to contact to share, and account
                    // to story to share.
                    b.HasOne("Calrara.App.Models.Contact", "contact")
                        .WithMany()
                        .HasForeignKey("contact_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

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
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany("stories")
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // book_image and video_image are optional and not set to cascade, so deleting
                    // the image or video does not delete the story.
                    b.HasOne("Calrara.App.Models.Image", "book_image")
                        .WithMany()
                        .HasForeignKey("book_image_id");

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
                    // There is no navigation from a source back to its video, only Video.sources;
                    // Videoid is nullable, so a source may belong to no video.
                    b.HasOne("Calrara.App.Models.Video", null)
                        .WithMany("sources")
                        .HasForeignKey("Videoid");
                });

            // The third pass names the collection navigations on the principal side:
            // Account.stories, Story.shares and Video.sources.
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
