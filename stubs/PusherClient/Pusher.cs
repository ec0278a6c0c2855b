// Stand-in for the PusherClient package (the push service's client): the members NorviLio calls.
// There is no service here: connecting and subscribing succeed at once, and a Trigger on a channel
// reaches the handlers bound on that channel, as the service would deliver the event.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PusherClient
{
    public enum ConnectionState
    {
        Connecting,
        Connected,
        Disconnecting,
        Disconnected,
    }

    public class PusherOptions
    {
        public string Cluster { get; set; }
    }

    public class PusherException : Exception
    {
        public PusherException(string message, int pusherCode) : base(message)
        {
            PusherCode = pusherCode;
        }

        public int PusherCode { get; }
    }

    public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionState state);
    public delegate void ErrorEventHandler(object sender, PusherException error);
    public delegate void SubscriptionEventHandler(object sender);

    public class Pusher
    {
        private readonly List<Channel> _channels = new List<Channel>();

        /// <summary>
        /// The key and options are ignored in this stub; the real client uses them to reach the
        /// service.
        /// </summary>
        public Pusher(string applicationKey, PusherOptions options)
        {
        }

        public event ConnectionStateChangedEventHandler ConnectionStateChanged;
#pragma warning disable CS0067 // no service, so no service errors
        public event ErrorEventHandler Error;
#pragma warning restore CS0067

        public Task<ConnectionState> ConnectAsync()
        {
            SetState(ConnectionState.Connecting);
            SetState(ConnectionState.Connected);
            return Task.FromResult(ConnectionState.Connected);
        }

        /// <summary>
        /// Each call here adds a new channel, even for a name already subscribed, unlike the real
        /// client, which keeps one channel per name.
        /// </summary>
        public Task<Channel> SubscribeAsync(string channelName, SubscriptionEventHandler subscribedEventHandler = null)
        {
            var channel = new Channel(channelName);
            channel.Subscribed += subscribedEventHandler;
            _channels.Add(channel);
            channel.SetSubscribed(true);
            return Task.FromResult(channel);
        }

        public Task DisconnectAsync()
        {
            SetState(ConnectionState.Disconnecting);
            foreach (var channel in _channels)
            {
                channel.SetSubscribed(false);
            }
            SetState(ConnectionState.Disconnected);
            return Task.CompletedTask;
        }

        private void SetState(ConnectionState state)
        {
            ConnectionStateChanged?.Invoke(this, state);
        }
    }

    public class Channel
    {
        private readonly Dictionary<string, List<Action<dynamic>>> _handlers = new Dictionary<string, List<Action<dynamic>>>();

        private readonly string _name;

        internal Channel(string name)
        {
            _name = name;
        }

        public bool IsSubscribed { get; private set; }
        public event SubscriptionEventHandler Subscribed;

        internal void SetSubscribed(bool subscribed)
        {
            IsSubscribed = subscribed;
            if (subscribed)
            {
                Subscribed?.Invoke(this);
            }
        }

        public void Bind(string eventName, Action<dynamic> listener)
        {
            if (!_handlers.TryGetValue(eventName, out var listeners))
            {
                _handlers[eventName] = listeners = new List<Action<dynamic>>();
            }
            listeners.Add(listener);
        }

        /// <summary>
        /// Delivers the event to the handlers bound on this channel as the service sends events:
        /// an object with "event", "channel" and "data", the data as JSON text.
        /// </summary>
        public void Trigger(string eventName, object obj)
        {
            var message = new JObject
            {
                ["event"] = eventName,
                ["channel"] = _name,
                ["data"] = obj as string ?? JsonConvert.SerializeObject(obj),
            };
            if (_handlers.TryGetValue(eventName, out var listeners))
            {
                foreach (var listener in listeners.ToArray())
                {
                    listener(message);
                }
            }
        }
    }
}
