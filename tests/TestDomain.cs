/*
 * Builds config text with a viking log section and runs code in a new AppDomain that uses a given
 * config file. Data goes in under the key argument and comes back under result, both through the
 * domain's data slots, because the callbacks are static methods with no parameters.
 */
using System;

namespace Viking.Tests
{
    /// <summary>
    /// Runs a part of a test in an AppDomain of its own, with its own config file
    /// </summary>
    internal static class TestDomain
    {
        public static string VikingConfig(bool useServer, string location)
        {
            // useServer is lowercased to true or false, since bool.ToString gives True or False.
            return "<configuration><configSections><section name=\"viking\" type=\"Viking.FrameworkConfiguration, Viking\"/></configSections>"
                + "<viking><log useServer=\"" + useServer.ToString().ToLower() + "\" location=\"" + location + "\"/></viking></configuration>";
        }

        public static string Argument
        {
            get { return (string)AppDomain.CurrentDomain.GetData("argument"); }
        }

        public static string Result
        {
            set { AppDomain.CurrentDomain.SetData("result", value); }
        }

        public static AppDomain Create(string configurationFile, string argument)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = configurationFile;
            // ApplicationBase is the current domain's, so the new domain loads the same test and
            // library assemblies.
            AppDomain domain = AppDomain.CreateDomain("test", null, setup);
            domain.SetData("argument", argument);
            return domain;
        }

        public static string Run(string configurationFile, CrossAppDomainDelegate action)
        {
            AppDomain domain = Create(configurationFile, null);
            try
            {
                domain.DoCallBack(action);
                // The result is read before the finally unloads the domain; it is null if the
                // action never set Result.
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
