using System;

namespace Calrara.App
{
    /// <summary>
    /// HttpClient timeouts. LongTimeout is for the clients that move books and videos.
    /// </summary>
    public static class CommunicationSettings
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        public static readonly TimeSpan LongTimeout = TimeSpan.FromMinutes(10);
    }
}
