/*
 * Loads a remote image into an ImageView off the UI thread and delivers the result back on it.
 * LoadImage picks the target size, GetSizedUrl writes that size into upload addresses, and a
 * background task fetches the bytes through the shared client or the shared cache. The task then
 * decodes them, optionally rounds the corners with RoundedTransformation, and posts the bitmap and
 * callbacks to the activity's UI thread. The client and cache are static, so every view loaded
 * through this class shares them.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Unified.Droid.Utils;

namespace Unified.Droid.Extensions
{
    public static class ImageViewExtension
    {
        /// <summary>
        /// One client serves every load. A request that takes longer than 30 seconds throws, and
        /// that is logged like any other failure, which leaves the placeholder in place.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Holds the raw downloaded bytes, keyed by the final sized address, so one image at two
        /// sizes is stored twice. This class only ever adds entries. A concurrent dictionary is
        /// used because loads run on thread-pool threads.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte[]> Cache = new ConcurrentDictionary<string, byte[]>();

        /// <summary>
        /// Rounded corners (radius in pixels) applied to the downloaded image.
        /// </summary>
        public class RoundedTransformation
        {
            private const double Radius = 30;

            public Bitmap Transform(Bitmap source)
            {
                int width = source.Width;
                int height = source.Height;
                // The radius is capped at half the shorter side so that opposite corners never
                // overlap: a 40x40 bitmap gets radius 20, while a 200x100 one keeps 30.
                double radius = Math.Min(Radius, Math.Min(width, height) / 2.0);

                Bitmap result = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // dx and dy are the distances from the pixel centre (hence the 0.5) to the
                        // corner circle's centre, and are zero outside the corner bands. With
                        // radius 30, pixel (0,0) gives dx = dy = 29.5, and 1740.5 > 900, so that
                        // pixel becomes transparent.
                        double dx = x < radius ? radius - x - 0.5 : x >= width - radius ? x - (width - radius) + 0.5 : 0;
                        double dy = y < radius ? radius - y - 0.5 : y >= height - radius ? y - (height - radius) + 0.5 : 0;
                        bool outside = dx > 0 && dy > 0 && dx * dx + dy * dy > radius * radius;
                        result.SetPixel(x, y, outside ? Color.Transparent : new Color(source.GetPixel(x, y)));
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Downloads the image at the address into the ImageView. "size" is the Cloudinary transformation (c_fit, c_fill...)
        /// applied with the requested dimensions when the address is that of a Cloudinary image.
        /// </summary>
        public static void LoadImage(this ImageView imageView, Activity activity, string url, string size = null, bool cache = true,
            int? imageWidth = null, int? imageHeight = null, bool reduceSize = false, int? placeholderResourceID = null,
            EventHandler afterBinding = null, bool forceLoadingSuccessEventHandlerCall = true, bool isAnimated = false,
            EventHandler onLoadingSuccessCallback = null, int? maxHeight = null, int? maxWidth = null,
            RoundedTransformation transformation = null)
        {
            if (imageView == null || activity == null)
            {
                return;
            }

            if (placeholderResourceID.HasValue)
            {
                imageView.SetImageResource(placeholderResourceID.Value);
            }

            if (string.IsNullOrWhiteSpace(url))
            {
                if (forceLoadingSuccessEventHandlerCall)
                {
                    // With no address the placeholder stays, and if the call is forced the success
                    // callback runs at once on the calling thread.
                    onLoadingSuccessCallback?.Invoke(imageView, EventArgs.Empty);
                }
                return;
            }

            // reduceSize prefers the requested size over the maximum. With imageWidth 300 and
            // maxWidth 500 the result is 300; a null imageWidth gives 500; without reduceSize the
            // result is always maxWidth.
            int? width = reduceSize ? imageWidth ?? maxWidth : maxWidth;
            int? height = reduceSize ? imageHeight ?? maxHeight : maxHeight;
            string address = GetSizedUrl(url, size, width, height);

            Task.Run(async () =>
            {
                Bitmap bitmap = null;
                try
                {
                    byte[] data = null;
                    // With cache off, the cached copy is neither read nor written. Two concurrent
                    // loads of one address both download, and the later write wins.
                    if (!cache || !Cache.TryGetValue(address, out data))
                    {
                        data = await Client.GetByteArrayAsync(address);
                        if (cache)
                        {
                            Cache[address] = data;
                        }
                    }

                    bitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                    if (bitmap != null && transformation != null)
                    {
                        bitmap = transformation.Transform(bitmap);
                    }
                }
                catch (Exception exception)
                {
                    exception.LogException();
                }

                // This runs even after a failure, so forceLoadingSuccessEventHandlerCall still
                // reports completion; afterBinding runs only when a bitmap was set.
                activity.RunOnUiThread(() =>
                {
                    if (bitmap != null)
                    {
                        imageView.SetImageBitmap(bitmap);
                        afterBinding?.Invoke(imageView, EventArgs.Empty);
                    }

                    if (bitmap != null || forceLoadingSuccessEventHandlerCall)
                    {
                        onLoadingSuccessCallback?.Invoke(imageView, EventArgs.Empty);
                    }
                });
            });
        }

        private static string GetSizedUrl(string url, string size, int? width, int? height)
        {
            const string upload = "/image/upload/";
            int index = url.IndexOf(upload, StringComparison.Ordinal);
            if (string.IsNullOrWhiteSpace(size) || index < 0)
            {
                return url;
            }

            string transformation = size + (width.HasValue ? ",w_" + width.Value : "") + (height.HasValue ? ",h_" + height.Value : "");
            // The transformation goes right after the upload segment: c_fit with width 200 and no
            // height turns x/image/upload/y.jpg into x/image/upload/c_fit,w_200/y.jpg.
            return url.Substring(0, index + upload.Length) + transformation + "/" + url.Substring(index + upload.Length);
        }
    }
}
