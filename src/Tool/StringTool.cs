/*
 * Small string helpers for counts, capitalised names and lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PublishingManager5.Tool
{
    public static class StringTool
    {
        /// <summary>
        /// A space always comes before the suffix, even an empty one. For message "file", 1 gives
        /// "1 file ", 0 gives "No files ", 3 gives "3 files ", and negative numbers keep the
        /// singular, e.g. "-2 file ".
        /// </summary>
        public static string PuralString(this int number, string message, string suffix = "")
        {
            if (number == 1)
                return number + " " + message + " " + suffix;
            else if (number == 0)
                return "No " + message + "s" + " " + suffix;
            else if (number > 0)
                return number + " " + message + "s " + suffix;
            else
                return number + " " + message + " " + suffix;

        }

        /// <summary>
        /// Inserts a space before each upper-case letter except the first character, so
        /// "ProcessMethod" becomes "Process Method" and "ABC" becomes "A B C".
        /// </summary>
        public static string SplitUpperCaseText(string text)
        {
            string result = "";
            foreach (char i in text)
            {
                if (Char.IsUpper(i) && result.Length > 0)
                    result += " " + i;
                else
                    result += i;
            }

            return result.Trim();
        }

        /// <summary>
        /// Splits the value's ToString the same way, so an enum value WorkerThread gives "Worker
        /// Thread".
        /// </summary>
        public static string SplitUpperCaseText<T>(T text) where T : struct
        {
            string result = "";
            foreach (char i in text.ToString())
            {
                if (Char.IsUpper(i) && result.Length > 0)
                    result += " " + i;
                else
                    result += i;
            }

            return result.Trim();
        }


        /// <summary>
        /// Replaces each element in place; a null element throws.
        /// </summary>
        public static void ListTrimAll(List<string> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = list[i].Trim();
            }
        }
        /// <summary>
        /// Joins elements with the symbol and a space, trims the trailing ones and wraps the
        /// result. "a" and "b" with ',', '[' and ']' give "[a, b]", and an empty list gives "[]".
        /// The trim also strips any trailing symbol or space from the last element.
        /// </summary>
        public static string ListToString(List<string> elements, char symbol, char beginSymbol, char endSymbol)
        {
            StringBuilder groups = new StringBuilder();
            foreach (String element in elements)
            {
                groups.Append(element);
                groups.Append(symbol);
                groups.Append(' ');
            }
            String groupsText = groups.ToString();
            groupsText = groupsText.TrimEnd(symbol, ' ');
            groupsText = beginSymbol + groupsText + endSymbol;
            return groupsText;

        }

    }
}
