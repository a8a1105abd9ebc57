// Stand-in for Mono.Android (Android.Graphics.BitmapFactory): decodes PNG images (8 bits per channel, not interlaced:
// grey, RGB, palette, grey+alpha, RGBA). Other data gives null, as Android does for data it cannot decode.
using System;
using System.IO;
using System.IO.Compression;

namespace Android.Graphics
{
    public partial class BitmapFactory : Java.Lang.Object
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            try
            {
                // A range that does not fit in data throws ArgumentOutOfRangeException here, which
                // the filter below turns into null, whereas Android's DecodeByteArray throws
                // ArrayIndexOutOfBoundsException for such an offset or length.
                return DecodePng(new ReadOnlySpan<byte>(data, offset, length));
            }
            catch (Exception exception) when (exception is InvalidDataException || exception is IndexOutOfRangeException || exception is ArgumentException)
            {
                return null;
            }
        }

        static int BigEndian(ReadOnlySpan<byte> data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];

        static Bitmap DecodePng(ReadOnlySpan<byte> data)
        {
            ReadOnlySpan<byte> signature = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data.Length < 8 || !data.Slice(0, 8).SequenceEqual(signature))
                return null;
            int width = 0, height = 0, colorType = 0;
            byte[] palette = null, transparency = null;
            var compressed = new MemoryStream();
            for (var at = 8; at + 8 <= data.Length;)
            {
                var length = BigEndian(data, at);
                var type = System.Text.Encoding.ASCII.GetString(data.Slice(at + 4, 4));
                var body = data.Slice(at + 8, length);
                at += length + 12;
                if (type == "IHDR")
                {
                    width = BigEndian(body, 0);
                    height = BigEndian(body, 4);
                    colorType = body[9];
                    if (body[8] != 8 || body[12] != 0)
                        return null;
                }
                else if (type == "PLTE") palette = body.ToArray();
                else if (type == "tRNS") transparency = body.ToArray();
                else if (type == "IDAT") compressed.Write(body);
                else if (type == "IEND") break;
            }
            var channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || width <= 0 || height <= 0)
                return null;
            compressed.Position = 0;
            var raw = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionMode.Decompress))
                zlib.CopyTo(raw);
            var pixels = raw.ToArray();
            var stride = width * channels;
            var previous = new byte[stride];
            var line = new byte[stride];
            var bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            for (var y = 0; y < height; y++)
            {
                var start = y * (stride + 1);
                var filter = pixels[start];
                for (var i = 0; i < stride; i++)
                {
                    int left = i >= channels ? line[i - channels] : 0, up = previous[i], upLeft = i >= channels ? previous[i - channels] : 0;
                    int value = pixels[start + 1 + i];
                    value += filter switch
                    {
                        1 => left,
                        2 => up,
                        3 => (left + up) / 2,
                        4 => Paeth(left, up, upLeft),
                        _ => 0,
                    };
                    line[i] = (byte)value;
                }
                for (var x = 0; x < width; x++)
                {
                    var p = x * channels;
                    int a = 255, r, g, b;
                    switch (colorType)
                    {
                        case 0: r = g = b = line[p]; break;
                        case 2: r = line[p]; g = line[p + 1]; b = line[p + 2]; break;
                        case 3:
                            var index = line[p];
                            r = palette[index * 3]; g = palette[index * 3 + 1]; b = palette[index * 3 + 2];
                            if (transparency != null && index < transparency.Length)
                                a = transparency[index];
                            break;
                        case 4: r = g = b = line[p]; a = line[p + 1]; break;
                        default: r = line[p]; g = line[p + 1]; b = line[p + 2]; a = line[p + 3]; break;
                    }
                    bitmap.SetPixel(x, y, a << 24 | r << 16 | g << 8 | b);
                }
                (previous, line) = (line, previous);
            }
            return bitmap;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}
