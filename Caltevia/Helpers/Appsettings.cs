/*
 * Loads the app configuration once, on demand. The first read of Configuration deserializes the
 * embedded Caltevia.ConsumerApi.Appsettings.json resource into a ConfigurationModel and caches it
 * in a static field. The resource is read from the assembly that holds CloudDataStore.
 */
using Caltevia.ConsumerApi;
using Plugin.Settings;
using System;
using System.IO;
using System.Net.Http;
using Caltevia.ConsumerApi.Models;
using Newtonsoft.Json;
using System.Reflection;

namespace Caltevia.Helpers
{
    public static class Appsettings
    {
        private static ConfigurationModel configuration;
        public static ConfigurationModel Configuration
        {
            get
            {
                if (configuration == null)
                {
                    InitAppSettings();
                }
                return configuration;
            }
        }

        public static void InitAppSettings()
        {
            try
            {
                Assembly assembly = typeof(CloudDataStore).GetTypeInfo().Assembly;
                using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream("Caltevia.ConsumerApi.Appsettings.json")))
                {
                    string jsonString = sr.ReadToEnd();
                    configuration = JsonConvert.DeserializeObject<ConfigurationModel>(jsonString);
                }
            }
            catch (FileNotFoundException fEx)
            {
                Console.WriteLine(fEx.Message);
            }
        }
    }
}
