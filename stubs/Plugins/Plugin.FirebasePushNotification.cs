// Stand-in of Plugin.FirebasePushNotification (+ .Abstractions): package not served here.
// The phone gets one device token, kept with the subscribed topics in fcm.json in its private files folder.
// FirebasePushNotificationImplementation.ReceiveNotification / OpenNotification / RefreshToken do what the push
// service would: deliver a payload, report the user opening a notification, and issue a new token.
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.FirebasePushNotification.Abstractions;
using Plugins;

namespace Plugin.FirebasePushNotification.Abstractions
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) => Token = token;

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) => Data = data;

        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier = "")
        {
            Data = data;
            Identifier = identifier;
        }

        public IDictionary<string, object> Data { get; }

        public string Identifier { get; }
    }
}

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static FirebasePushNotificationImplementation Current { get; } = new FirebasePushNotificationImplementation();
    }

    public class FirebasePushNotificationImplementation
    {
        const string FileName = "fcm.json";
        readonly PerPhone<State> _state = new PerPhone<State>(() => PhoneFiles.Read<State>(FileName));

        internal FirebasePushNotificationImplementation()
        {
        }

        class State
        {
            public string Token { get; set; }
            public SortedSet<string> Topics { get; set; } = new SortedSet<string>();
        }

        /// <summary>This phone's device token, issued at first use and kept in its files.</summary>
        public string Token
        {
            get
            {
                lock (_state)
                    return _state.Value.Token ?? Issue(_state.Value);
            }
        }

        public IReadOnlyCollection<string> SubscribedTopics
        {
            get
            {
                lock (_state)
                    return _state.Value.Topics.ToList();
            }
        }

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        public void Subscribe(string topic)
        {
            lock (_state)
            {
                if (_state.Value.Topics.Add(topic))
                    PhoneFiles.Write(FileName, _state.Value);
            }
        }

        /// <summary>The push service delivers a data payload to the running app.</summary>
        public static void ReceiveNotification(IDictionary<string, object> data)
        {
            var current = CrossFirebasePushNotification.Current;
            current.OnNotificationReceived?.Invoke(current, new FirebasePushNotificationDataEventArgs(data));
        }

        /// <summary>The user opens a notification carrying this payload.</summary>
        public static void OpenNotification(IDictionary<string, object> data, string identifier = "")
        {
            var current = CrossFirebasePushNotification.Current;
            current.OnNotificationOpened?.Invoke(current, new FirebasePushNotificationResponseEventArgs(data, identifier));
        }

        /// <summary>The push service replaces this phone's token; returns the new one.</summary>
        public static string RefreshToken()
        {
            var current = CrossFirebasePushNotification.Current;
            string token;
            lock (current._state)
                token = Issue(current._state.Value);
            current.OnTokenRefresh?.Invoke(current, new FirebasePushNotificationTokenEventArgs(token));
            return token;
        }

        static string Issue(State state)
        {
            state.Token = "fcm-" + Guid.NewGuid().ToString("N");
            PhoneFiles.Write(FileName, state);
            return state.Token;
        }
    }
}
