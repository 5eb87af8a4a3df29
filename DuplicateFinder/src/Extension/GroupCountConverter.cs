using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DuplicateFinder.Extension
{
    /// <summary>
    /// Converter for listing total duplicate files
    /// </summary>
    public class GroupCountConverter : IValueConverter
    {
        /// <summary>
        /// Set TotalFiles
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value shows the literal text "null", not an empty label.
            if (value == null)
                return "null";
            // The value must be a ReadOnlyObservableCollection<object>, such as a group's Items.
            // Any other type throws InvalidCastException.
            var count = ((ReadOnlyObservableCollection<object>)value).Count();
            return "Total Files: " + count.ToString();
        }


        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
