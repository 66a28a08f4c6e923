/*
 * Exposes key validation by forwarding every call to a Validator created in the constructor. Key
 * loading and caching happen in that Validator, not here.
 */
using System.Security.Cryptography;

namespace WELVAVEX.Common.SecureApp
{
    public class SecureApp : ISecureApp
    {
        private IValidator _validator;

        public SecureApp()
        {
            _validator = new Validator();
        }

        public bool IsValid() => _validator.IsValid();

        public bool IsValid(string product) => _validator.IsValid(product);

        public string GetKeyFilePath() => _validator.GetKeyFilePath();

        public string Diagnostics() => _validator.Diagnostics();
    }
}
