/*
 * Returns a remoting proxy to the logging server named in the framework configuration, or null
 * when there is no configuration or server logging is off. The proxy is cached in static fields
 * with the location it was built for, and rebuilt under a lock whenever the configured location
 * changes. A TCP channel is registered first if none named tcp exists.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Viking.Configuration;

namespace Viking.Log
{
    internal static class ServerProxy
    {
        private static ILoggingServer instance = null;
        private static string currentLocation = string.Empty;
        private static object padLock = "For locking";

        public static ILoggingServer GetCurrent()
        {
            FrameworkConfiguration configuration = ConfigurationFacade.GetCurrent().Configuration;
            if (configuration == null || !configuration.Log.UseServer)
                return null;

            if (instance == null || currentLocation != configuration.Log.Location)
            {
                lock (padLock)
                {
                    if (instance == null || currentLocation != configuration.Log.Location)
                    {
                        bool tcpRegistered = false;
                        foreach (IChannel ch in ChannelServices.RegisteredChannels)
                        {
                            // The name compare ignores case, and an existing channel named tcp is
                            // reused instead of registering another.
                            if (String.Compare(ch.ChannelName, "tcp", true) == 0)
                            {
                                tcpRegistered = true;
                                break;
                            }
                        }
                        if (!tcpRegistered)
                        {
                            // Enregistrement du canal de communication en TCP
                            TcpChannel tcpChannel = new TcpChannel();
                            ChannelServices.RegisterChannel(tcpChannel);
                        }

                        instance = null;
                        // Activator.GetObject only builds a proxy for the URL, so the server is
                        // not contacted until a member is called.
                        instance = (ILoggingServer)Activator.GetObject(typeof(ILoggingServer), configuration.Log.Location);
                        currentLocation = configuration.Log.Location;
                    }
                }
            }
            return instance;
        }
    }
}
