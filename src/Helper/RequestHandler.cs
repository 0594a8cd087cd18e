/*
 * Splits a character stream into messages framed as "[length=N]" plus N characters, where N counts
 * characters after decoding. An incomplete frame or unmatched text stays in temp and is put in
 * front of the next input, so each stream needs its own instance, fed in order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TaldeVia.Helper
{
    public class RequestHandler
    {
        /// <summary>
        /// Text left over from earlier calls, header included.
        /// </summary>
        string temp = string.Empty;

        public string[] GetActualString(string input)
        {
            return GetActualString(input, null);
        }

        public string[] GetActualString(string input, List<string> outputList)
        {
            if (outputList == null)
            {
                outputList = new List<string>();
            }

            //previous data may have some left over chars
            if (!string.IsNullOrEmpty(temp))
            {
                input = temp + input;
            }
            string pattern = "(?<=^\\[length=)(\\d+)(?=\\])";
            string output;

            if (Regex.IsMatch(input, pattern))
            {
                int num = Convert.ToInt32(Regex.Match(input, pattern).Groups[0].Value);
                int endOfLenPattern = input.IndexOf(']') + 1;
                output = input.Substring(endOfLenPattern);
                if (output.Length == num)
                {
                    outputList.Add(output);
                    temp = "";
                }
                else if (output.Length < num)
                {
                    temp = input;
                }

                // Example: "[length=3]abc[length=2]x" gives num 3 and output "abc[length=2]x".
                // "abc" is added, and the recursive call on "[length=2]x" keeps that text in temp
                // because only one of its two characters has arrived.
                if (output.Length > num)
                {
                    output = output.Substring(0, num);
                    outputList.Add(output);
                    temp = "";

                    input = input.Substring(endOfLenPattern + num);
                    GetActualString(input, outputList);
                }
            }
            else
            {
                temp = input;
            }

            return outputList.ToArray();
        }
    }
}
