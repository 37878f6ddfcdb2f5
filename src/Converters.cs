using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace PelnoVo
{
    /// <summary>
    /// A manifest's Stops to their count.
    /// </summary>
    public class StopsCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ICollection)?.Count ?? 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A stop's DriverConfirmed to whether Accept and Decline show: until it is Accepted or Declined.
    /// </summary>
    public class ConfirmedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !("Accepted".Equals(value) || "Declined".Equals(value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
