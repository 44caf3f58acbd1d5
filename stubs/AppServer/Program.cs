// Stand-in for the application server, which can't be had here: it hosts ServicioKNmRpcos
// at net.tcp://localhost:{port}/KNmRpcosWCF until it is killed.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using KactusDiscovery;
using KNmRpcosBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Abrir(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service on the given port; the database is loaded once and outlives the host.
        /// </summary>
        public static ServiceHost Abrir(int puerto)
        {
            ServicioKNmRpcos.CargarDatos();
            ServiceHost host = new ServiceHost(typeof(ServicioKNmRpcos));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmRpcosWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + puerto + "/KNmRpcosWCF");
            KnownTypesOperationBehavior.ApplyTo(endpoint.Contract);
            host.Open();
            return host;
        }
    }
}
