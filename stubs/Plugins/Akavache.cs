// Stand-in for Akavache (not served by any registry here): only the members the app calls.
// BlobCache.UserAccount keeps each value as Json.NET JSON in one file per key under the device's
// data folder (LocalApplicationData/<app name>), so the offline cache survives a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// The folder is worked out again on every access, and a new cache is made when it moves, so a
    /// change of LocalApplicationData takes effect here; Akavache itself creates its UserAccount
    /// cache once and keeps it.
    /// </summary>
    public static class Registrations
    {
        public static void Start(string applicationName)
        {
            BlobCache.ApplicationName = applicationName;
        }
    }

    public static class BlobCache
    {
        static string applicationName = "Akavache";
        static IBlobCache userAccount;

        public static string ApplicationName
        {
            get { return applicationName; }
            set { applicationName = value; userAccount = null; }
        }

        public static IBlobCache UserAccount
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), ApplicationName, "UserAccount");
                if (userAccount == null || ((FileBlobCache)userAccount).Folder != folder)
                {
                    userAccount = new FileBlobCache(folder);
                }
                return userAccount;
            }
        }
    }

    public interface IBlobCache
    {
        IObservable<T> GetObject<T>(string key);
        IObservable<Unit> InsertObject<T>(string key, T value);
        IObservable<Unit> InvalidateAll();
    }

    class FileBlobCache : IBlobCache
    {
        readonly object gate = new object();

        public FileBlobCache(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }

        string PathOf(string key)
        {
            using (var sha = SHA1.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                return Path.Combine(Folder, BitConverter.ToString(hash).Replace("-", string.Empty) + ".json");
            }
        }

        public IObservable<T> GetObject<T>(string key)
        {
            string json = null;
            lock (gate)
            {
                var path = PathOf(key);
                if (File.Exists(path))
                {
                    json = File.ReadAllText(path);
                }
            }
            if (json == null)
            {
                return Observable.Throw<T>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
            }
            return Observable.Return(JsonConvert.DeserializeObject<T>(json));
        }

        public IObservable<Unit> InsertObject<T>(string key, T value)
        {
            lock (gate)
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(value));
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> InvalidateAll()
        {
            lock (gate)
            {
                if (Directory.Exists(Folder))
                {
                    Directory.Delete(Folder, true);
                }
            }
            return Observable.Return(Unit.Default);
        }
    }
}
