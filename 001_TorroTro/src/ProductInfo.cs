using System;

namespace TorroTro {
    /// <summary>Used to represent product information</summary>
    public class ProductInfo {
        /// <summary>Gets the name of the product. Case-sensitive.</summary>
        /// <value>The name of the product.</value>
        public string Product { get; }

        /// <summary>Gets the current version of the product.</summary>
        /// <value>The current version of the product.</value>
        public Version CurrentVersion { get; }

        /// <summary>Initializes a new instance of the <see cref="ProductInfo"/> class.</summary>
        /// <param name="product">The product name. Case-sensitive.</param>
        /// <param name="currentVersion">The current version.</param>
        /// <exception cref="ArgumentException">
        /// product
        /// or
        /// currentVersion
        /// </exception>
        public ProductInfo(string product, Version currentVersion) {
            if (string.IsNullOrWhiteSpace(product)) {
                throw new ArgumentException(nameof(product));
            }

            Product = product;
            CurrentVersion = currentVersion ?? throw new ArgumentException(nameof(currentVersion));
        }
        private ProductInfo() {}
    }
}
