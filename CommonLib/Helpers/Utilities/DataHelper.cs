using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace CommonLib.Helpers.Utilities
{
    public static class DataHelper
    {
        /// <summary>
        /// Reads an object written by a BinaryFormatter, such as the license list that the license service
        /// sends; no data gives the default (null).
        /// </summary>
        public static T Deserialize<T>(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return default(T);
            }

            using (MemoryStream stream = new MemoryStream(data))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
