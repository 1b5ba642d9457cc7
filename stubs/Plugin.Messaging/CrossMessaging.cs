// Stand-in for the Xam.Plugins.Messaging package, which no registry here serves: only the members
// that ZenbeRo calls. A device stand-in: there is no phone line here, so the dialer prints the
// number it would call.
using System;
using Plugin.Messaging;

namespace Plugin.Messaging
{
    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number, string name = null);
    }

    public interface IMessaging
    {
        IPhoneCallTask PhoneDialer { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new ConsoleMessaging();
    }

    class ConsoleMessaging : IMessaging, IPhoneCallTask
    {
        public IPhoneCallTask PhoneDialer => this;
        public bool CanMakePhoneCall => true;

        public void MakePhoneCall(string number, string name = null)
        {
            Console.WriteLine("Chiamata al numero " + number);
        }
    }
}
