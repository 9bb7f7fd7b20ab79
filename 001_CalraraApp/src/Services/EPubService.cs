using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VersOne.Epub;

namespace Calrara.App.Services
{
    public class EPubService
    {
        const string ImageDirectory = "images";
        /// <summary>
        /// Set by LoadBook; CloseBook, GetCoverImage and ReadPage check it for null, so calls made
        /// before a successful load do nothing or return null.
        /// </summary>
        private EpubBook _book;

        public string FilePath { get; private set; }
        /// <summary>
        /// One-based; it stays 0 until a page is read and changes only when ReadPage accepts a page
        /// in range.
        /// </summary>
        public int PageNumber { get; private set; }

        /// <summary>
        /// Keys of font files present on disk after extraction, which InjectLocalAssets rewrites in
        /// page HTML; recreated empty on each LoadBook.
        /// </summary>
        private ICollection<string> _fontList { get; set; }


        public EPubService(string filePath)
        {
            FilePath = filePath;
        }

        public string LoadBook()
        {
            // The path must exist and end in .epub, which also ensures GetAssetPath later finds a
            // dot to cut at.
            if (string.IsNullOrWhiteSpace(FilePath) || !File.Exists(FilePath) || !FilePath.EndsWith(".epub", StringComparison.CurrentCultureIgnoreCase))
            {
                return null;
            }
            try
            {
                _book = EpubReader.ReadBook(FilePath);
                _fontList = new List<string>();

                // Assets are written before the first ReadPage so _fontList is already filled when
                // page 1 is rewritten.
                LoadAssets();

                // A book with an empty reading order still loads its assets but yields null
                // instead of a page.
                return _book?.ReadingOrder?.Count >= 1 ? ReadPage(1) : null;
            }
            catch (Exception ex)
            {
                // Parse or disk errors are only logged; the caller gets null, the same as for a
                // rejected path.
                Console.WriteLine("LoadBook() failed: " + ex.Message);
            }
            return null;
        }

        public void CloseBook()
        {
            // Deletes files one by one, ignoring each failure, recurses into subfolders, then
            // removes the folder itself; Directory.Delete here is non-recursive, so the folder
            // must be empty by then.
            void deleteDirectory(string directoryPath)
            {

                if (Directory.Exists(directoryPath))
                {
                    foreach (string filePath in Directory.GetFiles(directoryPath))
                    {
                        try { File.Delete(filePath); } catch (Exception) { }
                    }
                    foreach (string subdirectoryPath in Directory.GetDirectories(directoryPath))
                    {
                        deleteDirectory(subdirectoryPath);
                    }
                    Directory.Delete(directoryPath);
                }
            }

            if (_book == null || string.IsNullOrWhiteSpace(FilePath))
            {
                return;
            }
            // Only the extracted asset folder is removed; _book and PageNumber are left as they
            // are.
            deleteDirectory(this.GetAssetPath());
        }

        public byte[] GetCoverImage()
        {
            if (_book == null || string.IsNullOrWhiteSpace(FilePath))
            {
                return null;
            }

            // No image yet (null), so the fallback checks below run when no cover name is found.
            EpubLocalByteContentFile image = null;

            // Fallback order: an image key containing the declared cover key, then a lowercased
            // key containing "cover", then the first local image, else null. With no declared
            // cover and keys "img/Cover.jpg" and "img/p1.jpg", the second check picks
            // "img/Cover.jpg".
            var coverName = _book.Content.Cover?.Key;
            if (!string.IsNullOrWhiteSpace(coverName))
            {
                image = _book.Content.Images.Local.Where(i => i.Key.ToLowerInvariant().Contains(coverName)).FirstOrDefault();
            }

            if (string.IsNullOrWhiteSpace(image?.Key))
            {
                image = _book.Content.Images.Local.Where(i => i.Key.ToLowerInvariant().Contains("cover")).FirstOrDefault();
            }
            if (string.IsNullOrWhiteSpace(image?.Key))
            {
                image = _book.Content.Images.Local.FirstOrDefault();
            }

            return image?.Content;
        }

