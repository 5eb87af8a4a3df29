/*
 * Holds three one-way converters that turn values into visibility decisions. Each ConvertBack
 * throws, so the bindings that use them must not write back.
 */
using System;
using System.Windows.Data;
using DuplicateFinder.Core;
using System.IO;
using System.Windows;

namespace DuplicateFinder.Extension
{
    //Music Search Converter
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class MusicSearchConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a boxed bool; unboxing null or another type throws. False gives
        /// Visible, and true gives Collapsed, which takes no layout space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool)value == false)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }


    }

    //iTunes Search Converter
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class iTunesSearchConverter : IValueConverter
    {
        /// <summary>
        /// Ignores the bound value and checks the file system on every evaluation. It returns a
        /// boxed bool that is true only if a file exists at the path Functions.GetItunesLibPath
        /// returns. A file created later is picked up only when the binding updates again.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (File.Exists(Functions.GetItunesLibPath()))
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }


    }
    
    //File Search Converter
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class FileSearchConverter : IValueConverter
    {
        /// <summary>
        /// The value must not be null. Only an exact, case-sensitive match of "File Search" gives
        /// Visible. Anything else gives Hidden, which still reserves the element's layout space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ("File Search" == value.ToString())
                return Visibility.Visible;
            else
                return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }


    }
}
