/*
 * Declares created and updated timestamps and a nullable deleted timestamp.
 */
using System;

namespace Calrara.Sdk
{
    public interface ITemporal
    {
        DateTime created { get; set; }
        DateTime updated { get; set; }
        DateTime? deleted { get; set; }
    }
}
