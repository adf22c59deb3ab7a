// Stand-in for MonkeyCache.FileStore (the package can't be had here): a barrel of entries, each kept
// as JSON in a file of the phone's storage folder (the GUARDIAN_DATA setting), with its expiry.
using System;
using System.IO;
using Newtonsoft.Json;

namespace MonkeyCache.FileStore
{
    public class Barrel
    {
        public static Barrel Current { get; } = new Barrel();

        readonly string folder;

        Barrel()
        {
            folder = Environment.GetEnvironmentVariable("GUARDIAN_DATA");
            if (string.IsNullOrWhiteSpace(folder))
                folder = Path.Combine(Path.GetTempPath(), "guardian-phone");
            Directory.CreateDirectory(folder);
        }

        class Entry
        {
            public DateTime ExpiresUtc { get; set; }
            public string Data { get; set; }
        }

        string PathOf(string key) => Path.Combine(folder, Uri.EscapeDataString(key) + ".json");

        Entry Read(string key)
        {
            var path = PathOf(key);
            lock (this)
                return File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;
        }

        public bool IsExpired(string key)
        {
            var entry = Read(key);
            return entry == null || entry.ExpiresUtc < DateTime.UtcNow;
        }

        public T Get<T>(string key)
        {
            var entry = Read(key);
            return entry == null ? default : JsonConvert.DeserializeObject<T>(entry.Data);
        }

        public void Add<T>(string key, T data, TimeSpan expireIn)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("key can not be null or empty.", nameof(key));
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            var entry = new Entry { ExpiresUtc = DateTime.UtcNow.Add(expireIn), Data = JsonConvert.SerializeObject(data) };
            lock (this)
                File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(entry));
        }

        public void Empty(params string[] key)
        {
            lock (this)
                foreach (var k in key)
                    File.Delete(PathOf(k));
        }
    }
}
