/*
 * A directory listing for the file-provider interface; the non-generic enumerator forwards to the
 * generic one, and Exists is never assigned, so it reads false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Extensions.FileProviders;

namespace Calrara.App.Helpers
{
    public class ResourceDirectoryContents : IDirectoryContents
    {
        public IEnumerator<IFileInfo> GetEnumerator()
        {
            throw new NotImplementedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public bool Exists { get; }
    }
}
