/*
 * Reads the connector's startup options from the application configuration once, in the
 * constructor, and exposes them as read-only properties. If no data folder is configured, it
 * derives one from the vendor and product names.
 */
using System;
using System.Configuration;
using System.IO;

namespace Alrenex.Talvivex.Connector.SOAP.Runtime
{
    public class AppSettings
    {
        private bool _launchApi;
        private string _dataFolder;
        private string _vendorName;
        private string _productName;

        public AppSettings()
        {
            var launchApi = ConfigurationManager.AppSettings.Get("LaunchAPI");
            // A missing key or any value other than "false" in any letter case enables the API;
            // for example "False" disables it, but "no" enables it.
            _launchApi = (launchApi == null || launchApi.ToLower() != "false");

            _vendorName = ConfigurationManager.AppSettings.Get("Vendor");
            _productName = ConfigurationManager.AppSettings.Get("Product");

            _dataFolder = ConfigurationManager.AppSettings.Get("DataFolder");
            _vendorName = ConfigurationManager.AppSettings.Get("Vendor");
            _productName = ConfigurationManager.AppSettings.Get("Product");

            // The fallback applies only when the key is absent, so an empty DataFolder value is
            // kept as it is; the result is the common application data folder plus Vendor and then
            // Product.
            if (_dataFolder == null)
            {
                if (string.IsNullOrEmpty(_vendorName) || string.IsNullOrEmpty(_productName))
                    throw new Exception("Invalid app settings");

                var programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                _dataFolder = Path.Combine(programData, _vendorName, _productName);
            }
        }

        public bool LaunchApi => _launchApi;

        public string DataFolder => _dataFolder;

        public string VendorName => _vendorName;

        public string ProductName => _productName;
    }
}
