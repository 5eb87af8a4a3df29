using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace DuplicateFinder.Extension
{
    //Setting the Header Sizes as per Window Size
    [ValueConversion(typeof(object[]), typeof(TabControl))]
    public class TabSizeConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] must be the TabControl and values[2] this tab's header text. Width = header
        /// length x (ActualWidth / total header characters). Example: width 300 with headers
        /// "Files" and "Music" gives 10 characters, so "Files" gets 5 x 30 = 150 and 149 is
        /// returned.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture)
        {
            TabControl tc = values[0] as TabControl;//TabControl Name
            string tabHeaders = "";
            for (int i = 0; i < tc.Items.Count; i++)
            {
                // The header is taken from each item's ToString text, between "Header:" and a
                // trailing " Content:".
                int start = tc.Items[i].ToString().IndexOf("Header:") + "Header:".Length;
                string temp = tc.Items[i].ToString().Substring(start); //Header part
                temp = temp.Substring(0, temp.Length - " Content:".Length); //Removing Content part from the Header

                tabHeaders += temp; //Adding each header text
            }
            
            //Sizing as per header text length
            double result = (values[2].ToString().Length * (tc.ActualWidth / tabHeaders.Length));
            // Results of 1 or less become 0; larger results lose 1.
            return result <= 1 ? 0 : result - 1;
            
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
