/*
 * Passes process launches straight to Process.Start; Updater uses the ProcessStartInfo overload to
 * run the hash-checked installer elevated through the runas verb.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace TorroTro {
    /// <summary>Starts processes through <see cref="Process" />.</summary>
    [ExcludeFromCodeCoverage]
    internal class ProcessWrapper : IProcess {
        public Process Start(string fileName, string arguments) {
            return Process.Start(fileName, arguments);
        }

        public Process Start(ProcessStartInfo startInfo) {
            return Process.Start(startInfo);
        }
    }
}
