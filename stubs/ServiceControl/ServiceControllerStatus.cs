// Stand-in for the Windows service control manager's status values, which these machines lack.
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }
}
