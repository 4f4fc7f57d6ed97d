using System;
using System.Diagnostics;
using System.IO;

namespace Viking.Tests
{
    /// <summary>
    /// Finds the folders of this repository; starts a program from its build folder and waits for its first line
    /// </summary>
    internal static class Programs
    {
        public static string Folder(string path)
        {
            // BaseDirectory is tests/bin/<config>/<framework>/, so four levels up is the
            // repository root.
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", path));
        }

        public static Process Start(string runner, string project, string targetFramework, string program, string arguments)
        {
            string folder = Folder(Path.Combine(project, "bin", "Debug", targetFramework));
            // The program path is quoted so a folder with spaces stays one argument.
            ProcessStartInfo info = new ProcessStartInfo(runner, "\"" + Path.Combine(folder, program) + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            // This blocks until the program writes its first line, which marks it as ready. A
            // program that never writes blocks here forever.
            process.StandardOutput.ReadLine();
            return process;
        }
    }
}
