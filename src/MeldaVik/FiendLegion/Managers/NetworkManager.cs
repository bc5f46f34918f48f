/*
 * Manages the client's server connection in two stages: it connects to a load balancer picked by
 * balancerTarget and sends a Connect request, then connects to the game server whose address and
 * port come back in the reply. Incoming NetworkMessage objects are dispatched by type to handler
 * lists in a static registry that game sessions add to and remove from. A persistent reconnect
 * timer retries the balancer until a game-server connection is attempted. A server disconnect
 * restarts that timer and shows a message window. Initialize must run before anything else,
 * because it sets the static socket manager used by every send and connect.
 */
using System;
using System.Collections.Generic;
using MeldaVik.Core;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.Network;
using MeldaVik.MessagingSystem;
using MeldaVik.Utility;
using UnityEngine;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.UI;
using MeldaVik.AssetManagement;
using MeldaVik.FiendLegion.Items;

namespace MeldaVik.FiendLegion.Managers
{
    public class NetworkManager : SingletonComponent<NetworkManager>
    {
        /// <summary>
        /// Handlers receive the message content as a raw JSON string and parse it themselves.
        /// </summary>
        public delegate void NetWorkMessageHandler(string returnData);
        /// <summary>
        /// The numeric values index balancerIP, so the enum order must match the array order.
        /// </summary>
        public enum LoadBalancerTarget
        {
            Local = 0,
            Development = 1,
            Public = 2,
        }

        /// <summary>
        /// Static, so the registrations are shared by every user of NetworkManager.AddHandler,
        /// including game sessions.
        /// </summary>
        private static Dictionary<NetworkMessageType, List<NetWorkMessageHandler>> _handlers = new Dictionary<NetworkMessageType, List<NetWorkMessageHandler>>();
        private static string[] balancerIP = { "127.0.0.1", "203.0.113.10" , "203.0.113.20"};
        public static LoadBalancerTarget balancerTarget = LoadBalancerTarget.Local;
        private const ushort BALANCER_PORT = 12345;
        private static SocketManager _socketManager;
        /// <summary>
        /// Set only once the game-server connection is made, not for the balancer connection, so
        /// heartbeats go only to the game server.
        /// </summary>
        private static bool _connected = false;
        /// <summary>
        /// A non-null value means a reconnect cycle is running; OnServerDisconnected checks it to
        /// avoid starting a second one.
        /// </summary>
        private Timer _reconnectTimer = null;
        /// <summary>
        /// Passed to TimeManager.RegisterTimer as the interval for the heartbeat timer.
        /// </summary>
        private const byte HEARTBEAT_INTERVAL = 7;
        /// <summary>
        /// Passed to TimeManager.RegisterTimer as the interval between balancer connection
        /// attempts.
        /// </summary>
        private const byte RECONNECT_INTERVAL = 3;
        public static NetworkManager Instance { get { return _Instance; } }

        #region INITIALIZATION
        /// <summary>
        /// The socket manager is initialized before the handlers are added, so it exists before any
        /// message can be dispatched.
        /// </summary>
        public void Initialize()
        {
            _socketManager = SocketManager.Instance;
            _socketManager.Init();
            AddHandlers();
        }

        /// <summary>
        /// Does nothing if already connected; otherwise it tries once right away and then keeps
        /// retrying on the timer.
        /// </summary>
        public void StartConnection()
        {
            if (!SocketManager.IsConnected)
            {
                ConnectToLoadBalancer();
                StartReconnectTimer();
            }
        }
        #endregion

        #region HEARTBEAT
        /// <summary>
        /// Sends the JSON form of an empty string with the Heartbeat type code, and only while the
        /// game-server connection is up.
        /// </summary>
        private static void SendHeartbeat()
        {
            if(_connected)
            {
                _socketManager.SendMessage(JsonUtility.ToJson(string.Empty), (int)NetworkMessageType.Heartbeat);
            }
        }

        #endregion HEARTBEAT

