/*
 * Remote calls that report an install, with its source, or an uninstall by ID.
 */
using System;

namespace Zenlefen.ProdUpdateServer.Common
{
    public interface IDispatchAPI
    {
        void RegisterInstall(Guid installId, int source);

        void RegisterUnInstall(Guid installId);
    }
}
