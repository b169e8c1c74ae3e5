/*
 * Turns a bound id into an ImageSource, returning null for a null value. A cached entry in
 * Application.Current.Properties under the id's string wins and its text is read as base64;
 * otherwise the image is fetched by URI. ConvertBack throws, so only one-way bindings work.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace FollowerMonitor.Converters
{
    public class PreviewProductIdToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Convert a string value into an image source for preview.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource returnValue = null;

            if (value != null)
            {
                // Check if image is cached
                if (Application.Current.Properties.ContainsKey(value.ToString()))
                {
                    var base64String = Application.Current.Properties[value.ToString()].ToString();

                    // Decoding runs inside the stream factory, so invalid base64 throws
                    // FormatException when the image loads, not during Convert.
                    returnValue = ImageSource.FromStream(() =>
                    {
                        byte[] imageAsBytes = System.Convert.FromBase64String(base64String);
                        return new MemoryStream(imageAsBytes);
                    });
                }
                else
                {
                    // For id abc the URI is Constants.PreviewImageBaseUrl + "abc.png?alt=media".
                    returnValue = ImageSource.FromUri(new Uri(
                        Constants.PreviewImageBaseUrl + value.ToString() + ".png?alt=media"));
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Not Implemented
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
