using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Viking.Example
{
    /// <summary>
    /// Hosts the example site in-process, as an ASP.NET host would, and sends it one request
    /// </summary>
    public class Host : MarshalByRefObject
    {
        public static Host Create(string siteFolder)
        {
            return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", siteFolder);
        }

        public string Process(string page)
        {
            StringWriter answer = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, "", answer));
            return answer.ToString();
        }

        public static void Main()
        {
            // this program sits in the site's bin/ folder
            string siteFolder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            Console.Write(Create(siteFolder).Process("Default.aspx"));
        }
    }
}
