using System;
using System.Threading;
using System.Threading.Tasks;

namespace TorroTro.CheckForUpdates {
    /// <summary>Asks the update server for the next version of a product.</summary>
    internal interface ICheckForUpdatesWrapper {
        /// <summary>Sends the SOAP request for the product's next version.</summary>
        /// <param name="productInfo">The product and its current version.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="serverUri">The update web service.</param>
        /// <returns>The server's answer.</returns>
        Task<UpdateResponse> SendSoapRequestAsync(ProductInfo productInfo, CancellationToken cancellationToken, Uri serverUri);
    }
}
