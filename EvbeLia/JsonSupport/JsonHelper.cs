/*
 * Turns objects into JSON and back with the data-contract JSON serializer. Serialize builds on
 * SerializeToBytes, re-encoding its UTF-8 output into the requested encoding before decoding it to
 * a string, while Deserialize always hands the text to the serializer as UTF-8 bytes.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EvbeLia.JsonSupport
{
    /// <summary>
    /// Json协助类
    /// </summary>
    public static class JsonHelper
    {
        public static byte[] SerializeToBytes<T>(T obj)
        {
            var bs = new byte[] { };
            // A null object gives an empty array, so Serialize then returns an empty string.
            if (obj == null)
            {
                return bs;
            }
            var wr = new DataContractJsonSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                wr.WriteObject(ms, obj);
                bs = ms.ToArray();
            }
            return bs;
        }

        public static string Serialize<T>(T obj)
            => Serialize(obj, Encoding.Default);

        public static string Serialize<T>(T obj, Encoding encoding)
        {
            encoding = encoding ?? Encoding.Default;
            var bs = SerializeToBytes(obj);
            // The serializer writes UTF-8, so the bytes are converted before decoding them in any
            // other encoding.
            if (encoding != Encoding.UTF8)
            {
                bs = Encoding.Convert(Encoding.UTF8, encoding, bs);
            }
            return encoding.GetString(bs);
        }

        public static T Deserialize<T>(string json)
        {
            var rd = new DataContractJsonSerializer(typeof(T));
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)rd.ReadObject(ms);
            }
        }
    }
}
