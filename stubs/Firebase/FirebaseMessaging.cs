// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): the token event, raised only by a test's own call; no message arrives (no push service here).
using System;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string RawData { get; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; private set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived { add { } remove { } }

        internal static void RaiseToken(string token) { TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token)); }
    }

    /// <summary>Test-only entries: what the push service would deliver.</summary>
    public static class FirebaseMessagingStandIn
    {
        public static void RaiseTokenReceived(string token) { FirebaseMessaging.RaiseToken(token); }
    }
}
