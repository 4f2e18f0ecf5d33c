using System;
using System.IO;

namespace ExampleInstaller {
    /// <summary>An installer for the example: it records the arguments it was started with in installed.log beside itself.</summary>
    public static class Program {
        /// <summary>Records the arguments.</summary>
        /// <param name="args">The install options.</param>
        public static void Main(string[] args) {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installed.log");
            string line = "Installed with arguments: " + string.Join(" ", args);
            File.WriteAllText(log, line + Environment.NewLine);
            Console.WriteLine(line);
        }
    }
}
