using System;
using System.ComponentModel.DataAnnotations.Schema;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models
{
    /// <summary>
    /// A book's details kept on the device; client_path is the downloaded file, if any.
    /// </summary>
    [Table("book_detail")]
    public class BookDetail : BookDetailResponse
    {
        public Guid id { get; set; }
        public string client_path { get; set; }

        [NotMapped]
        public bool IsInLocalStorage { get; set; }
    }
}
