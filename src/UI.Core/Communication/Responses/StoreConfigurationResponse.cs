/*
 * Reads the numeric status from a store-configuration reply as one entry with key 0.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Configurator.Shared.Functional;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses
{
    public static class StoreConfigurationResponse
    {
        private const string ResponseRegexString = @"(?<open>(<\w+>)):(?<value>(\d+))";
        public static Maybe<List<ResponseValue>> GetResponseValues(Response responseBase)
        {
            var responseRegex = new Regex(ResponseRegexString, RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            var responseMatch = responseRegex.Match(responseBase.Text);
            // Unlike SetParametersResponse, a reply without a "<tag>:digits" pattern returns null
            // instead of an empty list.
            if (!responseMatch.Success) return null;

            var list = new List<ResponseValue>();

            var value = responseMatch.Groups["value"].Value;

            list.Add(new ResponseValue(0, value));
            return list;
        }
    }
}
