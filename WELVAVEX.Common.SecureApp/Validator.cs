using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace WELVAVEX.Common.SecureApp
{
    public class Validator : IValidator
    {
        #region Constructor

        public Validator()
        {
        }

        #endregion

        #region Properties

        private const string KEYFILENAME = "SecureApp.lkf";
        /// <summary>
        /// This is loaded on the first IsValid call and reused afterwards. Diagnostics reloads it
        /// and replaces it when that load succeeds.
        /// </summary>
        private SecureAppKey _key;
        private string lastMessage = string.Empty;

        #endregion

        #region IValidator Functions

        /// <summary>
        /// Determines if the key is valid - that is, if it has no expiry (<see cref="SecureAppKey.IsPerpetual"/>) or if <see cref="DateTime.UtcNow"/> 
        /// is before or equal to the expiry date
        /// </summary>
        public bool IsValid()
        {
            if (_key == null) // if the key has never been loaded, load it
            {
                if(!LoadKeyFile())
                {
                    return false;
                }
            }
            return _key.IsValid();
        }

        /// <summary>
        /// Determines if the key is valid for the given product - that is, if it has no expiry (<see cref="SecureAppKey.IsPerpetual"/>), or if <see cref="DateTime.UtcNow"/>
        /// is before or equal to the expiry date and the <paramref name="product"/> name matches
        /// </summary>
        /// <param name="product">This should contain a string value that matches the product name within the secure key; if either
        /// is null the key is not valid</param>
        public bool IsValid(string product)
        {
            if (_key == null) // if the key has never been loaded, load it
            {
                if (!LoadKeyFile())
                {
                    return false;
                }
            }
            return _key.IsValid(product);
        }

        /// <summary>
        /// Every failure is caught, stored in lastMessage and reported as false: a missing file,
        /// bad Base64 or ciphertext, malformed XML, a missing SecureApp or IsPerpetual element, or
        /// an unparsable bool or date.
        /// </summary>
        private bool LoadKeyFile()
        {
            try
            {
                var element = XDocument
                .Parse(EncryptionHelper.DecryptString(File.ReadAllText(GetKeyFilePath())))
                .Descendants("SecureApp")
                .FirstOrDefault();
                var xmlIsPerpetual = element.Element("IsPerpetual").Value;
                var xmlExpiryDate = element.Element("ExpiryDate");
                // Product and ExpiryDate are optional; IsPerpetual is required.
                var xmlProduct = element.Element("Product")?.Value;
                _key = new SecureAppKey();
                _key.IsPerpetual = bool.Parse(xmlIsPerpetual);
                _key.Product = xmlProduct;
                if (xmlExpiryDate != null)
                {
                    // The date must be exactly a four-digit year, a two-digit month and a
                    // two-digit day joined by dashes; any other layout fails the whole load.
                    _key.Expiry = DateTime.ParseExact(xmlExpiryDate.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                lastMessage = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Provides the full path of the key file that <see cref="SecureApp"/> will use
        /// </summary>
        public string GetKeyFilePath()
        {
            // CodeBase is a file URI whose path is escaped, hence the UnescapeDataString. For an
            // assembly on a network share the server sits in the URI host, so it is put back as a
            // \\host prefix.
            var executingAssemblyLocation = Assembly.GetExecutingAssembly().CodeBase;
            var uriBuilder = new UriBuilder(executingAssemblyLocation);
            var assemblyDirectoryName = Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
            if (!string.IsNullOrEmpty(uriBuilder.Host))
            {
                // prepend back-slashes
                assemblyDirectoryName = @"\\" + uriBuilder.Host + assemblyDirectoryName;
            }
            return Path.Combine(assemblyDirectoryName, KEYFILENAME);
        }

        /// <summary>
        /// If issues exist relating to a key file
        /// </summary>
        public string Diagnostics()
        {
            StringBuilder message = new StringBuilder();
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            message.AppendLine("SecureApp Diagnostics");
            message.AppendLine($"SecureApp v{executingAssembly.GetName().Version}");
            message.AppendLine("Key File Path : " + GetKeyFilePath());
            message.Append("Loading Key   : ");
            // The key file is reloaded on every call, so edits to it show up here without a
            // restart.
            if (LoadKeyFile())
            {
                message.AppendLine("Key File Loaded Successfully");
                if (!string.IsNullOrEmpty(_key.Product))
                {
                    message.AppendLine($"Product       : {_key.Product}, Key: IsPerpetual:{_key.IsPerpetual}, Expiry:{_key.Expiry}");
                }
                else
                {
                    message.AppendLine($"Product       : NotDefined, Key: IsPerpetual:{_key.IsPerpetual}, Expiry:{_key.Expiry}");
                }
            }
            else
            {
                message.AppendLine("Key File Failed To Load: " + lastMessage);
            }
            // _key may still hold an earlier successful load even when this load failed, so
            // validity is reported from that.
            if (_key != null)
            {
                message.AppendLine($"Key Is Valid  : {_key.IsValid()}");
            }
            return message.ToString();
        }

        #endregion
    }
}
