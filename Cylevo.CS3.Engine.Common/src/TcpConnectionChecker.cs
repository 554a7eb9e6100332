/*
 * Watches the client connection of the current WCF request and cancels a token when the client
 * goes away. FromCurrentContext reaches the socket through reflection, and a timer then polls it.
 * On the first failed poll the timer is disposed, the token source cancelled, a warning logged
 * and, if asked, the socket closed. When no socket is found, the checker's token is never
 * cancelled by this class.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;

namespace Cylevo.CS3.Engine.Common
{
    /// <summary>
    /// Проверяет состояние TCP соединения.
    /// </summary>
    public class TcpConnectionChecker : IDisposable
    {
        Socket _socket;
        CancellationTokenSource _source;
        Timer _timer;

        IPEndPoint _remotEndPoint;

        /// <summary>
        /// Follows a reflection path from the request context through its public Context and Source
        /// properties to the HttpListenerContext, then through the non-public Connection property
        /// and the sock field. Any missing member or failed cast returns null instead of throwing.
        /// </summary>
        static Socket GetCurrentSocket()
        {
            try
            {
                if (OperationContext.Current == null || OperationContext.Current.RequestContext == null) return null;
                var context = OperationContext.Current.RequestContext.GetType().GetProperty("Context", BindingFlags.Instance | BindingFlags.Public).GetValue(OperationContext.Current.RequestContext);
                var httpListenerContext = (HttpListenerContext)context.GetType().GetProperty("Source", BindingFlags.Instance | BindingFlags.Public).GetValue(context);
                var connection = httpListenerContext.GetType().GetProperty("Connection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(httpListenerContext);
                var socket = (Socket)connection.GetType().GetField("sock", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(connection);
                return socket;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Poll with a 20 microsecond timeout reports readable both when data waits and when the
        /// peer has closed, so readable with no bytes available counts as closed. Any exception,
        /// such as on a disposed socket, also counts as disconnected.
        /// </summary>
        static bool SocketConnected(Socket s)
        {
            if (s == null) return false;
            try
            {
                var readable = s.Poll(20, SelectMode.SelectRead);
                var noBytesAvailable = (s.Available == 0);
                if ((readable && noBytesAvailable) == true)
                    return false;
                else
                    return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Stops the polling and releases the token source; the socket is not touched here.
        /// </summary>
        public void Dispose()
        {
            _timer?.Dispose();
            _source?.Dispose();
        }

        /// <summary>
        /// Создаёт экземпляр проверки соединения для текущего контекста.
        /// </summary>
        /// <param name="checkPeriod">Период проверки в миллисекундах.</param>
        /// <param name="forceCloseSocket">При обрыве соединения закроет сокет, если TRUE.</param>
        public static TcpConnectionChecker FromCurrentContext(int checkPeriod = 5000, bool forceCloseSocket = false)
        {
            var res = new TcpConnectionChecker()
            {
                _source = new CancellationTokenSource()
            };
            // The token is taken before the socket lookup, so even a checker without a socket
            // hands out a valid token.
            res.Token = res._source.Token;
            res._socket = GetCurrentSocket();

            if (res._socket == null) return res;

            // The remote address is captured now so the warning can name the client even after the
            // socket is closed.
            res._remotEndPoint = (IPEndPoint)res._socket.RemoteEndPoint;
            // The first check runs after one period, then once every period.
            res._timer = new Timer(state =>
            {
                if (SocketConnected(res._socket)) return;

                // Disposing the timer makes the detection fire only once. A source already
                // disposed through Dispose makes Cancel throw ObjectDisposedException, which is
                // ignored.
                res._timer.Dispose();
                try { res._source.Cancel(); } catch (ObjectDisposedException) { }

                Trace.TraceWarning($"Соединение с клиентом ({res._remotEndPoint.Address.ToString()}) разорвано!");

                if (!forceCloseSocket) return;

                res._socket?.Close();
                res._socket?.Dispose();

            },
                null,
                TimeSpan.FromMilliseconds(checkPeriod),
                TimeSpan.FromMilliseconds(checkPeriod)
                );

            return res;
        }

        /// <summary>
        /// Exposes the source so callers can cancel or link it themselves, for example when no
        /// socket was found.
        /// </summary>
        public CancellationTokenSource GetCancellationTokenSource()
        {
            return _source;
        }

        public CancellationToken Token { get; private set; }
    }
}
