/*
 * Holds the add-on settings, read from a custom configuration section when the options object is
 * created. MediebankSection loads the section once and caches it in a static field, falling back
 * to an empty section when none is configured. MediebankOptions then copies the secret, the target
 * folder id, the page size and, when set, the base address from it.
 */
using System;
using System.Configuration;

namespace Mediebank.Optimizely
{
    public class MediebankOptions
    {
        public const string Mediebank = "Mediebank";

        public string ClientSecretValue { get; set; } = string.Empty;
        public string BaseAddress { get; set; } = "https://mediebank.ralrovan.no/";
        /// <summary>
        /// The defaults for the folder id and page size are always overwritten by the constructor
        /// with the section's values.
        /// </summary>
        public int DownloadToAssetFolderId { get; set; } = -1;
        public int ImageListPageSize { get; set; } = 21;

        public MediebankOptions()
        {
            // The Guid secret is turned into its string form, which is the value sent in the API
            // header.
            if (MediebankSection.Configuration.ClientSecretValue.ToString() is string clientSecretValue)
            {
                ClientSecretValue = clientSecretValue;
            }
            DownloadToAssetFolderId = MediebankSection.Configuration.DownloadToAssetFolderId;
            // A page size of zero or less makes the controller skip the API call and show an empty
            // list.
            ImageListPageSize = MediebankSection.Configuration.ImageListPageSize;
            if (!string.IsNullOrEmpty(MediebankSection.Configuration.BaseAddress))
            {
                BaseAddress = MediebankSection.Configuration.BaseAddress;
            }
        }
    }

    public class MediebankSection : ConfigurationSection
    {
        private static MediebankSection _configuration;

        public static MediebankSection Configuration
        {
            get
            {
                // The section is cached after its first access, and a missing section yields a new
                // empty instance rather than null.
                return _configuration ?? (_configuration = ConfigurationManager.GetSection("ralrovan.mediebank") as MediebankSection ?? new MediebankSection());
            }
        }

        [ConfigurationProperty("clientSecretValue", IsRequired = true)]
        public virtual Guid ClientSecretValue
        {
            get { return (Guid)base["clientSecretValue"]; }
        }

        [ConfigurationProperty("downloadToAssetFolderId", IsRequired = true)]
        public int DownloadToAssetFolderId => (int)base["downloadToAssetFolderId"];
        [ConfigurationProperty("imageListPageSize", IsRequired = true)]
        public int ImageListPageSize => (int)base["imageListPageSize"];
        [ConfigurationProperty("baseAddress")]
        public string BaseAddress => (string)base["baseAddress"];
    }
}
