// Stands in for OneSignalSDK.Xamarin (push service): no push server is reached; the device's
// push id is a stand-in made once per run.
using System;

namespace OneSignalSDK.Xamarin
{
    public class OneSignal
    {
        public static OneSignal Default { get; } = new OneSignal();

        public string UserId { get; } = Guid.NewGuid().ToString();

        public void Initialize(string appId)
        {
        }
    }
}