        #region HANDLERS
        private void AddHandlers()
        {   //handle messages from core
            MessageManager.AddHandler(typeof(NetworkMessage), OnNetworkMessageReceived);
            MessageManager.AddHandler(typeof(ServerDisconnectedMessage), OnServerDisconnected);
            // The balancer answers the Connect request sent from OnBalancerConnected, and that
            // reply is routed here.
            AddHandler(NetworkMessageType.Connect, OnBalancerReturn);
        }
        private void RemoveHandlers()
        {
            MessageManager.RemoveHandler(typeof(NetworkMessage), OnNetworkMessageReceived);
        }
        #endregion HANDLERS

        #region CORE API
        /// <summary>
        /// Reads the game-server address and port from the balancer's JSON reply and connects to
        /// that server.
        /// </summary>
        private void OnBalancerReturn(string data)
        {
            ConnectReturn retData = JsonUtility.FromJson<ConnectReturn>(data);
            ConnectToGameServer(retData.Address, retData.Port);
        }

        /// <summary>
        /// The guard posts ServerConnectedMessage only once per connection; OnServerDisconnected
        /// and Disconnect reset it.
        /// </summary>
        private void OnConnected(object sender, SocketEventArgs e)
        {
            if (!_connected)
            {
                _connected = true;
                MessageManager.AddMessage(new ServerConnectedMessage());
            }
        }

        /// <summary>
        /// Once the balancer socket is open, an empty Connect request is sent, and the reply
        /// arrives as a NetworkMessage of type Connect.
        /// </summary>
        private void OnBalancerConnected(object sender, SocketEventArgs e)
        {
            SendNetWorkMessage(string.Empty, NetworkMessageType.Connect);
        }

        /// <summary>
        /// While a reconnect timer is already running, further disconnects only clear the flag and
        /// open no extra window or timer.
        /// </summary>
        private bool OnServerDisconnected(MessagingSystem.Message msg)
        {
            _connected = false;
            if(_reconnectTimer == null)
            {
                // The prefab path is the UI prefab folder, then the system language, then "/",
                // then the message window's file name.
                UIManager.Instance.LoadAndOpenWindow(StaticStrings.UIPrefab + LocalizationManager.SystemLanguage + "/" + StaticStrings.GetFilePath(FilePath.UI_MessageWindow), "Disconnected from server. \n Reconnecting");
                StartReconnectTimer();
            }
            return true;
        }
        #endregion CORE_API

        #region TIMER
        /// <summary>
        /// The returned timer is not stored, so nothing in this class cancels the heartbeat.
        /// </summary>
        public static void StartHeartbeat()
        {
            TimeManager.Instance.RegisterTimer(HEARTBEAT_INTERVAL, () => SendHeartbeat(), persistent:true);
        }

        /// <summary>
        /// The handle is kept so CancelReconnectTimer can stop the retries.
        /// </summary>
        public void StartReconnectTimer()
        {
            _reconnectTimer = TimeManager.Instance.RegisterTimer(RECONNECT_INTERVAL, () => ConnectToLoadBalancer(), persistent:true);
            
        }


        public void CancelReconnectTimer()
        {
            if (_reconnectTimer != null)
            {
                _reconnectTimer.Cancel(false);
                // Clearing the field lets a later disconnect start a new retry cycle.
                _reconnectTimer = null;
            }
        }
        #endregion TIMER

        #region MESSAGE
        /// <summary>
        /// The payload is serialized with JsonUtility, so only its serializable public fields are
        /// sent; the type travels as its int code.
        /// </summary>
        public static void SendNetWorkMessage(object message, NetworkMessageType msgType)
        {
            string contentJson = JsonUtility.ToJson(message);
            Debug.Log("Send: " + msgType + contentJson);
            _socketManager.SendMessage(contentJson, (int)msgType);
        }
        #endregion MESSAGE

        #region CONNECTION METHODS
        public void ConnectToLoadBalancer()
        {
            // For example, Development (1) selects the second entry of balancerIP.
            _socketManager.ConnectToServer(balancerIP[(int)balancerTarget], BALANCER_PORT, OnBalancerConnected);
        }

