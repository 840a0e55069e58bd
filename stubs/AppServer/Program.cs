// Stand-in for the real application server: hosts the IKNmRparaWCF contract on this machine so
// that KNmRpara's calls have somewhere to go.
using System;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        /// <summary>
        /// AppServer.exe PORT: listens until the process is stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            ServiceHost host = Host(int.Parse(args[0]));
            Console.WriteLine("AppServer listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Host(int port)
        {
            ServiceHost host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(KNmRparaBD.ServiceReference.IKNmRparaWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/IKNmRparaWCF");
            host.Open();
            return host;
        }
    }
}
