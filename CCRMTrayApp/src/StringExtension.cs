/*
 * String helpers for tagged name=value strings, for matching against lists of masks or keywords,
 * and for tidying spaces and capitals. All tag lookups ignore case and match the first place where
 * "name=" occurs, including inside a longer tag name.
 */
using System;
using System.Collections.Generic;




namespace CCRMTrayApp
{
    public static class StringExtension
    {

        /// <summary>
        /// Tags here end at ';', and the separator is removed with the tag. For example, "a=1;b=2;"
        /// with tag "a" gives p=0 and end=3, so four characters are removed, leaving "b=2;". When
        /// there is no ';', the rest of the string is removed.
        /// </summary>
        public static string RemoveTag(this string str, string Tag)
        {
            string ret = str;

            int p = str.ToLower().IndexOf(Tag.ToLower() + "=");

            if (p != -1)
            {
                int end = str.IndexOf(";", p + 1);
                if (end == -1) end = str.Length - 1;

                ret = str.Remove(p, end - p + 1);
            }


            return ret;
        }


        /// <summary>
        /// Values here end at '&amp;'. For example, "x=1&amp;y=2" with tag "y" finds p=4, moves to
        /// 6, finds no '&amp;' so end=7, and returns "2". A missing tag returns an empty string.
        /// </summary>
        public static string GetTag(this string str, string Tag)
        {

            int p = str.ToLower().IndexOf(Tag.ToLower() + "=");

            if (p != -1)
            {
                p = p + Tag.Length + 1;
                int end = str.IndexOf("&", p);
                if (end == -1) end = str.Length;

                return str.Substring(p, end - p);
            }


            return "";
        }

        /// <summary>
        /// Only replaces an existing tag, writing the name with the casing passed in. If the tag is
        /// absent, the string comes back unchanged.
        /// </summary>
        public static string SetTag(this string str, string Tag, string Value)
        {

            string ret = str;

            int p = str.ToLower().IndexOf(Tag.ToLower() + "=");

            if (p != -1)
            {
                int end = str.IndexOf("&", p + 1);
                if (end == -1) end = str.Length;

                ret = str.Remove(p, end - p).Insert(p, Tag + "=" + Value);
            }


            return ret;
        }



        public static string CapitalizeFirst(this string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                // uppercase the first character
                if (str.Length > 1)
                {
                    return str.Substring(0, 1).ToUpperInvariant() + str.Substring(1);
                }

                return str.Substring(0, 1).ToUpperInvariant();
            }

            return str;
        }

        /// <summary>
        /// Replaces only the first occurrence of each mask. Masks are applied in order, so later
        /// masks also see text inserted by earlier replacements.
        /// </summary>
        public static string ReplaceAny(this string str, string[] Masks, string Replace, StringComparison Comparison = StringComparison.OrdinalIgnoreCase)
        {
            string ret = str;

			foreach (string mask in Masks)
			{
                int p = ret.IndexOf(mask, Comparison);
                if (p != -1)
                { 
                    ret = ret.Remove(p, mask.Length).Insert(p, Replace);
                }
            }
            return ret;
		}

        public static bool ContainsAny(this string str, StringComparison Comparison = StringComparison.OrdinalIgnoreCase, params string[] Masks)
        {
			foreach (string mask in Masks)
			{
				if (str.IndexOf(mask, Comparison) != -1)
                {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Needs a whole-string match that ignores case, unlike ContainsAny, which looks for
		/// substrings.
		/// </summary>
		public static bool HasAnyKeyword(this string str, params string[] Keywords)
		{
			foreach (string keyword in Keywords)
			{
				if (string.Compare(str, keyword, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Collapses runs of space characters into one and trims both ends. Tabs inside the text
		/// are left as they are.
		/// </summary>
		public static string TrimAll(this string str)
        {

            string ret = str.TrimEnd().TrimStart().Replace("    ", " ").Replace("  ", " ");

            while (ret.IndexOf("  ") > -1)
            {
                ret = ret.Replace("  ", " ");
            }



            return ret;
        }

    }
}
