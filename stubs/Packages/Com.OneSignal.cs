// Stand-in for the Com.OneSignal package (a push service; not served here). It registers no
// device anywhere: IdsAvailable calls back, on the UI thread, with a device id made once per run.
using System;
using Com.OneSignal.Abstractions;
using Xamarin.Forms;

namespace Com.OneSignal.Abstractions
{
    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }
}

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        static readonly string playerId = Guid.NewGuid().ToString();

        public OneSignal StartInit(string appId)
        {
            return this;
        }

        public OneSignal InFocusDisplaying(OSInFocusDisplayOption option)
        {
            return this;
        }

        public void EndInit()
        {
        }

        public void IdsAvailable(Action<string, string> idsAvailable)
        {
            Device.BeginInvokeOnMainThread(() => idsAvailable(playerId, null));
        }
    }
}
