// Stand-in for Unity Netcode for GameObjects (Unity.Netcode) and Unity.Collections: one network
// manager per process, started as host or client; named messages reach every handler registered
// under their name in this process.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Temp }
}

namespace Unity.Netcode
{
    public enum NetworkDelivery { ReliableSequenced, ReliableFragmentedSequenced }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }

        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsConnectedClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        public CustomMessagingManager CustomMessagingManager { get; } = new CustomMessagingManager();

        private void Awake() => Singleton = this;

        /// <summary>This process is the server and its own client, with id 0.</summary>
        public bool StartHost()
        {
            IsServer = IsHost = IsClient = IsConnectedClient = true;
            LocalClientId = 0;
            return true;
        }

        /// <summary>This process is a client only; the server is another process.</summary>
        public bool StartClient(ulong clientId = 1)
        {
            // The client counts as connected at once and keeps the id passed in; the library
            // connects through a transport and takes its id from the server.
            IsClient = IsConnectedClient = true;
            IsServer = IsHost = false;
            LocalClientId = clientId;
            return true;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;
    }

    public class NetworkObject : Component
    {
        public bool IsSpawned { get; private set; }
        public void Spawn(bool destroyWithScene = false) => IsSpawned = true;
    }

    public struct NetworkObjectReference
    {
        private NetworkObject networkObject;

        public bool TryGet(out NetworkObject obj)
        {
            obj = networkObject;
            return obj != null;
        }

        public static implicit operator NetworkObjectReference(NetworkObject obj) => new NetworkObjectReference { networkObject = obj };
    }

    public class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);

        private readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();

        /// <summary>A second registration under the same name replaces the first.</summary>
        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate callback) => handlers[name] = callback;

        public void SendNamedMessageToAll(string messageName, FastBufferWriter messageStream, NetworkDelivery networkDelivery = NetworkDelivery.ReliableSequenced)
        {
            // Only this process's handler runs, with the server id as sender; the library sends
            // the bytes to connected clients over its transport.
            if (handlers.TryGetValue(messageName, out var handler))
                handler(NetworkManager.ServerClientId, new FastBufferReader(messageStream.ToArray()));
        }
    }

    public struct FastBufferWriter
    {
        private readonly List<byte> buffer;

        /// <summary>
        /// The list grows past size; the library's writer, without a larger maxSize, throws once a
        /// write exceeds it.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator) { buffer = new List<byte>(size); }

        public void WriteValueSafe<T>(in T value) where T : unmanaged
        {
            T copy = value;
            buffer.AddRange(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref copy, 1)).ToArray());
        }

        public byte[] ToArray() => buffer.ToArray();
    }

    public struct FastBufferReader
    {
        private readonly byte[] data;
        private int position;

        public FastBufferReader(byte[] data) { this.data = data; position = 0; }

        /// <summary>Reads back, in order, what the writer wrote.</summary>
        public void ReadValueSafe<T>(out T value) where T : unmanaged
        {
            int size = Marshal.SizeOf<T>();
            value = MemoryMarshal.Read<T>(data.AsSpan(position, size));
            position += size;
        }
    }
}
