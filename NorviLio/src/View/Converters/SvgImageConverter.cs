using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using NorviLio.Logging;
using Svg;
using Utils;

namespace NorviLio.View.Converters
{
    /// <summary>
    /// The image dialog's SVG file (MainViewModel.SvgImagePath) drawn to a bitmap by the Svg package. No
    /// path gives no image; so does a file that can't be drawn, as a bitmap that fails to load shows none.
    /// </summary>
    public class SvgImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value as string))
            {
                return null;
            }
            try
            {
                using (System.Drawing.Bitmap bitmap = SvgDocument.Open((string)value).Draw())
                {
                    MemoryStream stream = new MemoryStream();
                    bitmap.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevel.ERROR, LogAppService.serviceException("SvgImageConverter " + value), ex);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
