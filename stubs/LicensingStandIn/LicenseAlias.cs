// Stand-in for the license-file library that src/SoftwareKeyProtection.cs derives from: only the members
// that it calls, written from those calls.
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace com.softwarekey.Client.Licensing
{
    /// <summary>
    /// A backup copy of the license file, kept outside the license folder.
    /// </summary>
    public abstract class LicenseAlias
    {
        private readonly AuthorEncryptionKey mKey;
        private readonly bool mWritable;

        protected LicenseAlias(AuthorEncryptionKey key, bool writable)
        {
            mKey = key;
            mWritable = writable;
        }

        /// <returns>The copy's bytes, or null when there is no copy.</returns>
        internal abstract byte[] Read();

        protected abstract void Store(byte[] data);

        internal void Write(byte[] data)
        {
            if (mWritable)
            {
                Store(data);
            }
        }

        /// <returns>The readable copy written last, or null when none can be read.</returns>
        public static LicenseAlias GetMostCurrentAlias(IEnumerable<LicenseAlias> aliases)
        {
            return aliases.Select(alias => new { Alias = alias, Written = alias.LastUpdated() })
                .Where(copy => copy.Written.HasValue)
                .OrderBy(copy => copy.Written.Value)
                .Select(copy => copy.Alias)
                .LastOrDefault();
        }

        private DateTime? LastUpdated()
        {
            byte[] data = Read();
            try
            {
                return data == null ? (DateTime?)null : WritableLicense.ReadLastUpdated(mKey.Decrypt(data));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class LicenseFileSystemAlias : LicenseAlias
    {
        private readonly string mPath;

        public LicenseFileSystemAlias(string path, AuthorEncryptionKey key, bool writable)
            : base(key, writable)
        {
            mPath = path;
        }

        internal override byte[] Read()
        {
            return File.Exists(mPath) ? File.ReadAllBytes(mPath) : null;
        }

        protected override void Store(byte[] data)
        {
            File.WriteAllBytes(mPath, data);
        }
    }

    /// <summary>
    /// A copy kept as a binary registry value (under Mono the registry is kept in files).
    /// </summary>
    public class LicenseWindowsRegistryAlias : LicenseAlias
    {
        private readonly string mSubKey;
        private readonly RegistryHive mHive;
        private readonly string mValueName;

        public LicenseWindowsRegistryAlias(string subKey, AuthorEncryptionKey key, bool writable, RegistryHive hive, string valueName)
            : base(key, writable)
        {
            mSubKey = subKey;
            mHive = hive;
            mValueName = valueName;
        }

        internal override byte[] Read()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(mHive, RegistryView.Default))
            using (RegistryKey key = baseKey.OpenSubKey(mSubKey))
            {
                return key == null ? null : key.GetValue(mValueName) as byte[];
            }
        }

        protected override void Store(byte[] data)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(mHive, RegistryView.Default))
            using (RegistryKey key = baseKey.CreateSubKey(mSubKey))
            {
                key.SetValue(mValueName, data, RegistryValueKind.Binary);
            }
        }
    }
}
