// Stands in for the SocketIO asset's SocketIOComponent and SocketIOEvent: talks to the in-process GameServer.SocketStandIn; what comes back is queued and handed to the handlers in Update, on the frame loop.
using System;
using System.Collections.Generic;
using GameServer;
using SimpleJSON;
using UnityEngine;

namespace SocketIO
{
    public class SocketIOEvent
    {
        public string name;
        public JSONObject data;
        public SocketIOEvent(string name, JSONObject data) { this.name = name; this.data = data; }
    }

    public class SocketIOComponent : MonoBehaviour
    {
        // While set, the socket connects whenever it is not connected (Close clears it).
        public bool autoConnect;
        public float pingInterval = 25f;
        readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
        readonly List<KeyValuePair<string, string>> outbox = new List<KeyValuePair<string, string>>();
        SocketStandIn server;
        SocketStandIn.Client client;

        public bool IsConnected => client != null && !client.Closed;

        public void Connect()
        {
            if (client != null) return;
            server = SocketStandIn.Shared;
            client = server.Connect();
            // Events emitted before the connection opened go out now, as socket.io buffers them.
            foreach (var m in outbox) server.Emit(client, m.Key, m.Value);
            outbox.Clear();
        }

        public void Close()
        {
            autoConnect = false;
            if (client != null) server.Disconnect(client);
            client = null;
        }

        public void On(string ev, Action<SocketIOEvent> callback)
        {
            if (!handlers.TryGetValue(ev, out var list)) handlers[ev] = list = new List<Action<SocketIOEvent>>();
            list.Add(callback);
        }

        public void Off(string ev, Action<SocketIOEvent> callback)
        {
            if (handlers.TryGetValue(ev, out var list)) list.Remove(callback);
        }

        public void ClearCallback() { handlers.Clear(); }

        public void Emit(string ev, JSONNode data)
        {
            string json = data == null ? "{}" : data.ToString();
            if (IsConnected) server.Emit(client, ev, json); else outbox.Add(new KeyValuePair<string, string>(ev, json));
        }

        void Update()
        {
            if (autoConnect && client == null) Connect();
            while (client != null && client.Inbox.Count > 0)
            {
                var m = client.Inbox.Dequeue();
                if (!handlers.TryGetValue(m.Key, out var list)) continue;
                var e = new SocketIOEvent(m.Key, new JSONObject(m.Value));
                foreach (var handler in list.ToArray())
                {
                    try { handler(e); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
            }
        }

        void OnDestroy() { Close(); }
    }
}
