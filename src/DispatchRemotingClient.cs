/*
 * Opens a .NET Remoting TCP client channel and gets a proxy for the IDispatchAPI object served at
 * a host, port and object URI; calls on API travel over that channel. Connect fills in defaults
 * and registers the channel, and Dispose unregisters it, so a client should be disposed once its
 * calls are done.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Zenlefen.ProdUpdateServer.Common;

namespace Zenlefen.Network
{
    public class DispatchRemotingClient : IDisposable
    {
        public const int DefaultPort = 8421;
        public const string DefaultObjectUri = "DispatchAPI";

        private TcpClientChannel channel;

        public IDispatchAPI API { get; private set; }

        public static DispatchRemotingClient Connect(string server, int port, string objectUri)
        {
            if (port == 0) port = DefaultPort;
            if (objectUri == null) objectUri = DefaultObjectUri;
            DispatchRemotingClient client = new DispatchRemotingClient();
            client.channel = new TcpClientChannel();
            ChannelServices.RegisterChannel(client.channel, false);
            client.API = (IDispatchAPI)Activator.GetObject(typeof(IDispatchAPI), "tcp://" + server + ":" + port + "/" + objectUri);
            return client;
        }

        public void Dispose()
        {
            ChannelServices.UnregisterChannel(channel);
        }
    }
}
