// Working replacement of the NativeWebSocket package on System.Net.WebSockets.ClientWebSocket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NativeWebSocket
{
    public enum WebSocketState { Connecting, Open, Closing, Closed }

    /// <summary>
    /// Only four close codes are named here, while NativeWebSocket names the other standard codes
    /// as well. A code such as 1002 from the server still casts into this enum in Connect, but as
    /// an unnamed value.
    /// </summary>
    public enum WebSocketCloseCode { NotSet = 0, Normal = 1000, Away = 1001, Abnormal = 1006 }

    public delegate void WebSocketOpenEventHandler();
    public delegate void WebSocketMessageEventHandler(byte[] data);
    public delegate void WebSocketErrorEventHandler(string errorMsg);
    public delegate void WebSocketCloseEventHandler(WebSocketCloseCode closeCode);

    public class WebSocket
    {
        public event WebSocketOpenEventHandler OnOpen;
        public event WebSocketMessageEventHandler OnMessage;
        public event WebSocketErrorEventHandler OnError;
        public event WebSocketCloseEventHandler OnClose;

        private readonly Uri _uri;
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private readonly List<byte[]> _queue = new List<byte[]>();
        private ClientWebSocket _socket;

        public WebSocket(string url)
        {
            _uri = new Uri(url);
        }

        public WebSocketState State
        {
            get
            {
                switch (_socket?.State)
                {
                    case System.Net.WebSockets.WebSocketState.Connecting: return WebSocketState.Connecting;
                    case System.Net.WebSockets.WebSocketState.Open: return WebSocketState.Open;
                    case System.Net.WebSockets.WebSocketState.CloseSent:
                    case System.Net.WebSockets.WebSocketState.CloseReceived: return WebSocketState.Closing;
                    default: return WebSocketState.Closed;
                }
            }
        }

        // Connects, fires OnOpen, then receives until the socket ends; OnClose fires once at the end.
        public async Task Connect()
        {
            WebSocketCloseCode code = WebSocketCloseCode.Abnormal;
            try
            {
                _socket = new ClientWebSocket();
                await _socket.ConnectAsync(_uri, CancellationToken.None);
                OnOpen?.Invoke();
                byte[] buffer = new byte[8192];
                while (_socket.State == System.Net.WebSockets.WebSocketState.Open)
                {
                    using MemoryStream ms = new MemoryStream();
                    WebSocketReceiveResult res;
                    do
                    {
                        res = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                        ms.Write(buffer, 0, res.Count);
                    }
                    while (!res.EndOfMessage);
                    if (res.MessageType == WebSocketMessageType.Close)
                    {
                        code = res.CloseStatus.HasValue ? (WebSocketCloseCode)(int)res.CloseStatus.Value : WebSocketCloseCode.NotSet;
                        await Close();
                        break;
                    }
                    lock (_queue) _queue.Add(ms.ToArray());
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e.Message);
            }
            finally
            {
                _socket?.Dispose();
                OnClose?.Invoke(code);
            }
        }

        public async Task SendText(string message)
        {
            if (State != WebSocketState.Open) return;
            await _sendLock.WaitAsync();
            try
            {
                if (State == WebSocketState.Open)
                {
                    await _socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (Exception)
            {
                // A broken socket is reported by the receive loop in Connect().
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public async Task Close()
        {
            if (_socket == null) return;
            await _sendLock.WaitAsync();
            try
            {
                System.Net.WebSockets.WebSocketState s = _socket.State;
                if (s == System.Net.WebSockets.WebSocketState.Open || s == System.Net.WebSockets.WebSocketState.CloseReceived)
                {
                    await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
                else if (s == System.Net.WebSockets.WebSocketState.Connecting) _socket.Abort();
            }
            catch (Exception)
            {
                // Already gone: the receive loop reports it.
            }
            finally
            {
                _sendLock.Release();
            }
        }

        // Called every frame by the game loop: hands queued messages to OnMessage.
        public void DispatchMessageQueue()
        {
            byte[][] batch;
            lock (_queue)
            {
                if (_queue.Count == 0) return;
                batch = _queue.ToArray();
                _queue.Clear();
            }
            foreach (byte[] m in batch)
            {
                OnMessage?.Invoke(m);
            }
        }
    }
}
