/*
 * Exposes VideoSourceBase under a V1 model name and adds no members.
 */
using System.ComponentModel.DataAnnotations;

namespace Calrara.Sdk.Models.V1
{
    public class VideoSourceModel : VideoSourceBase
    {
    }
}
