/*
 * Book listing shape with title and resource path; the detail response inherits it and adds
 * author, publisher and description.
 */
using System.ComponentModel.DataAnnotations;

namespace Calrara.Sdk.Models.V1
{
    public class BookDetailResponse:BookResponse
    {
        public string Author { get; set; }

        public string Publisher { get; set; }
        public string Description { get; set; }
    }

    public class BookResponse
    {
        public string Title { get; set; }
        public string ResourcePath { get; set; }
    }
}
