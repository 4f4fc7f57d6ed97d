/*
 * Copies the example site to a temp folder and hosts it in-process through Host. Checks that the
 * page reads Settings.xml once, serves it from cache on the next request, and reads it again after
 * the file is edited.
 */
using System;
using System.IO;
using System.Threading;
using Viking.Example;
using Xunit;

namespace Viking.Tests
{
    public class XmlDocumentReaderTests
    {
        [Fact]
        public void SettingsAreCachedAndReadAgainWhenTheFileChanges()
        {
            // a copy of the example's site, built program in bin/ included
            string example = Programs.Folder(Path.Combine("example", "site"));
            string site = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            foreach (string file in Directory.GetFiles(example, "*", SearchOption.AllDirectories))
            {
                // Each file keeps its path relative to the example folder under the new site
                // folder.
                string copy = site + file.Substring(example.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Host host = Host.Create(site);

            Assert.StartsWith("Settings.xml read\nHost: localhost\nPort: 8080\nSecure: True\nProxy: '' 0 False (exists: False)\n", host.Process("Default.aspx"));
            // This time there is no "Settings.xml read" line at the start, so the second request
            // used the cached settings.
            Assert.StartsWith("Host: localhost\n", host.Process("Default.aspx"));

            string settings = Path.Combine(site, "App_Data", "Settings.xml");
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("8080", "9090"));
            string answer = "";
            // Polls up to 100 times at 100 ms until the page shows 9090, since the change only
            // shows once the file write has been noticed.
            for (int i = 0; i < 100 && !answer.Contains("9090"); i++)
            {
                Thread.Sleep(100);
                answer = host.Process("Default.aspx");
            }
            Assert.StartsWith("Settings.xml read\nHost: localhost\nPort: 9090\n", answer);
        }
    }
}
