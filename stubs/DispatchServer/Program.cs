// Stand-in for the maker's dispatch server, which can't be had: serves DispatchAPI over .NET
// Remoting at DispatchRemotingClient.DefaultObjectUri until its process is ended.
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Zenlefen.Network;

namespace DispatchServer
{
    public static class Program
    {
        static void Main(string[] args)
        {
            int port = DispatchRemotingClient.DefaultPort;
            if (args.Length > 0) port = int.Parse(args[0]);
            ChannelServices.RegisterChannel(new TcpServerChannel(port), false);
            RemotingServices.Marshal(new DispatchAPI(), DispatchRemotingClient.DefaultObjectUri);
            Console.WriteLine("Dispatch server listening on port " + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
