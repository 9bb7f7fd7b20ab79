using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Calrara.App.Data.Migrations
{
    /// <inheritdoc />
    public partial class add_frames_and_books : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "book_path",
                table: "video",
                type: "TEXT",
                nullable: true);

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

            migrationBuilder.AddColumn<bool>(
                name: "is_spotlight",
                table: "story",
                type: "INTEGER",
                nullable: true);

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
                    table.PrimaryKey("PK_book_detail", x => x.id);
                });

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
                    table.PrimaryKey("PK_video_frame", x => x.id);
                });

            migrationBuilder.CreateIndex(
                name: "IX_book_detail_ResourcePath",
                table: "book_detail",
                column: "ResourcePath",
                unique: true);
        }

        /// <inheritdoc />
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
    }
}