        public void ConnectToGameServer(string address, int port)
        {
            // A port of 0 is ignored, so the reconnect timer keeps running and the balancer is
            // asked again.
            if (port != 0)
            {
                _socketManager.ConnectToServer(address, port, OnConnected);
                // Retries stop as soon as a game-server connection is attempted.
                CancelReconnectTimer();
            }
        }
        #endregion CONNECTION METHODS

        #region MISC METHODS
        /// <summary>
        /// JsonUtility target for the balancer reply; the public fields match its JSON keys.
        /// </summary>
        public class ConnectReturn
        {
            public string Address;
            public int Port;

            public ConnectReturn() { }
        }

        public static void AddHandler(NetworkMessageType msgType, NetWorkMessageHandler handler)
        {
            // The list is created on first use; null handlers and handlers already in the list are
            // ignored, so each handler is registered at most once per type.
            if (!_handlers.ContainsKey(msgType))
            {
                _handlers.Add(msgType, new List<NetWorkMessageHandler>());
            }
            if (handler != null && !_handlers[msgType].Contains(handler))
            {
                _handlers[msgType].Add(handler);
            }
        }
        public static void RemoveHandler(NetworkMessageType msgType, NetWorkMessageHandler handler)
        {
            if (_handlers.ContainsKey(msgType) && _handlers[msgType].Contains(handler))
            {
                _handlers[msgType].Remove(handler);
                // The key is removed when its list empties, and OnNetworkMessageReceived then
                // treats that type as unhandled.
                if (_handlers[msgType].Count == 0)
                {
                    _handlers.Remove(msgType);
                }
            }
        }

        #endregion MISC METHODS

        #region NETWORK MESSAGE LISTENER
        /// <summary>
        /// Each handler for a known type is called in registration order with the content, and then
        /// the message is released; a type with no handlers is queued again without being released.
        /// </summary>
        private bool OnNetworkMessageReceived(MessagingSystem.Message msg)
        {
            NetworkMessage nm = msg as NetworkMessage;
            Debug.Log("Receive: " + nm.MessageType + nm.Content);
            if (_handlers.ContainsKey(nm.MessageType))
            {
                // The count is read once, so handlers added during this dispatch are not called
                // for this message.
                for (int i = 0, imax = _handlers[nm.MessageType].Count; i < imax; i++)
                {
                    _handlers[nm.MessageType][i](nm.Content);
                }
            }
            else
            {   // Message processing order is randomly shuffled sometimes. Readd the message to process in the next loop.
                Debug.LogWarning("Reprocessing unhandled network message of type: " + nm.MessageType);
                MessageManager.AddMessage(nm);
                return true;
            }
            _socketManager.ReleaseMessage(nm);
            return true;
        }

        #endregion NETWORK MESSAGE LISTENER

        #region NETWORK CLEANUP
        /// <summary>
        /// Clearing _connected also stops heartbeats, since SendHeartbeat checks it.
        /// </summary>
        public void Disconnect()
        {
            _socketManager.DisconnectFromServer();
            CancelReconnectTimer();
            _connected = false;
        }
        #endregion NETWORK CLEANUP
    }

    public struct ItemMessage
    {
        public List<Item> Items;
        public List<uint> Quantities;

        public ItemMessage(List<Item> items, List<uint> quantities)
        {
            Items = items;
            Quantities = quantities;
        }
    }

    /// <summary>
    /// Code holds GAMBLE or DISENCHANT, and the item and quantity lists go with it.
    /// </summary>
    public struct GambleMessage
    {
        public const sbyte GAMBLE = 1;
        public const sbyte DISENCHANT = 2;
        public sbyte Code;
        public List<Item> Items;
        public List<uint> Quantities;

        public GambleMessage(sbyte code, List<Item> items, List<uint> quantities)
        {
            Code = code;
            Items = items;
            Quantities = quantities;
        }
    }

    public struct CouponMessage
    {
        public string Code;

        public CouponMessage(string code)
        {
            Code = code;
        }
    }
}
