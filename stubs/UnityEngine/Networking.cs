// A stand-in for Unity's networking, not Unity: one game with no wire, where a [Command] or [ClientRpc] runs where it is called;
// only the discovery's broadcasts travel, over UDP on the loopback address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
	public class SyncVarAttribute : Attribute { }
	public class CommandAttribute : Attribute { }
	public class ClientRpcAttribute : Attribute { }
	public class ClientAttribute : Attribute { }

	public struct NetworkInstanceId
	{
		public uint Value;
		public override string ToString() => Value.ToString();
	}

	public class NetworkIdentity : MonoBehaviour
	{
		public NetworkInstanceId netId { get; internal set; }
		public bool isLocalPlayer { get; internal set; }
	}

	public class NetworkBehaviour : MonoBehaviour
	{
		public bool isLocalPlayer => GetComponent<NetworkIdentity>().isLocalPlayer;
		public virtual void OnStartClient() { }

		internal override string Show()
		{
			IEnumerable<FieldInfo> fields = GetType().GetFields().Where(f => f.IsDefined(typeof(SyncVarAttribute)));
			return fields.Any() ? string.Join(" ", fields.Select(f => f.Name + "=" + f.GetValue(this))) : null;
		}
	}

	public class NetworkStartPosition : MonoBehaviour { }

	public struct NetworkBroadcastResult
	{
		public string serverAddress;
		public byte[] broadcastData;
	}

	public static class NetworkTransport
	{
		public static void Init() { }
		public static void Shutdown() => NetworkDiscovery.running.ToList().ForEach(d => d.StopBroadcast());
	}

	public class NetworkDiscovery : MonoBehaviour
	{
		const int port = 47777;
		internal static List<NetworkDiscovery> running = new List<NetworkDiscovery>();
		static int hosts;
		public string broadcastData = "HELLO";
		public int hostId = hosts++;
		public bool isServer, isClient;
		public Dictionary<string, NetworkBroadcastResult> broadcastsReceived;
		UdpClient socket;
		Timer timer;

		public bool Initialize() => true;

		// Sends broadcastData, as UTF-16, every second to the discovery port of this machine.
		public bool StartAsServer()
		{
			StopBroadcast();
			UdpClient s = socket = new UdpClient();
			byte[] data = Encoding.Unicode.GetBytes(broadcastData);
			timer = new Timer(_ =>
			{
				try { s.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, port)); }
				catch (ObjectDisposedException) { }
			}, null, 0, 1000);
			running.Add(this);
			return isServer = true;
		}

		public bool StartAsClient()
		{
			StopBroadcast();
			socket = new UdpClient();
			socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			socket.Client.Bind(new IPEndPoint(IPAddress.Loopback, port));
			broadcastsReceived = new Dictionary<string, NetworkBroadcastResult>();
			running.Add(this);
			return isClient = true;
		}

		public void StopBroadcast()
		{
			timer?.Dispose();
			socket?.Dispose();
			socket = null;
			isServer = isClient = false;
			running.Remove(this);
		}

		void Update()
		{
			while (isClient && socket.Available > 0)
			{
				IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
				byte[] data = socket.Receive(ref from);
				broadcastsReceived[from.ToString()] = new NetworkBroadcastResult { serverAddress = "::ffff:" + from.Address, broadcastData = data };
			}
		}

		void OnDestroy() => StopBroadcast();
	}

	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;
		public string networkAddress = "localhost";
		public int networkPort = 7777;
		public string onlineScene, offlineScene;
		public GameObject playerPrefab;
		uint lastId;
		int nextStart;

		void Awake()
		{
			if (singleton && singleton != this)
			{
				Destroy(gameObject);
				return;
			}
			singleton = this;
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// Nothing listens on networkPort here: hosting and joining both just load onlineScene and
		/// spawn the local player at once, unlike Unity, which starts a server or connects to one.
		/// </summary>
		public void StartHost()
		{
			Console.WriteLine("hosting on port " + networkPort);
			Begin();
		}

		public void StartClient()
		{
			Console.WriteLine("joining " + networkAddress + ":" + networkPort);
			Begin();
		}

		void Begin()
		{
			lastId = 0;
			nextStart = 0;
			Application.LoadLevel(onlineScene);
			SpawnPlayer(true);
		}

		public void StopHost() => Application.LoadLevel(offlineScene);

		// The host part: a player joins, on this machine (local) or from a client elsewhere (remote).
		public GameObject SpawnPlayer(bool local)
		{
			Transform[] starts = Engine.Live().Where(g => g.GetComponent<NetworkStartPosition>() != null).Select(g => g.transform).ToArray();
			Transform start = starts.Length > 0 ? starts[nextStart++ % starts.Length] : null;
			GameObject player = Instantiate(playerPrefab, start ? start.position : Vector3.zero, start ? start.rotation : Quaternion.identity);
			NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
			identity.netId = new NetworkInstanceId { Value = ++lastId };
			identity.isLocalPlayer = local;
			foreach (NetworkBehaviour b in player.components.OfType<NetworkBehaviour>()) b.OnStartClient();
			return player;
		}
	}
}
