/*
 * Saves object graphs with BinaryFormatter and loads them back, using simple assembly names. The
 * object can go to a GZip-compressed byte array, to a letter string made from those bytes, or to
 * an uncompressed file. Each Load method undoes only its matching Save method.
 */
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
using System.IO.Compression;

namespace Jalrelix.Utility
{
    public class SerializationMethods
    {
        /// <summary>
        /// Each byte becomes two letters from A to P, low nibble first. Byte 60 gives 60 % 16 = 12,
        /// 'M', then 60 / 16 = 3, 'D', so "MD".
        /// </summary>
        public static string SaveToString(object obj)
        {
            byte[] bytes = SaveToBytes(obj);

            StringBuilder builder = new StringBuilder();

            foreach (byte b in bytes)
            {
                builder.Append((char)('A' + b % 16));
                builder.Append((char)('A' + b / 16));                
            }

            return builder.ToString();
        }

        public static byte[] SaveToBytes(object obj)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            MemoryStream ms = new MemoryStream();
            // The true argument leaves ms open after the GZip stream is closed.
            GZipStream zipper = new GZipStream(ms, CompressionMode.Compress, true);

            formatter.Serialize(zipper, obj);
            // Closing the GZip stream writes out its last compressed data, so ms is complete only
            // after this call.
            zipper.Close();

            // GetBuffer can be longer than the data written, so only ms.Length bytes are copied.
            byte[] result = new byte[ms.Length];
            byte[] compressed = ms.GetBuffer();
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = compressed[i];
            }
            ms.Close();
            return result;
        }

        public static void SaveBinary(object obj, string fileName)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
            Save(obj, fileName, formatter);
        }

        /// <summary>
        /// Does the actual serialization
        /// </summary>
        private static void Save(object obj, string fileName, IFormatter formatter)
        {
            // FileMode.Create replaces any existing file.
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                formatter.Serialize(stream, obj);
                stream.Close();
            }
        }

        /// <summary>
        /// Reverses SaveToString: "MD" gives 12 + 3 * 16 = 60. An odd trailing character is
        /// dropped.
        /// </summary>
        public static T LoadFromString<T>(string str)
        {
            byte[] bytes = new byte[str.Length / 2];
            for (int i = 0; i < str.Length / 2; i ++)
            {
                bytes[i] = (byte)(str[2 * i] - 'A' + (str[2 * i + 1] - 'A') * 16);
            }

            return LoadFromBytes<T>(bytes);
        }

        public static T LoadFromBytes<T>(byte[] bytes)
        {
            MemoryStream ms = new MemoryStream(bytes);
            GZipStream zip = new GZipStream(ms, CompressionMode.Decompress);
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

            return (T)formatter.Deserialize(zip);
        }

        public static T LoadBinary<T>(string fileName)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

            return Load<T>(fileName, formatter);
        }

        private static T Load<T>(string fileName, BinaryFormatter formatter)
        {

            T obj;

            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                obj = (T)formatter.Deserialize(stream);
                stream.Close();
            }


            return obj;
        }
    }
}
