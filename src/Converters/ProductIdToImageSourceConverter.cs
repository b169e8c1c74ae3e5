/*
 * Turns a bound id plus a converter parameter into an ImageSource, or null when the value is null.
 * The cache key and the file name both join the id and the parameter, so the parameter must be
 * non-null whenever the value is. Cached base64 text is decoded into a new MemoryStream each time
 * the source opens a stream; otherwise the image is fetched by URI.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace FollowerMonitor.Converters
{
    public class ProductIdToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Convert a string value into an image source.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource returnValue = null;

            if (value != null)
            {
                // Check if image is cached
                if (Application.Current.Properties.ContainsKey(value.ToString() + parameter.ToString()))
                {
                    var base64String = Application.Current.Properties[value.ToString() + parameter.ToString()].ToString();

                    returnValue = ImageSource.FromStream(() =>
                    {
                        byte[] imageAsBytes = System.Convert.FromBase64String(base64String);
                        return new MemoryStream(imageAsBytes);
                    });
                }
                else
                {
                    // For id p1 and parameter _s this gives ImageBaseUrl +
                    // "p1%2Fp1_s.png?alt=media", where %2F is an encoded slash.
                    returnValue = ImageSource.FromUri(new Uri(
                        Constants.ImageBaseUrl + value.ToString() + "%2F" + value.ToString() + parameter.ToString() + ".png?alt=media"));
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
