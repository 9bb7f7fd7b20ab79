/*
 * Error payload holding one message string in error.
 */
namespace Calrara.Sdk.Models.V1
{
    public class ErrorResponseModel
    {
        public string error { get; set; }
    }
}
