using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace TournamentAssistant.App.Controls
{
    /// <summary>
    /// An Image whose picture is given as Base64 text (a plain Base64 string or a data URI), as
    /// the report headers and the signature footer write it. Empty or unreadable text shows
    /// nothing.
    /// </summary>
    public class ImageEx : Image
    {
        public static readonly DependencyProperty Base64Property = DependencyProperty.Register(
            nameof(Base64), typeof(string), typeof(ImageEx), new PropertyMetadata(null, OnBase64Changed));

        public string Base64
        {
            get => (string)GetValue(Base64Property);
            set => SetValue(Base64Property, value);
        }

        private static void OnBase64Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageEx)d).Source = Decode(e.NewValue as string);
        }

        private static BitmapImage Decode(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // A data URI carries its Base64 part after the first comma.
            var comma = text.IndexOf(',');

            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(Convert.FromBase64String(comma >= 0 ? text.Substring(comma + 1) : text));
                image.EndInit();
                image.Freeze();

                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
