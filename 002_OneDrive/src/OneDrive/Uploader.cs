/*
 * Uploads one local file to a drive folder in chunks through an upload session, then asks for a
 * shareable view link. The session URL from the first POST receives each chunk as a ranged PUT;
 * the reply to the last PUT describes the new item, whose id is used for the link request. Any
 * early stop, whether cancellation, an empty reply or an empty file, ends by deleting any opened
 * session and returning a cancelled or failed result.
 */
using System;
using System.IO;
using System.Diagnostics;

using System.Net.Http;
using System.Text;

using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
using TechSmith.ExtensibilityFramework.Plugins.Output;

using OneDrive.Authentication;
using OutputWebUtils;
using OneDrive.Utilities;

namespace OneDrive
{
    class Uploader
    {
        private readonly AuthenticationManager _authManager;

        public Uploader(AuthenticationManager authManager)
        {
            _authManager = authManager;
        }

        public async Task<OutputResultInfo> Upload(string filePath, string uploadFileName, string uploadFolderId, IOutputListener listener, CancellationToken cancelToken)
        {
            RequestHelper requestHelper = _authManager.GetAuthenticatedRequestHelper();

            string uploadUrl = string.Empty;
            string uploadSessionEndpoint = Endpoints.CreateUploadSessionEndpoint(uploadFolderId, uploadFileName);

            string response = await requestHelper.SendPostRequestAsync(uploadSessionEndpoint);
            if (!string.IsNullOrEmpty(response))
            {
                var jObj = JObject.Parse(response);
                // The session URL is kept outside the loop so the clean-up below can delete the
                // session after a failed or cancelled transfer.
                uploadUrl = jObj["uploadUrl"].Value<string>();

                // The whole file is read into memory and sliced; a 25,000,000-byte file gives
                // chunks of 10,485,760, 10,485,760 and 4,028,480 bytes, sent with ranges
                // 0-10485759, 10485760-20971519 and 20971520-24999999.
                byte[] fileData = File.ReadAllBytes(filePath);
                long numBytes = fileData.Length;
                int totalReadBytes = 0;
                using (var stream = new MemoryStream(fileData))
                {
                    // An empty file gives zero chunks, so the loop is skipped and the method falls
                    // through to a failed result.
                    int numChunks = (int)Math.Ceiling(stream.Length / (double)ChunkSize);
                    for (int i = 0; i < numChunks; i++)
                    {
                        // The token is not passed to the requests, so cancellation is only noticed
                        // between chunks.
                        if (cancelToken.IsCancellationRequested)
                            break;

                        long chunkSize = Math.Min(ChunkSize, stream.Length - stream.Position);
                        byte[] chunkData = new byte[chunkSize];

                        int bytesRead = stream.Read(chunkData, 0, (int)chunkSize);

                        response = await requestHelper.SendPutRequestAsync(uploadUrl, chunkData, totalReadBytes, totalReadBytes + bytesRead - 1, numBytes);
                        if (string.IsNullOrEmpty(response))
                            break;

                        totalReadBytes += bytesRead;
                        // After the first chunk of the 25,000,000-byte file this reports 41
                        // percent.
                        listener.ReportOutputProgress((int)(((double)totalReadBytes / numBytes) * 100.0), 0);

                        // Only the reply to the final chunk is parsed; it carries the item's web
                        // URL and id.
                        if (totalReadBytes == numBytes)
                        {
                            jObj = JObject.Parse(response);

                            string webUrl = jObj["webUrl"].Value<string>();

                            string itemId = jObj["id"].Value<string>();
                            // Personal accounts get a link anyone can open, other accounts a link
                            // limited to their organization.
                            string scope = _authManager.IsOneDrivePersonalAccount ? "anonymous" : "organization";
                            var content = new StringContent(
                                "{ \"type\": \"view\", \"scope\": \"" + scope + "\" }",
                                Encoding.UTF8,
                                "application/json");
                            var permUrl = Endpoints.GetCreateLinkEndpoint(itemId);
                            var permResponse = await requestHelper.SendPostRequestAsync(permUrl, content);
                            // If the link request fails or its reply lacks the expected fields,
                            // the item's web URL from the upload reply is used instead.
                            if (!string.IsNullOrWhiteSpace(permResponse))
                            {
                                try
                                {
                                    jObj = JObject.Parse(permResponse);
                                    webUrl = jObj["link"]["webUrl"].ToString();
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // The same URL is copied to the clipboard, shown as the output
                            // location and opened by the open-destination action.
                            return new OutputResultInfo()
                            {
                                Result = OutputResult.Success,
                                ClipboardData = webUrl,
                                Message = Properties.Resources.UploadSuccessful,
                                OutputLocation = webUrl,
                                OpenOutputDestinationAction = () => { Process.Start(webUrl); }
                            };
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(uploadUrl))
            {
                // previous uploads failed, so attempt destroying file upload session
                await requestHelper.SendDeleteRequestAsync(uploadUrl);
            }

            if (cancelToken.IsCancellationRequested)
                return new OutputResultInfo { Result = OutputResult.Cancelled };

            return new OutputResultInfo
            {
                Result = OutputResult.Failed,
                Message = Properties.Resources.ErrorOneDriveCommunication
            };
        }

        // Must be multiple of 320 KiB (327,680 bytes)
        private const int _320KiB = 327680;
        private const int _multiFactor = 32;
        private const int ChunkSize = _320KiB * _multiFactor;  // 10 MiB
    }
}
