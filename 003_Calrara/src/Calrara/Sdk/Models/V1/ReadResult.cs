/*
 * Wraps any payload of type T with a sync timestamp.
 */
using System;

namespace Calrara.Sdk.Models.V1
{
    public class ReadResult<T>
    {
        public T data { get; set; }

        public DateTime sync { get; set; }
    }
}
