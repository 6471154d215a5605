/*
 * Formats doubles with two decimals in the current culture, then drops trailing zeros and any
 * trailing separator, so 1.50 becomes "1.5" and 2.00 becomes "2". A null double yields null.
 */
using System;




namespace CCRMTrayApp
{
    public static class ExtensionMethod
    {

        public static string ToN2Shortened(this Double value)
        {
            return value.ToString("n2").TrimEnd(new char[] { '0' }).TrimEnd(new char[] { ',', '.' });
        }

        public static string ToN2Shortened(this Double? value)
        {
            if (value == null)
            {
                return null;
            }


            return value.Value.ToN2Shortened();
        }





    }
}
