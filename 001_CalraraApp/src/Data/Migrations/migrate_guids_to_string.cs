/*
 * Rewrites GUID columns in a SQLite database from 16-byte blobs to hyphenated hex text, and
 * records the EF Core model that matches that storage. Up builds one SQL script in a fixed order.
 * The script first turns off foreign key and check enforcement, then runs one UPDATE per table and
 * column, each built by AddUpdateGUIDInTableToSql, and then turns enforcement back on. Up hands
 * that script to the migration builder to run outside a transaction. BuildTargetModel declares
 * every Guid property as a TEXT column, which is the form the script writes, and Down leaves the
 * data as it is.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Data.Migrations
{
    [DbContext(typeof(CalraraContext))]
    [Migration("20200808222014_migrate_guids_to_string")]
    public class migrate_guids_to_string : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are switched off first because the script rewrites one column at a
            // time. Once account.id is text while contact.account_id is still a blob, the two no
            // longer match, and with enforcement on SQLite would fail the update of the referenced
            // key.
            string updateSqlCommands = "PRAGMA foreign_keys=OFF;";
            // Check constraints are ignored for the same span, so no CHECK on a column is
            // evaluated while its values change from blob to text.
            updateSqlCommands += "PRAGMA ignore_check_constraints=true;";

            // account table
            updateSqlCommands += AddUpdateGUIDInTableToSql("account", "id");
            // Both key columns and the columns that refer to them are listed. Because the same
            // byte-to-text rule runs on equal bytes, each reference ends up holding exactly the
            // text of the key it points to. parent_account_id is converted even though the model
            // below maps no relationship for it.
            updateSqlCommands += AddUpdateGUIDInTableToSql("account", "parent_account_id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("account", "profile_image_id");

            // contact table
            updateSqlCommands += AddUpdateGUIDInTableToSql("contact", "id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("contact", "account_id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("contact", "contact_account_id");

            // image table
            updateSqlCommands += AddUpdateGUIDInTableToSql("image", "id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("image", "account_id");

            // share table
            updateSqlCommands += AddUpdateGUIDInTableToSql("share", "id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("share", "story_id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("share", "contact_id");

            // story table
            updateSqlCommands += AddUpdateGUIDInTableToSql("story", "id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("story", "account_id");
            // video_image_id is converted with the other story columns. In the model below, this
            // column links to the video table, not to image.
            updateSqlCommands += AddUpdateGUIDInTableToSql("story", "book_image_id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("story", "video_image_id");

            // video table
            updateSqlCommands += AddUpdateGUIDInTableToSql("video", "id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("video", "account_id");

            // video_source table
            updateSqlCommands += AddUpdateGUIDInTableToSql("video_source", "id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("video_source", "video_id");

            // VideoSourceModel table
            updateSqlCommands += AddUpdateGUIDInTableToSql("VideoSourceModel", "id");
            // Videoid, the column that the model maps as this table's foreign key, is converted
            // along with video_id.
            updateSqlCommands += AddUpdateGUIDInTableToSql("VideoSourceModel", "video_id");
            updateSqlCommands += AddUpdateGUIDInTableToSql("VideoSourceModel", "Videoid");

            // Enforcement is restored only after the last UPDATE, when keys and the columns that
            // refer to them both hold text again.
            updateSqlCommands += "PRAGMA foreign_keys=ON;";
            updateSqlCommands += "PRAGMA ignore_check_constraints=false;";

            migrationBuilder.Sql(updateSqlCommands, true);
        }

        /// <summary>
        /// Returns one UPDATE statement for the given table and column. Both names are inserted
        /// into the SQL text unquoted, so each must be a plain identifier that exists in the
        /// schema, or the statement fails when it runs.
        /// </summary>
        private static string AddUpdateGUIDInTableToSql(string tableName, string columnName)
        {
            // On a blob, substr counts bytes starting from 1, and hex writes each byte as two
            // uppercase digits. The first four bytes are written in reverse order, then bytes 6
            // and 5, then bytes 8 and 7, then bytes 9 to 16 as stored. This matches the .NET
            // Guid.ToByteArray layout, where the first three fields are little-endian. For
            // example, bytes 00 11 22 33 44 55 66 77 88 99 AA BB CC DD EE FF become
            // 33221100-5544-7766-8899-AABBCCDDEEFF.
            string sql = $@"
                        UPDATE {tableName}
                            SET {columnName} = hex(substr({columnName}, 4, 1)) ||
                                 hex(substr({columnName}, 3, 1)) ||
                                 hex(substr({columnName}, 2, 1)) ||
                                 hex(substr({columnName}, 1, 1)) || '-' ||
                                 hex(substr({columnName}, 6, 1)) ||
                                 hex(substr({columnName}, 5, 1)) || '-' ||
                                 hex(substr({columnName}, 8, 1)) ||
                                 hex(substr({columnName}, 7, 1)) || '-' ||
                                 hex(substr({columnName}, 9, 2)) || '-' ||
                                 hex(substr({columnName}, 11, 6))
                            WHERE typeof({columnName}) == 'blob' and length({columnName}) == 16; ";

            // The WHERE clause limits the statement to values that are blobs of exactly 16 bytes.
            // NULLs, values already stored as text and blobs of any other length are left
            // unchanged, so running the statement a second time changes nothing.
            return sql;
        }

        /// <summary>
        /// Down is empty, so reverting this migration keeps the text GUIDs and does not turn them
        /// back into blobs.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            //No down necessary
        }

        /// <summary>
        /// Describes the model as it stands once this migration has run. Each Guid key and
        /// reference is a TEXT column here, which matches the strings that Up writes.
        /// </summary>
        protected override void BuildTargetModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.3");

            // This first round of Entity calls gives each entity its properties, key, indexes and
            // table. The relationships are added in a second round further down, using the same
            // entity names.
            modelBuilder.Entity("Calrara.App.Models.Account", b =>
                {
                    // Unlike the Contact, VideoSource and VideoSourceModel keys, Account's id
                    // carries no ValueGeneratedOnAdd in this model.
                    b.Property<Guid>("id")
                        .HasColumnType("TEXT");

                    // In this model, bool and int properties map to INTEGER columns, while
                    // DateTime, string and Guid properties map to TEXT.
                    b.Property<int>("client_status")
                        .HasColumnType("INTEGER");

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

                    // parent_account_id is a nullable Guid. No relationship block below uses it as
                    // a foreign key.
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

            modelBuilder.Entity("Calrara.App.Models.Contact", b =>
                {
                    // ValueGeneratedOnAdd marks this key as one whose value EF Core supplies when
                    // a new contact is added.
                    b.Property<Guid>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    b.Property<Guid>("account_id")
                        .HasColumnType("TEXT");

                    b.Property<string>("activation_hash")
                        .HasColumnType("TEXT");

                    b.Property<int>("client_status")
                        .HasColumnType("INTEGER");

                    // contact_account_id is nullable, so a contact need not be linked to a second
                    // account.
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

            // None of the share's columns is nullable, apart from the deleted timestamp. Its
            // contact_id and story_id are required links, as configured in the relationship round.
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

                    b.Property<bool>("ready_to_upload")
                        .HasColumnType("INTEGER");

                    b.Property<string>("title")
                        .HasColumnType("TEXT");

                    b.Property<DateTime>("updated")
                        .HasColumnType("TEXT");

                    // video_image_id is nullable and is indexed below, like book_image_id.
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

                    b.ToTable("video");
                });

            // VideoSource keeps video_id as a plain Guid column. No relationship block below names
            // this entity, so the model maps no foreign key from it to video.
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

            // This entity comes from the Calrara.Sdk.Models.V1 namespace rather than the app
            // models, but it is stored in the same database.
            modelBuilder.Entity("Calrara.Sdk.Models.V1.VideoSourceModel", b =>
                {
                    b.Property<Guid>("id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("TEXT");

                    // Videoid is nullable, so a VideoSourceModel row may have no parent video. The
                    // video_id beside it is a non-null Guid that no relationship uses.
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

                    // Videoid is indexed because it is the foreign key configured in the last
                    // relationship block.
                    b.HasIndex("Videoid");

                    b.ToTable("VideoSourceModel");
                });

            // Relationships are attached here to entities declared above. profile_image is
            // optional: its key is nullable and no delete behavior is set, unlike the required
            // cascading links further down.
            modelBuilder.Entity("Calrara.App.Models.Account", b =>
                {
                    b.HasOne("Calrara.App.Models.Image", "profile_image")
                        .WithMany()
                        .HasForeignKey("profile_image_id");
                });

            modelBuilder.Entity("Calrara.App.Models.Contact", b =>
                {
                    // A contact requires an owning account and is deleted along with it.
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany()
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // contact_account is a second, optional link to Account, with no cascade
                    // configured.
                    b.HasOne("Calrara.App.Models.Account", "contact_account")
                        .WithMany()
                        .HasForeignKey("contact_account_id");
                });

            // Deleting an account also deletes its images through this required cascading link.
            modelBuilder.Entity("Calrara.App.Models.Image", b =>
                {
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany()
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Calrara.App.Models.Share", b =>
                {
                    // A share requires both a contact and a story, and is deleted when either one
                    // is deleted.
                    b.HasOne("Calrara.App.Models.Contact", "contact")
                        .WithMany()
                        .HasForeignKey("contact_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The story side reaches its shares through the shares navigation.
                    b.HasOne("Calrara.App.Models.Story", "story")
                        .WithMany("shares")
                        .HasForeignKey("story_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Calrara.App.Models.Story", b =>
                {
                    // Deleting an account cascades to its stories, and from each story to its
                    // shares through the rule above. A single account delete can therefore remove
                    // rows across several tables.
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany("stories")
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("Calrara.App.Models.Image", "book_image")
                        .WithMany()
                        .HasForeignKey("book_image_id");

                    // video_image links to the Video entity. It is optional because video_image_id
                    // is nullable.
                    b.HasOne("Calrara.App.Models.Video", "video_image")
                        .WithMany()
                        .HasForeignKey("video_image_id");
                });

            modelBuilder.Entity("Calrara.App.Models.Video", b =>
                {
                    // A video requires an account and is deleted with it, just as images and
                    // stories are.
                    b.HasOne("Calrara.App.Models.Account", "account")
                        .WithMany()
                        .HasForeignKey("account_id")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Calrara.Sdk.Models.V1.VideoSourceModel", b =>
                {
                    // The null navigation name means VideoSourceModel has no property pointing
                    // back to its video. The Video side reaches these rows through sources, joined
                    // on Videoid.
                    b.HasOne("Calrara.App.Models.Video", null)
                        .WithMany("sources")
                        .HasForeignKey("Videoid");
                });
        }
    }
}
