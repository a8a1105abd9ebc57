/*
 * Stateless helpers: JSON serialization with two serializers, image download, gzip-plus-Base64
 * string packing, two ways of masking a nine-character card code, and flattening an exception
 * chain into one message. Zip and UnZip share one layout, a four-byte original length followed by
 * gzip data with the whole encoded as Base64, so the output of one is the input of the other. Each
 * helper works on its own.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RestaurantApp
{
    public static class Utils
    {
        /// <summary>
        /// Uses the object's runtime type rather than T, so a derived instance is written with its
        /// own members. Returns UTF-8 text.
        /// </summary>
        public static String Serialize<T>(T obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            MemoryStream stream = new MemoryStream();
            serializer.WriteObject(stream, obj);
            return Encoding.UTF8.GetString(stream.ToArray(), 0, (int)stream.Length);
        }

        /// <summary>
        /// Feeds the string's UTF-16 bytes to DataContractJsonSerializer. Unlike Deserialize, it
        /// does not catch errors.
        /// </summary>
        public static T Deserialize3<T>(string json)
        {
            MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(json));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));

            return (T)serializer.ReadObject(stream);
        }

        /// <summary>
        /// Returns default(T) for null input and for any parse failure, so a caller cannot tell bad
        /// JSON from a null result.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            try
            {
                return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Blocks on the download through .Result and returns null on any failure, including a
        /// malformed URL.
        /// </summary>
        public static byte[] downloadImage(string url)
        {
            byte[] content = null;
            try
            {
                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
                content = client.GetByteArrayAsync(new Uri(url)).Result;
            }
            catch (Exception)
            {
            }
            return content;
        }

        /// <summary>
        /// Reverses Zip in four steps: trim surrounding double quotes, decode Base64, read the
        /// original byte length from the first four bytes, then gunzip the rest into a buffer of
        /// that size. The read loop repeats because one Read can return fewer bytes than asked, and
        /// it stops when the buffer is full or the stream ends.
        /// </summary>
        public static string UnZip(string value)
        {
            //Decode
            var gZipBuffer = Convert.FromBase64String(value.Trim('\"'));
            using (MemoryStream memoryStream = new MemoryStream())
            {
                int dataLength = BitConverter.ToInt32(gZipBuffer, 0);

                memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                var buffer = new byte[dataLength];
                memoryStream.Position = 0;
                using (var gZipStream = new System.IO.Compression.GZipStream(memoryStream, System.IO.Compression.CompressionMode.Decompress))
                {
                    int total = 0, n;
                    while (total < buffer.Length && (n = gZipStream.Read(buffer, total, buffer.Length - total)) > 0)
                        total += n;
                }
                return System.Text.Encoding.UTF8.GetString(buffer, 0, dataLength);
            }
        }

        /// <summary>
        /// Compresses the UTF-8 bytes with gzip, then prefixes the uncompressed length so UnZip can
        /// size its buffer. Example: "abc" is 3 bytes, so the first four bytes hold 3 as
        /// BitConverter writes it, followed by the gzip data.
        /// </summary>
        public static string Zip(string value)
        {
            var encoded = System.Text.Encoding.UTF8.GetBytes(value);
            MemoryStream outStream = new MemoryStream();

            // leaveOpen is true so outStream can still be read after the gzip stream is disposed,
            // and that disposal is what writes out the final compressed bytes.
            using (var gZipStream = new System.IO.Compression.GZipStream(outStream, System.IO.Compression.CompressionMode.Compress, true))
            {
                gZipStream.Write(encoded, 0, encoded.Length);
            }

            outStream.Position = 0;
            byte[] compressedData = new byte[outStream.Length];
            outStream.Read(compressedData, 0, compressedData.Length);

            byte[] gzBuffer = new byte[compressedData.Length + 4];
            System.Buffer.BlockCopy(compressedData, 0, gzBuffer, 4, compressedData.Length);
            System.Buffer.BlockCopy(BitConverter.GetBytes(encoded.Length), 0, gzBuffer, 0, 4);
            return Convert.ToBase64String(gzBuffer);
        }

        /// <summary>
        /// Masks only a nine-character code. Any other length, unknown first two digits, or an
        /// error such as a non-digit character returns cardCode unchanged. The first two characters
        /// pick a row in storeDigits, and each of the other seven is mapped through the factorMult
        /// row with the same index.
        /// </summary>
        public static string MaskCardCode(string cardCode, string perfix)
        {
            try
            {
                if (string.IsNullOrEmpty(cardCode) || cardCode.Length != 9)
                    return cardCode;

                Dictionary<int, int[]> storeDigits = new Dictionary<int, int[]>();
                storeDigits.Add(99, new int[] { 16 });
                storeDigits.Add(91, new int[] { 82, 34, 56, 73, 21, 88, 15, 40, 3, 65 });
                storeDigits.Add(92, new int[] { 32, 41, 52, 37, 86, 54, 12, 1, 24, 35 });
                storeDigits.Add(93, new int[] { 14, 6, 30, 84, 18, 29, 31, 49, 51, 10 });
                storeDigits.Add(96, new int[] { 11, 28, 39, 45, 68, 59, 70, 75, 7, 85 });

                Dictionary<int, int[]> factorMult = new Dictionary<int, int[]>();
                factorMult.Add(0, new int[] { 3, 2, 7, 6, 0, 9, 4, 8, 5, 1 });
                factorMult.Add(1, new int[] { 2, 5, 3, 8, 0, 7, 4, 9, 6, 1 });
                factorMult.Add(2, new int[] { 7, 6, 9, 0, 1, 4, 3, 8, 5, 2 });
                factorMult.Add(3, new int[] { 5, 6, 2, 3, 0, 9, 4, 1, 8, 7 });
                factorMult.Add(4, new int[] { 6, 7, 3, 0, 4, 8, 2, 9, 1, 5 });
                factorMult.Add(5, new int[] { 7, 6, 8, 5, 9, 1, 2, 3, 4, 0 });
                factorMult.Add(6, new int[] { 1, 2, 7, 8, 3, 6, 9, 4, 0, 5 });
                factorMult.Add(7, new int[] { 4, 1, 6, 9, 7, 0, 8, 2, 5, 3 });
                factorMult.Add(8, new int[] { 5, 4, 8, 2, 3, 7, 6, 9, 1, 0 });
                factorMult.Add(9, new int[] { 7, 8, 9, 0, 3, 4, 1, 2, 6, 5 });

                string digitStore = cardCode.Substring(0, 2);
                string digitClient = cardCode.Substring(2, 7);

                int factor = 0;
                // Codes starting with 99 always use index 0, the only entry in their row. Other
                // codes pick an index from 0 to 8 at random, so the same code can mask differently
                // on each call.
                if (digitStore != "99")
                {
                    factor = new Random().Next(0, 9);
                }

                int[] factors;
                storeDigits.TryGetValue(int.Parse(digitStore), out factors);
                if (factors == null) return cardCode;
                // The output starts with the chosen store entry, which may be one or two digits,
                // and seven mapped digits follow.
                string digit0 = factors[factor].ToString();
                for (int i = 0; i < digitClient.Length; ++i)
                {
                    string digit = digitClient[i].ToString();
                    factorMult.TryGetValue(factor, out factors);
                    if (factors == null) return cardCode;

                    digit0 += factors[int.Parse(digit)].ToString();
                }

                // The prefix is added only when the result has nine digits, which happens when the
                // store entry had two digits. A one-digit entry gives eight digits, and the code
                // comes back unmasked.
                return digit0.Length == 9 ? perfix + digit0 : cardCode;
            }
            catch (Exception)
            {
                return cardCode;
            }
        }

        /// <summary>
        /// Reorders the nine characters by the 1-based positions in order and puts perfix in front;
        /// any other length comes back unchanged. Example: "123456789" becomes perfix +
        /// "957218364".
        /// </summary>
        public static string MaskCardCodeSimple(string cardCode, string perfix)
        {
            try
            {
                if (string.IsNullOrEmpty(cardCode) || cardCode.Length != 9)
                    return cardCode;

                int[] order = { 9, 5, 7, 2, 1, 8, 3, 6, 4 };
                string digit0 = "";
                for (int i = 0; i < order.Length; ++i)
                {
                    digit0 += cardCode[order[i] - 1];
                }

                return digit0.Length == 9 ? perfix + digit0 : cardCode;
            }
            catch (Exception)
            {
                return cardCode;
            }
        }

        /// <summary>
        /// Extension that joins the messages of the exception and each inner exception, one per
        /// line, each starting with "&gt;&gt; ". Example: outer "A" with inner "B" gives "&gt;&gt;
        /// A\n&gt;&gt; B".
        /// </summary>
        public static string GetFullMessage(this Exception exception)
        {
            string message = ">> " + exception.Message;
            for (exception = exception.InnerException; exception != null; exception = exception.InnerException)
            {
                message += "\n>> " + exception.Message;
            }
            return message;
        }
    }
}
