namespace WELVAVEX.Common.SecureApp
{
    /// <summary>
    /// Public entry point for checking the application key. Diagnostics reports where the key file
    /// is expected and why loading failed.
    /// </summary>
    public interface ISecureApp
    {
        /// <summary>
        /// Determines if the application key is valid from the key described by <see cref="IValidator.GetKeyFilePath"/>
        /// </summary>
        bool IsValid();

        /// <summary>
        /// Determines if the application key is valid from the key described by <see cref="IValidator.GetKeyFilePath"/>
        /// </summary>
        /// <param name="product">This should contain a string value that matches the product name within the secure key; if either
        /// is null the key is not valid</param>
        bool IsValid(string product);

        /// <summary>
        /// Used to determine why the key file might not be found
        /// </summary>
        string Diagnostics();
    }
}
