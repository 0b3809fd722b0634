// Stand-in for the license-file library that src/SoftwareKeyProtection.cs derives from: only the members
// that it calls, written from those calls. AddTimeServerCheck records the host and contacts none: this host
// has no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace com.softwarekey.Client.Licensing
{
    /// <summary>
    /// A license kept in an encrypted file, with alias copies of that file, and the identifiers of the
    /// computer that it was first written on.
    /// </summary>
    public class WritableLicense : License
    {
        private readonly AuthorEncryptionKey mKey;
        private readonly List<SystemIdentifierAlgorithm> mAlgorithms;
        private readonly List<string> mTimeServers = new List<string>();
        private string[] mIdentifiers = new string[0];
        private byte[] mFileData;

        /// <param name="firstOption">Not used by the stand-in.</param>
        /// <param name="secondOption">Not used by the stand-in.</param>
        /// <param name="productOption">Not used by the stand-in.</param>
        public WritableLicense(AuthorEncryptionKey key, bool firstOption, bool secondOption, int productId, string productOption,
            List<SystemIdentifierAlgorithm> algorithms)
        {
            mKey = key;
            mAlgorithms = algorithms;
            Product.ProductID = productId;
            Aliases = new List<LicenseAlias>();
        }

        public List<LicenseAlias> Aliases { get; private set; }

        public void AddAlias(LicenseAlias alias)
        {
            Aliases.Add(alias);
        }

        public AuthorEncryptionKey GetEncryptionKey()
        {
            return mKey;
        }

        public void AddTimeServerCheck(string host)
        {
            mTimeServers.Add(host);
        }

        /// <summary>
        /// How many identifier algorithms give today the value that the license recorded.
        /// </summary>
        public int NumberOfMatchingIdentifiers
        {
            get
            {
                return mAlgorithms.Where((algorithm, i) => i < mIdentifiers.Length && algorithm.GetValue() == mIdentifiers[i]).Count();
            }
        }

        public void WriteLicenseFile(string path)
        {
            LastUpdated = DateTime.UtcNow;
            if (SignatureDate == default(DateTime))
            {
                SignatureDate = LastUpdated;
            }
            if (mIdentifiers.Length == 0)
            {
                mIdentifiers = mAlgorithms.Select(algorithm => algorithm.GetValue()).ToArray();
            }

            mFileData = mKey.Encrypt(Serialize());
            File.WriteAllBytes(path, mFileData);
        }

        /// <returns>False when the file is missing or can't be read.</returns>
        public bool LoadFile(string path)
        {
            try
            {
                byte[] data = File.ReadAllBytes(path);
                Deserialize(mKey.Decrypt(data));
                mFileData = data;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Counts the alias copies found, and those that differ from the license file as last read or written
        /// (every copy, when there is none); a difference records an error.
        /// </summary>
        /// <returns>True when no copy differs.</returns>
        public bool CheckAliases(out int numLocations, out int numCorrupted)
        {
            CountAliases(out numLocations, out numCorrupted);
            if (numCorrupted > 0)
            {
                LastError = new LicenseError(LicenseError.AliasMismatch);
            }
            return numCorrupted == 0;
        }

        /// <summary>
        /// Counts the copies as CheckAliases does, then writes the license file last written into every alias.
        /// </summary>
        public void WriteAliases(out int numLocations, out int numCorrupted)
        {
            CountAliases(out numLocations, out numCorrupted);
            foreach (LicenseAlias alias in Aliases)
            {
                alias.Write(mFileData);
            }
        }

        public void WriteAliasToLicenseFile(LicenseAlias alias, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, alias.Read());
        }

        private void CountAliases(out int numLocations, out int numCorrupted)
        {
            numLocations = 0;
            numCorrupted = 0;
            foreach (LicenseAlias alias in Aliases)
            {
                byte[] copy = alias.Read();
                if (copy != null)
                {
                    numLocations++;
                    if (mFileData == null || !copy.SequenceEqual(mFileData))
                    {
                        numCorrupted++;
                    }
                }
            }
        }

        /// <summary>
        /// LastUpdated comes first, so that an alias copy can tell when it was written.
        /// </summary>
        private byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                foreach (DateTime date in new[] { LastUpdated, SignatureDate, EffectiveStartDate, EffectiveEndDate, UserDefinedDate1 })
                {
                    writer.Write(date.ToBinary());
                }
                writer.Write(UserDefinedString1 ?? string.Empty);
                writer.Write(UserDefinedString2 ?? string.Empty);
                writer.Write(Customer.CustomerID);
                writer.Write(Product.ProductID);
                writer.Write(mIdentifiers.Length);
                foreach (string identifier in mIdentifiers)
                {
                    writer.Write(identifier);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        private void Deserialize(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                LastUpdated = DateTime.FromBinary(reader.ReadInt64());
                SignatureDate = DateTime.FromBinary(reader.ReadInt64());
                EffectiveStartDate = DateTime.FromBinary(reader.ReadInt64());
                EffectiveEndDate = DateTime.FromBinary(reader.ReadInt64());
                UserDefinedDate1 = DateTime.FromBinary(reader.ReadInt64());
                UserDefinedString1 = reader.ReadString();
                UserDefinedString2 = reader.ReadString();
                Customer.CustomerID = reader.ReadInt32();
                Product.ProductID = reader.ReadInt32();
                mIdentifiers = new string[reader.ReadInt32()];
                for (int i = 0; i < mIdentifiers.Length; i++)
                {
                    mIdentifiers[i] = reader.ReadString();
                }
            }
        }

        internal static DateTime ReadLastUpdated(byte[] data)
        {
            return DateTime.FromBinary(BitConverter.ToInt64(data, 0));
        }
    }
}
