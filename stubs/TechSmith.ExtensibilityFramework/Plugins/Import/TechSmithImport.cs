/*
 * Stand-in for the host's plug-in SDK (see IAppContextProvider.cs): the base of an import module.
 * The host runs it with RunImportAsync and receives the local paths of the imported files.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TechSmith.ExtensibilityFramework.Plugins.Import
{
    public interface IImportListener
    {
        void ReportImportProgress(int percent);
    }

    public abstract class TechSmithImport : TechSmithModule
    {
        protected TechSmithImport(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId)
            : base(plugin, appContextProvider, moduleId)
        {
        }

        public Task<IEnumerable<string>> RunImportAsync(IImportListener listener, CancellationToken cancelToken)
        {
            return ImportAsync(listener, cancelToken);
        }

        protected abstract Task<IEnumerable<string>> ImportAsync(IImportListener listener, CancellationToken cancelToken);
    }
}
