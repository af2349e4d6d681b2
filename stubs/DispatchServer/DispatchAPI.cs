// Stand-in for the maker's dispatch server, which can't be had: it prints each report it receives.
using System;
using Zenlefen.ProdUpdateServer.Common;

namespace DispatchServer
{
    public class DispatchAPI : MarshalByRefObject, IDispatchAPI
    {
        public void RegisterInstall(Guid installId, int source)
        {
            Console.WriteLine("RegisterInstall " + installId + " " + source);
        }

        public void RegisterUnInstall(Guid installId)
        {
            Console.WriteLine("RegisterUnInstall " + installId);
        }

        public override object InitializeLifetimeService()
        {
            // No lease: the object is served until the process is ended.
            return null;
        }
    }
}
