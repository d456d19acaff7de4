/*
 * Turns text of the form year/month/day hour:minute:second into a DateTime, giving
 * DateTime.MinValue instead of throwing when the text does not fit.
 */
using System;
using System.Windows.Forms;

namespace FootageVideoConverter
{
    class Tools
    {
        public static DateTime DateTimeParse(string str)
        {
            // Splitting on slash, space and colon gives six parts in the order year, month, day,
            // hour, minute, second; parts after the sixth are ignored.
            string[] str_array = str.Split(new Char[] { '/', ' ', ':' });
            // Fewer than six parts returns MinValue before any parsing.
            if (str_array.Length < 6)
                return DateTime.MinValue;
            try
            {
                int year = Int32.Parse(str_array[0]);
                int month = Int32.Parse(str_array[1]);
                int day = Int32.Parse(str_array[2]);
                
                int hour = Int32.Parse(str_array[3]);
                int minute = Int32.Parse(str_array[4]);
                int second = Int32.Parse(str_array[5]);
           
                return new DateTime(year, month, day, hour, minute, second);
            }
            catch (Exception)
            {
                // A doubled separator gives an empty part that Int32.Parse rejects; that and
                // out-of-range values such as day 32 both end here.
                return DateTime.MinValue;
            }
        }
    }
}
