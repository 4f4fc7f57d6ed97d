/*
 * Reads the log location URI from the configuration, opens a TCP remoting channel on its port,
 * publishes one shared LoggingServer instance under the URI's path, then sleeps forever so that
 * the process keeps serving.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace Viking.Log.Server
{
    /// <summary>
    /// Publishes the logging server at the location of the framework configuration
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string location = ConfigurationFacade.GetCurrent().Configuration.Log.Location;
            Uri uri = new Uri(location);
            ChannelServices.RegisterChannel(new TcpChannel(uri.Port), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(LoggingServer), uri.AbsolutePath.Trim('/'), WellKnownObjectMode.Singleton);
            Console.WriteLine("Logging server listening on " + location);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
