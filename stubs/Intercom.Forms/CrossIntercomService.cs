// Stand-in for Intercom.Forms' shared API (the Intercom support chat), a service that can't be had here: it keeps the
// registered user and, asked to present the messenger, prints that the messenger opened for that user.
using System;

namespace Intercom.Forms
{
    public interface IIntercomService
    {
        void SetUserHash(string userHash);
        void RegisterUserWithUserId(string userId);
        void PresentMessenger();
    }

    public static class CrossIntercomService
    {
        public static IIntercomService Current { get; } = new Messenger();

        private class Messenger : IIntercomService
        {
            private string userId;

            public void SetUserHash(string userHash) { }
            public void RegisterUserWithUserId(string userId) => this.userId = userId;
            public void PresentMessenger() => Console.WriteLine($"[intercom] messenger opened for user {userId}");
        }
    }
}
