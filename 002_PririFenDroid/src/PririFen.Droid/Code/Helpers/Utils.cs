/*
 * Shared Android UI helpers: lazily cached theme colours and fonts read from the current
 * activity's resources, and TextView extensions for strikethrough and for a small '#tag#' markup
 * language that is turned into spans. It also holds a routine that renders a view to a PNG and
 * returns a shareable content Uri. The colour and font getters cache a value only once resources
 * are available, so calls made before any activity exists get a fallback and retry later.
 * SetSpannableStringFromText strips tags from the text while recording ranges, then applies all
 * spans to the final string in one pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using Unified.Droid.Utils;
using UnifiedAndroidUtils.Extensions;

namespace PririFen.Droid.Code
{
    public static class Utils
    {
        /// <summary>
        /// Backing cache for GrayColor, where null means not loaded yet; each colour property below
        /// uses its own field in the same way.
        /// </summary>
        private static Color? _GrayColor { get; set; }

        public static Color GrayColor
        {
            get
            {
                if (_GrayColor != null)
                {
                    return _GrayColor.Value;
                }
                // Without resources the getter returns white and leaves the cache empty, so a
                // later call can still load the real colour. Once cached, the value stays in the
                // static field and is never read again from resources.
                if (Activity.CurrentActivity?.Resources == null)
                {
                    return Color.White;
                }
                _GrayColor = new Color(ResourcesCompat.GetColor(Activity.CurrentActivity.Resources, Resource.Color.Gray, null));
                return _GrayColor.Value;
            }
        }

        private static Color? _LightGrayColor { get; set; }

        public static Color LightGrayColor
        {
            get
            {
                if (_LightGrayColor != null)
                {
                    return _LightGrayColor.Value;
                }
                if (Activity.CurrentActivity?.Resources == null)
                {
                    return Color.White;
                }
                _LightGrayColor = new Color(ResourcesCompat.GetColor(Activity.CurrentActivity.Resources, Resource.Color.LightGray, null));
                return _LightGrayColor.Value;
            }
        }

        private static Color? _YellowColor { get; set; }

        public static Color YellowColor
        {
            get
            {
                if (_YellowColor != null)
                {
                    return _YellowColor.Value;
                }
                if (Activity.CurrentActivity?.Resources == null)
                {
                    return Color.White;
                }
                _YellowColor = new Color(ResourcesCompat.GetColor(Activity.CurrentActivity.Resources, Resource.Color.Yellow, null));
                return _YellowColor.Value;
            }
        }

        private static Color? _PurpleColor { get; set; }

        public static Color PurpleColor
        {
            get
            {
                if (_PurpleColor != null)
                {
                    return _PurpleColor.Value;
                }
                if (Activity.CurrentActivity?.Resources == null)
                {
                    return Color.White;
                }
                _PurpleColor = new Color(ResourcesCompat.GetColor(Activity.CurrentActivity.Resources, Resource.Color.Purple, null));
                return _PurpleColor.Value;
            }
        }

        private static Color? _LightPurpleColor { get; set; }

        public static Color LightPurpleColor
        {
            get
            {
                if (_LightPurpleColor != null)
                {
                    return _LightPurpleColor.Value;
                }
                if (Activity.CurrentActivity?.Resources == null)
                {
                    return Color.White;
                }
                _LightPurpleColor = new Color(ResourcesCompat.GetColor(Activity.CurrentActivity.Resources, Resource.Color.LightPurple, null));
                return _LightPurpleColor.Value;
            }
        }

        private static Color? _ExtraLightPurpleColor { get; set; }

        public static Color ExtraLightPurpleColor
        {
            get
            {
                if (_ExtraLightPurpleColor != null)
                {
                    return _ExtraLightPurpleColor.Value;
                }
                if (Activity.CurrentActivity?.Resources == null)
                {
                    return Color.White;
                }
                _ExtraLightPurpleColor = new Color(ResourcesCompat.GetColor(Activity.CurrentActivity.Resources, Resource.Color.ExtraLightPurple, null));
                return _ExtraLightPurpleColor.Value;
            }
        }

        private static Color? _WhiteColor { get; set; }

        public static Color WhiteColor
        {
            get
            {
                if (_WhiteColor != null)
                {
                    return _WhiteColor.Value;
                }
                if (Activity.CurrentActivity?.Resources == null)
                {
                    return Color.White;
                }
                _WhiteColor = new Color(ResourcesCompat.GetColor(Activity.CurrentActivity.Resources, Resource.Color.White, null));
                return _WhiteColor.Value;
            }
        }

        private static Color? _DisableImageGrayColor { get; set; }

        public static Color DisableImageGrayColor
        {
            get
            {
                if (_DisableImageGrayColor != null)
                {
                    return _DisableImageGrayColor.Value;
                }
                if (Activity.CurrentActivity?.Resources == null)
                {
                    return Color.White;
                }
                _DisableImageGrayColor = new Color(ResourcesCompat.GetColor(Activity.CurrentActivity.Resources, Resource.Color.DisableImageGray, null));
                return _DisableImageGrayColor.Value;
            }
        }

        private static Typeface _BoldFont { get; set; }

        public static Typeface BoldFont
        {
            get
            {
                if (_BoldFont != null)
                {
                    return _BoldFont;
                }

                // Returns null, not a fallback font, when there is no current activity, and does
                // not cache that null, so callers must cope with a null Typeface.
                if (Activity.CurrentActivity == null)
                {
                    return null;
                }

                _BoldFont = ResourcesCompat.GetFont(Activity.CurrentActivity, Resource.Font.font_bold);
                return _BoldFont;
            }
        }

        private static Typeface _LightFont { get; set; }

        public static Typeface LightFont
        {
            get
            {
                if (_LightFont != null)
                {
                    return _LightFont;
                }

                if (Activity.CurrentActivity == null)
                {
                    return null;
                }

                _LightFont = ResourcesCompat.GetFont(Activity.CurrentActivity, Resource.Font.font_light);
                return _LightFont;
            }
        }

        /// <summary>
        /// Null views are ignored; the flag is changed only when its state differs, and the other
        /// paint flags are left as they were.
        /// </summary>
        public static void SetStrikethrough(this TextView textView, bool enabled)
        {
            if (textView == null)
            {
                return;
            }

            if (enabled)
            {
                if ((textView.PaintFlags & PaintFlags.StrikeThruText) <= 0)
                {
                    textView.PaintFlags |= PaintFlags.StrikeThruText;
                }
            }
            else
            {
                if ((textView.PaintFlags & PaintFlags.StrikeThruText) > 0)
                {
                    textView.PaintFlags &= ~PaintFlags.StrikeThruText;
                }
            }
        }

        /// <summary>
        /// Markup is processed left to right: #strong#..#/strong# gives bold, #color N#..#/color#
        /// gives a colour, and #img#N#/img# gives an inline image whose id is the text between the
        /// tags. Combined tags such as #strong;color N#..#/strong# close with a tag named after
        /// their first field. Any other #...# token is deleted without a span. text must not be
        /// null, and a lone # without a partner stays in the output.
        /// </summary>
        public static void SetSpannableStringFromText(this TextView textView, string text)
        {
            List<KeyValuePair<Java.Lang.Object, System.Range>> spanList = new List<KeyValuePair<Java.Lang.Object, System.Range>>();
            // The lazy pattern matches the shortest #...# run, so each iteration sees exactly one
            // tag, and matching again from the start after every removal finds the leftmost
            // remaining tag.
            var match = Regex.Match(text, @"#.*?#");

            while (match.Success)
            {
                if (match.Value.Contains(";")) // TAG WITH MULTIPLE FORMATS
                {
                    // Example: in "a#strong;color N#b#/strong#c" the opening tag is at 1. Removing
                    // it gives "ab#/strong#c", where the closing tag is at 2. Removing that gives
                    // "abc", and both the bold and the colour span cover 1..2, i.e. "b". Each
                    // range is measured in the text as it stands right after its own pair of tags
                    // has been removed.
                    var tags = ParseMultiTag(textView.Context, match.Value, out string closingTag);
                    // Escaping makes the tag text match literally, and the count of 1 removes only
                    // its first occurrence, leaving identical tags further on for later
                    // iterations.
                    var regexupd = new Regex(Regex.Escape(match.Value));
                    int startIndex = text.IndexOf(match.Value);
                    text = regexupd.Replace(text, "", 1);

                    var regexendupd = new Regex(Regex.Escape(closingTag));
                    int endIndex = text.IndexOf(closingTag);
                    text = regexendupd.Replace(text, "", 1);

                    foreach (var tag in tags)
                    {
                        spanList.Add(new KeyValuePair<Java.Lang.Object, System.Range>(tag, startIndex..endIndex));
                    }
                }
                else if (match.Value.Contains("#strong")) // SINGLE BOLD TAG
                {
                    var regex = new Regex(Regex.Escape(match.Value));
                    var firstIndex = text.IndexOf(match.Value);
                    text = regex.Replace(text, "", 1);

                    var regex2 = new Regex(Regex.Escape("#/strong#"));
                    var secondIndex = text.IndexOf("#/strong#");
                    text = regex2.Replace(text, "", 1);
                    spanList.Add(new KeyValuePair<Java.Lang.Object, System.Range>(Utils.GetTypefaceSpan(ResourcesCompat.GetFont(textView.Context, Resource.Font.font_bold)), firstIndex..secondIndex));
                }
                else if (match.Value.Contains("#img")) // IMG TAG
                {
                    var regex = new Regex(Regex.Escape(match.Value));
                    var firstIndex = text.IndexOf(match.Value);
                    text = regex.Replace(text, "", 1);

                    var regex2 = new Regex(Regex.Escape("#/img#"));
                    var secondIndex = text.IndexOf("#/img#");
                    text = regex2.Replace(text, "", 1);
                    // The digits between the img tags stay in the text and the image span is laid
                    // over them: "x#img#5#/img#y" becomes "x5y" with range 1..2 and id 5. A
                    // non-numeric body makes int.Parse throw, and nothing here catches it.
                    int imgId = int.Parse(text.Substring(firstIndex, secondIndex - firstIndex));
                    spanList.Add(new KeyValuePair<Java.Lang.Object, System.Range>(new ImageSpanExtension(textView.Context, imgId, true), firstIndex..secondIndex));
                }
                else if (match.Value.Contains("#color")) // SINGLE COLOR TAG
                {
                    var regex = new Regex(Regex.Escape(match.Value));
                    var firstIndex = text.IndexOf(match.Value);
                    // For "#color N#" the second space-separated token is "N#", and the trailing #
                    // is cut before parsing. int.Parse reads signed decimal, so N is a packed ARGB
                    // integer written in decimal, not hex text, and opaque colours are negative
                    // numbers.
                    var color = match.Value.Split(" ")[1];
                    var hexColor = int.Parse(color.Substring(0, color.Length - 1));
                    text = regex.Replace(text, "", 1); // REMOVES START TAG

                    var regex2 = new Regex(Regex.Escape("#/color#"));
                    var secondIndex = text.IndexOf("#/color#");
                    text = regex2.Replace(text, "", 1);

                    spanList.Add(new KeyValuePair<Java.Lang.Object, System.Range>(new Android.Text.Style.ForegroundColorSpan(new Color(hexColor)), firstIndex..secondIndex));
                }
                else
                {
                    // Unknown tags and closing tags whose opening tag was not recognised reach
                    // this branch. Removing them keeps the loop moving, because a tag left in
                    // place would be matched again on every pass.
                    var regex = new Regex(Regex.Escape(match.Value));
                    text = regex.Replace(text, "", 1); // CLOSE TAG
                }
                match = Regex.Match(text, @"#.*?#");
            }

            var spannableString = new Android.Text.SpannableString(text);
            foreach (var span in spanList)
            {
                // Spans are applied only after all tags are gone, so the ranges line up with the
                // final string. ExclusiveExclusive keeps text inserted later at a span's edges
                // outside that span.
                spannableString.SetSpan(span.Key, span.Value.Start.Value, span.Value.End.Value, SpanTypes.ExclusiveExclusive);
            }

            textView.SetText(spannableString, TextView.BufferType.Spannable);
        }

        private static List<Java.Lang.Object> ParseMultiTag(Context context, string fullTag, out string closingTag)
        {
            List<Java.Lang.Object> allObjects = new List<Java.Lang.Object>();
            // All # characters are stripped before splitting on ';', so "#strong;color N#" yields
            // the fields "strong" and "color N".
            var split = fullTag.Replace("#", "").Replace("#", "").Split(";");

            closingTag = split[0];
            // The closing tag takes only the first field's name up to any space, so a combined tag
            // that starts with a colour closes with #/color#.
            if (closingTag.Contains(" "))
            {
                closingTag = closingTag.Substring(0, closingTag.IndexOf(" "));
            }
            closingTag = "#/" + closingTag + "#";


            foreach (var field in split)
            {
                if (field.Contains("strong"))
                {
                    allObjects.Add(GetTypefaceSpan(ResourcesCompat.GetFont(context, Resource.Font.font_bold)));
                }
                else if (field.Contains("color"))
                {
                    // Unlike the single colour tag, the field has no trailing # here, so the whole
                    // second token is parsed.
                    var color = field.Split(" ")[1];
                    var hexColor = int.Parse(color.Substring(0, color.Length));
                    allObjects.Add(new Android.Text.Style.ForegroundColorSpan(new Color(hexColor)));
                }
            }

            return allObjects;
        }

        public static TypefaceSpan GetTypefaceSpan(Typeface typeface)
        {
            // The TypefaceSpan constructor that takes a Typeface exists only from API 28 (P);
            // older devices get TypefaceSpanExtension instead.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                return new TypefaceSpan(typeface);
            }
            else
            {
                return new TypefaceSpanExtension(typeface);
            }
        }

        /// <summary>
        /// Renders the view at its current size into an ARGB_8888 bitmap and writes it as a PNG
        /// into a subfolder, named after the application, of the app-specific external Pictures
        /// folder. It returns a FileProvider content Uri for sharing, whose authority is the
        /// package name plus ".provider", so a matching provider must be declared for the app. Any
        /// failure, including a zero-sized view or a refused compression, returns null; thrown
        /// exceptions are logged first.
        /// </summary>
        public static Android.Net.Uri TakeScreenshot(Activity activity, Android.Views.View view, string fileName)
        {
            try
            {
                var picturesFolderDir = activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
                Java.IO.File dir = new Java.IO.File(picturesFolderDir, activity.GetString(Resource.String.ApplicationName));

                if (!dir.Exists())
                {
                    dir.Mkdir();
                }

                // An existing file with the same name is overwritten by File.Create.
                var filepath = $"{dir}/{fileName}.png";

                // CAPTURE
                Bitmap bmp = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
                Canvas canvas = new Canvas(bmp);
                view.Draw(canvas);

                // SAVE
                using (var filestream = File.Create(filepath))
                {
                    // PNG is lossless, so the quality argument of 100 has no effect.
                    var result = bmp.Compress(Bitmap.CompressFormat.Png, 100, filestream);
                    if (!result)
                    {
                        return null;
                    }
                }

                // SHARE
                Java.IO.File file = new Java.IO.File(filepath);
                return FileProvider.GetUriForFile(activity, activity.PackageName + ".provider", file);
            }
            catch (Exception ex)
            {
                LogUtils.LogDebug(ex.Message);
                return null;
            }
        }
    }
}
