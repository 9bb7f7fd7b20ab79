/*
 * Keeps image records in the local CalraraContext, mapping between the Image entity and the client
 * and SDK model types with AutoMapper, and deletes the matching image files from disk when a
 * record is removed. Each public method puts its database work in lambdas handed to the DbService
 * base helpers; updates and deletes pass one lambda that loads the existing row by id and another
 * that applies the change. Uploading an image file goes straight to ImageClient without touching
 * the database.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calrara.App.Data;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.App.Models.View;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Services
{
    /// <summary>
    /// Local image records in CalraraContext. The lambdas passed to DbService's
    /// Read/Create/Update/DeleteAsync do the database work, and client_status is supplied to them
    /// by those helpers.
    /// </summary>
    public class ImageService : DbService
    {
        private readonly CalraraContext _db;
        private readonly ImageClient _client;
        private readonly IFileHelper _fileHelper;

        public ImageService(CalraraContext db, ImageClient client, IFileHelper fileHelper, INetworkHelper networkHelper) : base(networkHelper)
        {
            _db = db;
            _client = client;
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// A non-GUID id throws before any lookup; otherwise the Image entity is returned, or null
        /// when no row has that id.
        /// </summary>
        public Task<Image> ReadImagAsync(string id)
        {
            if (!Guid.TryParse(id, out Guid parsedId))
            {
                throw new Exception("Image ID must be a GUID");
            }

            return ReadAsync(parsedId, async imageId =>
            {
                var image = await _db.Images.ReadDetailsAsync(imageId);
                if (image == null)
                {
                    return null;
                }
                return image;
            });
        }

        /// <summary>
        /// Same lookup as ReadImagAsync, but the found entity is mapped to ImageClientModel.
        /// </summary>
        public Task<ImageClientModel> ReadImageModelAsync(string id)
        {
            if (!Guid.TryParse(id, out Guid parsedId))
            {
                throw new Exception("Image ID must be a GUID");
            }

            return ReadAsync(parsedId, async imageId =>
            {
                var image = await _db.Images.ReadDetailsAsync(imageId);
                if (image == null)
                {
                    return null;
                }
                return Mapper.Map<ImageClientModel>(image);
            });
        }

        public Task<ImageClientModel> CreateImageModelAsync(ImageClientModel model)
        {
            return CreateAsync(model, (mod, clientStatus) =>
            {
                // client_status comes from the base helper and overrides whatever the mapper
                // copied.
                var image = Mapper.Map<Image>(mod);
                image.client_status = clientStatus;
                _db.Images.Add(image);
                return _db.SaveChangesAsync();
            });
        }

        public Task<ImageClientModel> UpdateImageModelAsync(ImageClientModel model, bool readyToUpload = false)
        {
            return UpdateAsync(model, async mod =>
            {
                // Finds the row whose id equals model.id and throws if it is absent, so updating
                // an unknown image fails instead of inserting one.
                var image = await _db.Images.Where(s => s.id == model.id)?.SingleOrDefaultAsync();
                if (image == null)
                {
                    throw new Exception("Expected image not found");
                }
                return image;
            }, async (mod, image, clientStatus) =>
            {
                Mapper.Map(mod, image);
                image.client_status = clientStatus;
                // ready_to_upload is written on every update, so a call without readyToUpload set
                // to true clears a flag set earlier.
                image.ready_to_upload = readyToUpload;
                _db.Images.Update(image);
                await _db.SaveChangesAsync();
            });
        }

        public Task<Image> UpdateImageAsync(Image model, bool readyToUpload = false)
        {
            return UpdateAsync(model, async mod =>
            {
                var image = await _db.Images.Where(s => s.id == model.id)?.SingleOrDefaultAsync();
                if (image == null)
                {
                    throw new Exception("Expected image not found");
                }
                return image;
            }, async (mod, image, clientStatus) =>
            {
                // SetValues copies the model's property values onto the loaded entity, in place of
                // the AutoMapper step used by UpdateImageModelAsync.
                _db.Entry(image).CurrentValues.SetValues(mod);
                image.client_status = clientStatus;
                image.ready_to_upload = readyToUpload;
                _db.Images.Update(image);
                await _db.SaveChangesAsync();
            });
        }

        public Task DeleteImageModelAsync(ImageModel model)
        {
            return DeleteAsync(model, async mod =>
            {
                var image = await _db.Images.Where(s => s.id == model.id)?.SingleOrDefaultAsync();
                if (image == null)
                {
                    throw new Exception("Expected image not found");
                }
                return image;
            }, async image =>
            {
                // Both delete lambdas do the same work: remove the image file and its thumbnail
                // from disk, then remove the row and save.
                DeleteImageFileFromDisk(image);
                _db.Images.Remove(image);
                await _db.SaveChangesAsync();
            }, async (mod, image, clientStatus) =>
            {
                DeleteImageFileFromDisk(image);
                _db.Images.Remove(image);
                await _db.SaveChangesAsync();
            });

        }

        private void DeleteImageFileFromDisk(Image image)
        {
            if (image.client_path != null)
            {
                // The stored client_path is passed through GetNewFilePathAfterInstall before any
                // file is touched.
                string finalfullpath = _fileHelper.GetNewFilePathAfterInstall(image.client_path);
                try
                {
                    if (File.Exists(finalfullpath))
                    {
                        File.Delete(finalfullpath);
                    }
                    //now the thumbnail
                    string thumpath = finalfullpath.Replace("IMG_", "THB_");
                    thumpath = thumpath.Replace(".jpg", ".png");
                    if (File.Exists(thumpath))
                    {
                        File.Delete(thumpath);
                    }
                }
                catch (Exception dele)
                {
                    // File errors are logged and swallowed, so the database removal that follows
                    // still runs.
                    Console.WriteLine("Calrara ImageService: DeleteImageFileFromDisk: " + dele.Message);
                }
            }
        }

        public async Task CreateImageFileAsync(string id, string imagePath, string authToken)
        {
            await _client.PostFileAsync(id, imagePath, authToken);

        }
    }
}
