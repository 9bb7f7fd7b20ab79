/*
 * Exposes a settable static delegate that produces an IKeyValueStore from a string.
 */
using System;

namespace Calrara.App.Services
{
    public class KeyValueStoreFactory
    {
        public static System.Func<string, IKeyValueStore> EditGroup { get; set; }
    }
}
