/*
 * Stand-in for the host's plug-in SDK (see IAppContextProvider.cs): the base of an output module.
 * The host runs it on the rendered files with RunOutputAsync and shows what it returns.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TechSmith.ExtensibilityFramework.Plugins.Output
{
    public enum OutputThreadingMode
    {
        MultiThreaded
    }

    public interface IOutputListener
    {
        void ReportOutputProgress(int percent, int fileIndex);
    }

    public abstract class TechSmithOutput : TechSmithModule
    {
        protected TechSmithOutput(TechSmithPlugin plugin, IAppContextProvider appContextProvider, string moduleId)
            : base(plugin, appContextProvider, moduleId)
        {
        }

        public virtual bool CanCancel => false;

        public virtual bool CanReportProgress => false;

        public virtual bool CanShowOptions => false;

        public virtual bool CanOutputMultiple => false;

        public virtual bool HasMenu => false;

        public virtual OutputThreadingMode ThreadingMode => OutputThreadingMode.MultiThreaded;

        public abstract IEnumerable<FileFormat> SupportedFileFormats { get; }

        public virtual void ShowOptions()
        {
        }

        public virtual List<IOutputMenuItem> GetMenu() => new List<IOutputMenuItem>();

        public Task<IEnumerable<OutputResultInfo>> RunOutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken)
        {
            return OutputAsync(files, listener, cancelToken);
        }

        protected abstract Task<IEnumerable<OutputResultInfo>> OutputAsync(IEnumerable<FileMetadata> files, IOutputListener listener, CancellationToken cancelToken);

        protected IEnumerable<OutputResultInfo> FailedResult(string message)
        {
            return new[] { new OutputResultInfo { Result = OutputResult.Failed, Message = message } };
        }

        protected IEnumerable<OutputResultInfo> CancelledResult => new[] { new OutputResultInfo { Result = OutputResult.Cancelled } };
    }
}
