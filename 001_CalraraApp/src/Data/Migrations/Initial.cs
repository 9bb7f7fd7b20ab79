/*
 * Creates and removes the app's initial relational schema through Entity Framework Core's
 * migration API: eight tables (account, image, video, story, contact, share, video_source and
 * VideoSourceModel), plus their indexes and foreign keys. Up creates the tables in an order where
 * each inline foreign key points at a table that already exists. Contact and image are created
 * before account, so their three keys to account are added at the end, which lets account and
 * image reference each other. Down reverses this by first breaking the account–image cycle and
 * then dropping tables with dependents ahead of the tables they point to.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Calrara.App.Data.Migrations
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// Applies the schema; each table gets a Guid primary key, non-null created and updated
        /// timestamps, and a nullable deleted timestamp. Moving a CreateTable with an inline
        /// ForeignKey above its principal table would make the key point at a table that does not
        /// yet exist.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Has no foreign key and no index here, so video_id is not checked against video by
            // the database, and rows survive when a video is deleted.
            migrationBuilder.CreateTable(
                name: "video_source",
                columns: table => new
                {
                    id = table.Column<Guid>(nullable: false),
                    video_id = table.Column<Guid>(nullable: false),
                    path = table.Column<string>(nullable: true),
                    content_type = table.Column<string>(nullable: true),
                    created = table.Column<DateTime>(nullable: false),
                    updated = table.Column<DateTime>(nullable: false),
                    deleted = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_video_source", x => x.id);
                });

            // Created before account, so its two account columns get their foreign keys only at
            // the end of Up; until then account_id and contact_account_id are plain Guid columns.
            migrationBuilder.CreateTable(
                name: "contact",
                columns: table => new
                {
                    id = table.Column<Guid>(nullable: false),
                    account_id = table.Column<Guid>(nullable: false),
                    activation_hash = table.Column<string>(nullable: true),
                    contact_account_id = table.Column<Guid>(nullable: true),
                    email_hash = table.Column<string>(nullable: true),
                    email = table.Column<string>(nullable: true),
                    nick_name = table.Column<string>(nullable: true),
                    client_status = table.Column<int>(nullable: false),
                    ready_to_upload = table.Column<bool>(nullable: false),
                    isSelected = table.Column<bool>(nullable: false),
                    created = table.Column<DateTime>(nullable: false),
                    updated = table.Column<DateTime>(nullable: false),
                    deleted = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_contact", x => x.id);
                });

            // Created without its account foreign key because account, created next, already
            // points back at image through profile_image_id; the image-to-account key is added
            // last.
            migrationBuilder.CreateTable(
                name: "image",
                columns: table => new
                {
                    id = table.Column<Guid>(nullable: false),
                    account_id = table.Column<Guid>(nullable: false),
                    client_path = table.Column<string>(nullable: true),
                    original_path = table.Column<string>(nullable: true),
                    original_thumbnail_path = table.Column<string>(nullable: true),
                    client_status = table.Column<int>(nullable: false),
                    ready_to_upload = table.Column<bool>(nullable: false),
                    created = table.Column<DateTime>(nullable: false),
                    updated = table.Column<DateTime>(nullable: false),
                    deleted = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_image", x => x.id);
                });

            migrationBuilder.CreateTable(
                name: "account",
                columns: table => new
                {
                    id = table.Column<Guid>(nullable: false),
                    first_name = table.Column<string>(nullable: true),
                    last_name = table.Column<string>(nullable: true),
                    email = table.Column<string>(nullable: true),
                    zip = table.Column<string>(nullable: true),
                    military_status = table.Column<string>(nullable: true),
                    military_branch = table.Column<string>(nullable: true),
                    idme_uuid = table.Column<string>(nullable: true),
                    idme_group = table.Column<string>(nullable: true),
                    idme_subgroups = table.Column<string>(nullable: true),
                    phone = table.Column<string>(nullable: true),
                    profile_image_id = table.Column<Guid>(nullable: true),
                    is_guest = table.Column<bool>(nullable: false),
                    ready_to_upload = table.Column<bool>(nullable: false),
                    client_status = table.Column<int>(nullable: false),
                    created = table.Column<DateTime>(nullable: false),
                    updated = table.Column<DateTime>(nullable: false),
                    deleted = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    // Profile_image_id is nullable, so an account can exist without a profile
                    // image, and Restrict makes the database refuse to delete an image that an
                    // account still references.
                    table.PrimaryKey("PK_account", x => x.id);
                    table.ForeignKey(
                        name: "FK_account_image_profile_image_id",
                        column: x => x.profile_image_id,
                        principalTable: "image",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Its inline key to account is valid here because account now exists; Cascade means
            // deleting an account row also removes its video rows.
            migrationBuilder.CreateTable(
                name: "video",
                columns: table => new
                {
                    id = table.Column<Guid>(nullable: false),
                    account_id = table.Column<Guid>(nullable: false),
                    client_path = table.Column<string>(nullable: true),
                    original_path = table.Column<string>(nullable: true),
                    original_thumbnail_path = table.Column<string>(nullable: true),
                    client_status = table.Column<int>(nullable: false),
                    ready_to_upload = table.Column<bool>(nullable: false),
                    created = table.Column<DateTime>(nullable: false),
                    updated = table.Column<DateTime>(nullable: false),
                    deleted = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_video", x => x.id);
                    table.ForeignKey(
                        name: "FK_video_account_account_id",
                        column: x => x.account_id,
                        principalTable: "account",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Story links an owner account plus two optional media rows, so it must come after
            // account, image and video.
            migrationBuilder.CreateTable(
                name: "story",
                columns: table => new
                {
                    id = table.Column<Guid>(nullable: false),
                    account_id = table.Column<Guid>(nullable: false),
                    title = table.Column<string>(nullable: true),
                    description = table.Column<string>(nullable: true),
                    video_image_id = table.Column<Guid>(nullable: true),
                    book_image_id = table.Column<Guid>(nullable: true),
                    client_status = table.Column<int>(nullable: false),
                    ready_to_upload = table.Column<bool>(nullable: false),
                    created = table.Column<DateTime>(nullable: false),
                    updated = table.Column<DateTime>(nullable: false),
                    deleted = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_story", x => x.id);
                    // Cascade: deleting an account removes its stories, and through the share key
                    // below, the share rows of those stories as well.
                    table.ForeignKey(
                        name: "FK_story_account_account_id",
                        column: x => x.account_id,
                        principalTable: "account",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    // Restrict keeps an image from being deleted while a story's book_image_id
                    // still points at it; the column is nullable, so a story needs no book image.
                    table.ForeignKey(
                        name: "FK_story_image_book_image_id",
                        column: x => x.book_image_id,
                        principalTable: "image",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                    // Despite its name, video_image_id references the video table rather than
                    // image, and Restrict blocks deleting a video that a story uses.
                    table.ForeignKey(
                        name: "FK_story_video_video_image_id",
                        column: x => x.video_image_id,
                        principalTable: "video",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Repeats video_source's columns and adds a nullable Videoid; only Videoid carries a
            // foreign key to video, while video_id, like in video_source, has none.
            migrationBuilder.CreateTable(
                name: "VideoSourceModel",
                columns: table => new
                {
                    id = table.Column<Guid>(nullable: false),
                    video_id = table.Column<Guid>(nullable: false),
                    path = table.Column<string>(nullable: true),
                    content_type = table.Column<string>(nullable: true),
                    created = table.Column<DateTime>(nullable: false),
                    updated = table.Column<DateTime>(nullable: false),
                    deleted = table.Column<DateTime>(nullable: true),
                    Videoid = table.Column<Guid>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VideoSourceModel", x => x.id);
                    // Restrict means a video cannot be deleted while any VideoSourceModel row
                    // still names it in Videoid; rows with a null Videoid are not bound to any
                    // video.
                    table.ForeignKey(
                        name: "FK_VideoSourceModel_video_Videoid",
                        column: x => x.Videoid,
                        principalTable: "video",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Created last because it depends on both contact and story; every share needs both
            // keys, since neither column is nullable.
            migrationBuilder.CreateTable(
                name: "share",
                columns: table => new
                {
                    id = table.Column<Guid>(nullable: false),
                    contact_id = table.Column<Guid>(nullable: false),
                    story_id = table.Column<Guid>(nullable: false),
                    created = table.Column<DateTime>(nullable: false),
                    updated = table.Column<DateTime>(nullable: false),
                    deleted = table.Column<DateTime>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_share", x => x.id);
                    // Both share keys cascade, so removing either the contact or the story also
                    // removes the share. For example, deleting an account cascades to its contacts
                    // and stories, and each of those deletions removes the matching share rows.
                    table.ForeignKey(
                        name: "FK_share_contact_contact_id",
                        column: x => x.contact_id,
                        principalTable: "contact",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_share_story_story_id",
                        column: x => x.story_id,
                        principalTable: "story",
                        principalColumn: "id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The only index on a column that is not a foreign key; it is not unique, so the
            // database allows more than one account to hold the same idme_uuid.
            migrationBuilder.CreateIndex(
                name: "IX_account_idme_uuid",
                table: "account",
                column: "idme_uuid");

            // The remaining indexes each cover one foreign key column, which speeds joins and the
            // checks the database runs when a Cascade or Restrict delete on the principal row
            // looks for referencing rows.
            migrationBuilder.CreateIndex(
                name: "IX_account_profile_image_id",
                table: "account",
                column: "profile_image_id");

            migrationBuilder.CreateIndex(
                name: "IX_contact_account_id",
                table: "contact",
                column: "account_id");

            migrationBuilder.CreateIndex(
                name: "IX_contact_contact_account_id",
                table: "contact",
                column: "contact_account_id");

            migrationBuilder.CreateIndex(
                name: "IX_image_account_id",
                table: "image",
                column: "account_id");

            migrationBuilder.CreateIndex(
                name: "IX_share_contact_id",
                table: "share",
                column: "contact_id");

            migrationBuilder.CreateIndex(
                name: "IX_share_story_id",
                table: "share",
                column: "story_id");

            migrationBuilder.CreateIndex(
                name: "IX_story_account_id",
                table: "story",
                column: "account_id");

            migrationBuilder.CreateIndex(
                name: "IX_story_book_image_id",
                table: "story",
                column: "book_image_id");

            migrationBuilder.CreateIndex(
                name: "IX_story_video_image_id",
                table: "story",
                column: "video_image_id");

            migrationBuilder.CreateIndex(
                name: "IX_video_account_id",
                table: "video",
                column: "account_id");

            migrationBuilder.CreateIndex(
                name: "IX_VideoSourceModel_Videoid",
                table: "VideoSourceModel",
                column: "Videoid");

            // Added only now because account did not exist when contact was created; Cascade
            // removes the contacts an account owns when that account is deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_contact_account_account_id",
                table: "contact",
                column: "account_id",
                principalTable: "account",
                principalColumn: "id",
                onDelete: ReferentialAction.Cascade);

            // Unlike account_id, this second link to account is nullable and Restrict, so a
            // contact may have no linked account, but an account that another contact links to
            // cannot be deleted while that link remains.
            migrationBuilder.AddForeignKey(
                name: "FK_contact_account_contact_account_id",
                table: "contact",
                column: "contact_account_id",
                principalTable: "account",
                principalColumn: "id",
                onDelete: ReferentialAction.Restrict);

            // Closes the account–image cycle: image rows now cascade away with their owning
            // account, while account's own profile_image_id key stays Restrict.
            migrationBuilder.AddForeignKey(
                name: "FK_image_account_account_id",
                table: "image",
                column: "account_id",
                principalTable: "account",
                principalColumn: "id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <summary>
        /// Drops in reverse dependency order so no table is dropped while another table still holds
        /// a foreign key to it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first because account and image reference each other; with this key gone,
            // image can be dropped before account without either blocking the other.
            migrationBuilder.DropForeignKey(
                name: "FK_account_image_profile_image_id",
                table: "account");

            // Goes first since it depends on both contact and story; dropping contact or story
            // earlier would fail while share's keys still reference them.
            migrationBuilder.DropTable(
                name: "share");

            migrationBuilder.DropTable(
                name: "video_source");

            // Must precede video, which it references through Videoid; video_source, dropped just
            // above, has no keys and could go at any point.
            migrationBuilder.DropTable(
                name: "VideoSourceModel");

            // Dropping contact also removes its keys to account, so account is no longer
            // referenced from here when it is dropped last.
            migrationBuilder.DropTable(
                name: "contact");

            migrationBuilder.DropTable(
                name: "story");

            migrationBuilder.DropTable(
                name: "video");

            // Allowed here because the story and VideoSourceModel keys that pointed at image or
            // video are gone with their tables, and the account key was dropped at the start.
            migrationBuilder.DropTable(
                name: "image");

            // Last, since contact, image, video and story each held a foreign key to account and
            // are all dropped by now.
            migrationBuilder.DropTable(
                name: "account");
        }
    }
}
