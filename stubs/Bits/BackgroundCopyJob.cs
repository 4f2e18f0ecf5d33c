// Stand-in for a BITS download job (see BackgroundCopyManager.cs). It transfers one file in the
// background: file:// links are copied, http(s) links fetched, into a temporary file beside the
// local name, which Complete() moves into place. Priority and the metered-connection choice are
// kept for the caller; this machine has neither competing jobs nor metered networks.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BackgroundCopy {
    /// <summary>A background download of one file.</summary>
    public sealed class BackgroundCopyJob {
        internal BackgroundCopyJob(string displayName) {
            DisplayName = displayName;
        }

        /// <summary>Raised from the transfer thread when the state or the transferred bytes change.</summary>
        public event EventHandler Changed;

        /// <summary>Gets the job's name.</summary>
        public string DisplayName { get; }

        /// <summary>Gets the URL the file is fetched from.</summary>
        public string RemoteName { get; private set; }

        /// <summary>Gets the path the file is saved to.</summary>
        public string LocalName { get; private set; }

        /// <summary>Gets or sets the job's priority.</summary>
        public JobPriority Priority { get; set; } = JobPriority.Normal;

        /// <summary>Gets or sets whether the job may transfer over a metered connection.</summary>
        public bool AllowMeteredConnection { get; set; }

        /// <summary>Gets or sets the proxies to use, separated by spaces; empty for a direct connection.</summary>
        public string ProxyList { get; set; } = string.Empty;

        /// <summary>Gets or sets how long a failed transfer waits before it is tried again; null to fail at once.</summary>
        public TimeSpan? RetryDelay { get; set; }

        /// <summary>Gets the job's state.</summary>
        public JobState State { get; private set; } = JobState.Suspended;

        /// <summary>Gets the size of the file, or 0 while it is unknown.</summary>
        public long BytesTotal { get; private set; }

        /// <summary>Gets the number of bytes transferred.</summary>
        public long BytesTransferred { get; private set; }

        /// <summary>Gets the error that stopped the job, when its state is <see cref="JobState.Error" />.</summary>
        public JobError Error { get; private set; }

        /// <summary>Sets the file to download.</summary>
        /// <param name="remoteName">The URL to fetch.</param>
        /// <param name="localName">The path to save to.</param>
        public void AddFile(string remoteName, string localName) {
            RemoteName = remoteName;
            LocalName = localName;
        }

        /// <summary>Starts or continues the transfer.</summary>
        public void Resume() {
            lock (_lock) {
                if (State != JobState.Suspended) {
                    return;
                }
                _running.Set();
                SetState(JobState.Transferring);
                _worker = _worker ?? Task.Run(Transfer);
            }
        }

        /// <summary>Pauses the transfer.</summary>
        public void Suspend() {
            lock (_lock) {
                if (State == JobState.Transferring || State == JobState.TransientError) {
                    _running.Reset();
                    SetState(JobState.Suspended);
                }
            }
        }

        /// <summary>Stops the job and deletes what it transferred.</summary>
        public void Cancel() {
            lock (_lock) {
                if (State == JobState.Acknowledged || State == JobState.Cancelled) {
                    return;
                }
                _cancel.Cancel();
                _running.Set();
                if (_worker == null || _worker.IsCompleted) {
                    File.Delete(TempName);
                }
                SetState(JobState.Cancelled);
            }
        }

        /// <summary>Moves the transferred file to its local name.</summary>
        /// <exception cref="InvalidOperationException">The job is not transferred.</exception>
        public void Complete() {
            lock (_lock) {
                if (State != JobState.Transferred) {
                    throw new InvalidOperationException("The job " + DisplayName + " is " + State + ", not transferred.");
                }
                File.Delete(LocalName);
                File.Move(TempName, LocalName);
                SetState(JobState.Acknowledged);
            }
        }

        private string TempName => LocalName + ".bitstmp";

        private async Task Transfer() {
            try {
                while (!await TryCopyAsync()) {
                    await Task.Delay(RetryDelay.Value, _cancel.Token);
                    lock (_lock) {
                        if (State == JobState.TransientError) {
                            SetState(JobState.Transferring);
                        }
                    }
                }
            }
            catch (OperationCanceledException) {
                File.Delete(TempName);
            }
        }

        private async Task<bool> TryCopyAsync() {
            try {
                await CopyAsync();
            }
            catch (Exception ex) when (!(ex is OperationCanceledException)) {
                lock (_lock) {
                    if (RetryDelay != null) {
                        SetState(JobState.TransientError);
                        return false;
                    }
                    Error = new JobError(ex.HResult, ex.Message);
                    SetState(JobState.Error);
                    return true;
                }
            }
            lock (_lock) {
                _cancel.Token.ThrowIfCancellationRequested();
                SetState(JobState.Transferred);
            }
            return true;
        }

        private async Task CopyAsync() {
            using (var source = await OpenSourceAsync())
            using (var target = new FileStream(TempName, FileMode.Create, FileAccess.Write)) {
                BytesTransferred = 0;
                var buffer = new byte[81920];
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0) {
                    _running.Wait(_cancel.Token);
                    await target.WriteAsync(buffer, 0, read, _cancel.Token);
                    BytesTransferred += read;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private async Task<Stream> OpenSourceAsync() {
            var uri = new Uri(RemoteName);
            if (uri.IsFile) {
                var file = new FileStream(uri.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                BytesTotal = file.CanSeek ? file.Length : 0;
                return file;
            }
            if (_client == null) {
                var handler = new HttpClientHandler();
                string proxy = ProxyList.Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                if (proxy != null) {
                    handler.Proxy = new WebProxy(proxy);
                }
                _client = new HttpClient(handler);
            }
            var response = await _client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, _cancel.Token);
            response.EnsureSuccessStatusCode();
            BytesTotal = response.Content.Headers.ContentLength ?? 0;
            return await response.Content.ReadAsStreamAsync();
        }

        private void SetState(JobState state) {
            State = state;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private readonly object _lock = new object();
        private readonly ManualResetEventSlim _running = new ManualResetEventSlim(false);
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private Task _worker;
        private HttpClient _client;
    }
}