        /// <summary>
        /// Extracts into GetAssetPath(), creating it if needed, in the order images, fonts, CSS.
        /// Files already on disk are kept, so reopening the same book reuses the earlier
        /// extraction. CSS text goes through InjectFonts before it is written, so font URLs inside
        /// stylesheets point at the extracted copies.
        /// </summary>
        private void LoadAssets()
        {
            void LoadImages(string directory)
            {
                foreach (var image in _book.Content.Images.Local)
                {
                    // Keys that resolve outside the asset folder give null and are skipped without
                    // writing.
                    var path = GetPathInsideDirectory(directory, image.Key);
                    if (path == null)
                    {
                        continue;
                    }
                    var fileDirectory = Path.GetDirectoryName(path);
                    if (!Directory.Exists(fileDirectory))
                    {
                        Directory.CreateDirectory(fileDirectory);
                    }
                    if (!File.Exists(path))
                    {
                        File.WriteAllBytes(path, image.Content);
                    }
                }
            }

            void LoadCSS(string directory)
            {

                foreach (var css in _book.Content.Css.Local)
                {
                    var path = GetPathInsideDirectory(directory, css.Key);
                    if (path == null)
                    {
                        continue;
                    }
                    var fileDirectory = Path.GetDirectoryName(path);
                    if (!Directory.Exists(fileDirectory))
                    {
                        Directory.CreateDirectory(fileDirectory);
                    }
                    if (!File.Exists(path))
                    {
                        var text = InjectFonts(css.Content);
                        File.WriteAllText(path, text);
                    }
                }
            }

            void LoadFonts(string directory)
            {
                foreach (var item in _book.Content.AllFiles.Local)
                {
                    // Any file whose key contains "font" in any case counts as a font. Byte files
                    // written in this call, or by an earlier load, are added to _fontList.
                    if (item.Key.ToLowerInvariant().Contains("font"))
                    {
                        var path = GetPathInsideDirectory(directory, item.Key);
                        if (path == null)
                        {
                            continue;
                        }
                        var fileDirectory = Path.GetDirectoryName(path);
                        if (!Directory.Exists(fileDirectory))
                        {
                            Directory.CreateDirectory(fileDirectory);
                        }
                        if (!File.Exists(path))
                        {
                            // Only byte-content entries are written; a text entry whose key
                            // contains "font" and is not yet on disk is neither written nor
                            // listed.
                            if (item is EpubLocalByteContentFile byteContentFile)
                            {
                                File.WriteAllBytes(path, byteContentFile.Content);
                                _fontList.Add(item.Key);
                            }
                        }
                        else
                        {
                            _fontList.Add(item.Key);
                        }
                    }
                }
            }

            if (_book == null || string.IsNullOrWhiteSpace(FilePath))
            {
                return;
            }
            var assetPath = GetAssetPath();

            if (!Directory.Exists(assetPath))
            {
                Directory.CreateDirectory(assetPath);
            }

            LoadImages(assetPath);
            LoadFonts(assetPath);
            LoadCSS(assetPath);
        }

        private static string GetPathInsideDirectory(string directory, string name)
        {
            // Both paths are made absolute and the base gets exactly one trailing separator, so a
            // sibling such as "story_files2" fails the prefix test. Example: directory
            // "/b/story_files" and name "../x.css" resolve to "/b/x.css", which does not start
            // with "/b/story_files/", so null is returned.
            var basePath = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var path = Path.GetFullPath(Path.Combine(directory, name));
            return path.StartsWith(basePath, StringComparison.Ordinal) ? path : null;
        }

        public string GetAssetPath()
        {
            // Cuts at the last dot: "/home/u/story.epub" gives "/home/u/story_files".
            return FilePath.Substring(0, FilePath.LastIndexOf(".")) + "_files";
        }

        private string InjectLocalAssets(string data)
        {
            var uri = $"file://{GetAssetPath()}";
            foreach (var image in _book.Content.Images.Local)
            {
                var path = Path.Combine(uri, image.Key);
                data = data.Replace(image.Key, path);
            }
            foreach (var css in _book.Content.Css.Local)
            {
                var path = Path.Combine(uri, css.Key);
                data = data.Replace(css.Key, path);
            }
            foreach (var item in _fontList)
            {
                var path = Path.Combine(uri, item);
                data = data.Replace(item, path);
            }

            // A self-closing empty title is rewritten as an open and close pair.
            data = data.Replace("<title/>", "<title></title>");

            return data;
        }

        private string InjectFonts(string data)
        {
            // Same rewrite as InjectLocalAssets, but for every file whose key contains "font",
            // whether or not it was extracted.
            var uri = $"file://{GetAssetPath()}";
            foreach (var item in _book.Content.AllFiles.Local)
            {
                if (item.Key.ToLowerInvariant().Contains("font"))
                {
                    var path = Path.Combine(uri, item.Key);
                    data = data.Replace(item.Key, path);
                }
            }
            return data;
        }

        private string ReadPage(int page)
        {
            if (_book == null)
            {
                return null;
            }

            // Out-of-range pages return null and leave PageNumber unchanged, so ReadNextPage on
            // the last page or ReadPreviousPage on page 1 returns null and stays put.
            if (_book.ReadingOrder.Count() < page || page < 1)
            {
                return null;
            }

            PageNumber = page;

            // ReadingOrder is zero-based, hence the minus one.
            return InjectLocalAssets(_book.ReadingOrder[PageNumber - 1].Content);
        }

        public string ReadNextPage()
        {
            return ReadPage(PageNumber + 1);
        }

        public string ReadPreviousPage()
        {
            return ReadPage(PageNumber - 1);
        }

        public string ReadCurrentPage()
        {
            return ReadPage(PageNumber);
        }

    }
}
