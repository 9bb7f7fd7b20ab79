/*
 * Adds to BookResponse a flag telling whether the book is stored on the device.
 */
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Models
{
    public class Book : BookResponse
    {
        public bool IsInLocalStorage { get; set; }
    }
}
