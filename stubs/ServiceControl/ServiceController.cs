// Stand-in for the Windows service control manager, which these machines lack: a service is
// installed when the file <name>.service exists in the TEMP folder, and that file holds its status.
using System.IO;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        private readonly string serviceFile;

        public ServiceController(string name)
        {
            serviceFile = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), name + ".service");
        }

        public ServiceControllerStatus Status
        {
            get
            {
                CheckInstalled();
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(serviceFile).Trim());
            }
        }

        public void Start()
        {
            CheckInstalled();
            File.WriteAllText(serviceFile, ServiceControllerStatus.Running.ToString());
        }

        public void Stop()
        {
            CheckInstalled();
            File.WriteAllText(serviceFile, ServiceControllerStatus.Stopped.ToString());
        }

        public void WaitForStatus(ServiceControllerStatus status, TimeSpan timeout)
        {
            if (Status != status) throw new TimeoutException("Service did not reach " + status);
        }

        public void Close()
        {
        }

        private void CheckInstalled()
        {
            if (!File.Exists(serviceFile)) throw new InvalidOperationException("Service " + Path.GetFileNameWithoutExtension(serviceFile) + " is not installed");
        }
    }
}
