namespace PowerPhoneCti
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Helps to create a CTI provider interface instance at runtime.
    /// Tapi provider references to PowerPhoneTapiAsterisk; 
    /// Lync provider references to LyncProvider.
    /// </summary>
    public class CtiProviderCreator
    {
        /// <summary>
        /// Creates the specified cti provider.
        /// </summary>
        public static ICtiProvider Create(string phoneSystem)
        {
            string assemblyFullName = string.Empty;
            string providerTypeName = string.Empty;

            // Only the exact lowercase "lync" selects the Lync settings. Any other value,
            // including null or "Lync", falls back to TAPI.
            if (phoneSystem == "lync")
            {
                assemblyFullName = Properties.Settings.Default.LyncProviderAssemblyFullName;
                providerTypeName = Properties.Settings.Default.LyncProviderTypeName;
            }
            else
            {
                assemblyFullName = Properties.Settings.Default.TapiProviderAssemblyFullName;
                providerTypeName = Properties.Settings.Default.TapiProviderTypeName;
            }

            // CreateInstance uses the public parameterless constructor. A null result means the
            // type was not found or does not implement ICtiProvider.
            ICtiProvider ctiProvider = Assembly.Load(assemblyFullName).CreateInstance(providerTypeName) as ICtiProvider;
            if (ctiProvider == null)
            {
                // Callers must catch ArgumentNullException here. The message names both the
                // assembly and the type.
                throw new ArgumentNullException(string.Format("failed to load assembly '{0}' and create provider type instance '{1}'", assemblyFullName, providerTypeName));
            }
            return ctiProvider;
        }
    }
}
