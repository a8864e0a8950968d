// Small working replacement for LethalNetworkAPI, a library plug-in not served here, written from
// its callers: network variables, messages and events, delivered by identifier to the peers of
// this process (a host is the server and its own client), and only once the network is started.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace LethalNetworkAPI
{
    public enum LNetworkVariableWritePerms { Server }

    internal static class Peers
    {
        private static readonly Dictionary<string, List<object>> byIdentifier = new Dictionary<string, List<object>>();

        internal static void Add(string identifier, object peer)
        {
            if (!byIdentifier.TryGetValue(identifier, out var list)) byIdentifier[identifier] = list = new List<object>();
            list.Add(peer);
        }

        internal static IEnumerable<T> Of<T>(string identifier) =>
            byIdentifier.TryGetValue(identifier, out var list) ? list.OfType<T>().ToList() : Enumerable.Empty<T>();

        internal static bool Started => NetworkManager.Singleton != null && NetworkManager.Singleton.IsClient;
        internal static bool IsServer => Started && NetworkManager.Singleton.IsServer;
    }

    public class LNetworkVariable<TData>
    {
        private string identifier;
        private LNetworkVariableWritePerms writePerms;
        private Action<TData, TData> onValueChanged;
        private TData value;

        public static LNetworkVariable<TData> Connect(string identifier, TData defaultValue = default, LNetworkVariableWritePerms writePerms = LNetworkVariableWritePerms.Server, Action<TData, TData> onValueChanged = null)
        {
            var variable = new LNetworkVariable<TData> { identifier = identifier, value = defaultValue, writePerms = writePerms, onValueChanged = onValueChanged };
            Peers.Add(identifier, variable);
            return variable;
        }

        /// <summary>A write the permission allows reaches every client, which stores it and calls onValueChanged(old, new).</summary>
        public TData Value
        {
            get => value;
            set
            {
                if (!Peers.Started) return;
                if (writePerms == LNetworkVariableWritePerms.Server && !Peers.IsServer)
                {
                    Debug.LogError($"[LethalNetworkAPI] {identifier}: only the server may write this variable.");
                    return;
                }
                foreach (var peer in Peers.Of<LNetworkVariable<TData>>(identifier))
                {
                    TData old = peer.value;
                    peer.value = value;
                    peer.onValueChanged?.Invoke(old, value);
                }
            }
        }
    }

    public class LNetworkMessage<TData>
    {
        private string identifier;

        public event Action<TData> OnClientReceived;
        public event Action<TData, ulong> OnServerReceived;

        public static LNetworkMessage<TData> Connect(string identifier)
        {
            var message = new LNetworkMessage<TData> { identifier = identifier };
            Peers.Add(identifier, message);
            return message;
        }

        /// <summary>Raises OnServerReceived(data, sender's id) on the server, when it is this process.</summary>
        public void SendServer(TData data)
        {
            if (!Peers.IsServer) return;
            foreach (var peer in Peers.Of<LNetworkMessage<TData>>(identifier)) peer.OnServerReceived?.Invoke(data, NetworkManager.Singleton.LocalClientId);
        }

        public void SendClients(TData data)
        {
            if (!Peers.IsServer)
            {
                Debug.LogError($"[LethalNetworkAPI] {identifier}: only the server may send to clients.");
                return;
            }
            foreach (var peer in Peers.Of<LNetworkMessage<TData>>(identifier)) peer.OnClientReceived?.Invoke(data);
        }
    }

    public class LNetworkEvent
    {
        private string identifier;
        private Action onClientReceived;

        public static LNetworkEvent Connect(string identifier, Action<ulong> onServerReceived, Action onClientReceived)
        {
            var networkEvent = new LNetworkEvent { identifier = identifier, onClientReceived = onClientReceived };
            Peers.Add(identifier, networkEvent);
            return networkEvent;
        }

        public void InvokeClients()
        {
            if (!Peers.IsServer) return;
            foreach (var peer in Peers.Of<LNetworkEvent>(identifier)) peer.onClientReceived?.Invoke();
        }
    }
}
