/*
 * Reads the numeric status from a set-parameters reply.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    public static class SetParametersResponse
    {
        /// <summary>
        /// Matches a tag, a colon and digits, e.g. "&lt;SETPARAM&gt;:0" captures "0"; only the
        /// first match is used.
        /// </summary>
        private const string ResponseRegexString = @"(?<open>(<\w+>)):(?<value>(\d+))";

        public static List<ResponseValue> GetResponseValues(Response responseBase)
        {
            var responseRegex = new Regex(ResponseRegexString, RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            var responseMatch = responseRegex.Match(responseBase.Text);
            var list = new List<ResponseValue>();
            // With no match the list is empty rather than null.
            if (!responseMatch.Success) return list;

            var value = responseMatch.Groups["value"].Value;

            // The single entry uses key 0.
            list.Add(new ResponseValue(0,value));
            return list;
        }
    }
}
