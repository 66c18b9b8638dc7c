// Stands in for Plugin.Share (the system share sheet): there is no sheet here, so each message
// it is asked to share is kept in Shared, for a test or the launcher to read.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }

    public class ShareOptions
    {
    }
}

namespace Plugin.Share
{
    public class CrossShare
    {
        public static bool IsSupported => true;

        public static CrossShare Current { get; } = new CrossShare();

        public readonly List<ShareMessage> Shared = new List<ShareMessage>();

        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            Shared.Add(message);
            return Task.FromResult(true);
        }
    }
}
