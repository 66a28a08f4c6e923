using System;

namespace WELVAVEX.Common.SecureApp
{
    public class SecureAppKey
    {
        #region Properties

        public string Product { get; set; }
        public bool IsPerpetual { get; set; }
        public DateTime? Expiry { get; set; }

        #endregion

        #region Functions

        /// <summary>
        /// Determines if the key is valid - that is, if it has no expiry (<see cref="IsPerpetual"/>) or if <see cref="DateTime.UtcNow"/> 
        /// is before or equal to the expiry date
        /// </summary>
        public bool IsValid()
        {
            if (IsPerpetual)
            {
                return true;
            }
            // Expiry is compared with today's UTC date at midnight, so a key stays valid through
            // its whole expiry day. A null Expiry on a non-perpetual key compares false and is
            // invalid.
            if (Expiry >= DateTime.UtcNow.Date)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the key is valid for the given product - that is, if it has no expiry (<see cref="IsPerpetual"/>), or if <see cref="DateTime.UtcNow"/> 
        /// is before or equal to the expiry date and the <paramref name="product"/> name matches
        /// </summary>
        /// <param name="product">This should contain a string value that matches the product name within the secure key; if either
        /// is null the key is not valid</param>
        public bool IsValid(string product)
        {
            if (product == null || Product == null)
            {
                return false;
            }
            // The product name is compared case-insensitively, so "App" matches "app". Expiry is
            // still checked.
            return IsValid() && Product.Equals(product, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion
    }
}
