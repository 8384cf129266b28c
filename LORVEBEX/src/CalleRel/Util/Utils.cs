/*
 * Holds two small WPF helpers that share no state. One is a binding converter that formats a bound
 * value with an optional format string. The other is a polar-to-cartesian function whose angle 0
 * points straight up on screen.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalleRel.Util
{
    [ValueConversion(typeof(object), typeof(string))]
    public class FormattingConverter : IValueConverter
    {
        /// <summary>
        /// When the binding's ConverterParameter is a string, it is used as a composite format with
        /// the value as {0} under the binding culture. For example, "{0:N2} MB" with 3.5 gives
        /// "3.50 MB". With no string parameter the value's ToString() is used, so a null value
        /// throws here.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (parameter is string)
                return string.Format(culture, (string)parameter, value);
            else
                return value.ToString();
        }

        /// <summary>
        /// Bindings using this converter must be one-way, since converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    public static class Utils
    {
        /// <summary>
        /// Helper function to compute the offset of a radial point.
        /// </summary>
        /// <param name="angle">Angle to rotate the point by.</param>
        /// <param name="radius">Distance of point from origin.</param>
        /// <returns>Cartesian point computed relative to the origin.</returns>
        public static Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // convert to radians
            double angleInRadians = (angle - 90) * (Math.PI / 180);

            // Subtracting 90 degrees moves angle 0 to (0, -radius), which is up in WPF's y-down
            // space, and angles then turn clockwise. For example, angle 90 with radius 10 gives
            // (10, 0), and angle 180 gives (0, 10).
            double x = (radius * Math.Cos(angleInRadians));
            double y = (radius * Math.Sin(angleInRadians));
            return new Point(x, y);
        }
    }
}
