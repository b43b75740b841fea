// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): the token/message events, raised only by a test's own call (no push service here).
using System;
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string From { get; set; }
        public string MessageId { get; set; }
        public string RawData { get; set; }
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; private set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; private set; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        internal static void RaiseToken(string token) { TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token)); }
        internal static void RaiseMessage(FirebaseMessage message) { MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message)); }
    }

    /// <summary>Test-only entries: what the push service would deliver.</summary>
    public static class FirebaseMessagingStandIn
    {
        public static void RaiseTokenReceived(string token) { FirebaseMessaging.RaiseToken(token); }
        public static void RaiseMessageReceived(FirebaseMessage message) { FirebaseMessaging.RaiseMessage(message); }
    }
}
