/*
 * Splits a query such as "-h localhost -s Srv" into Param objects, one per dash-prefixed option,
 * pairing the lowercased option name with the trimmed text after it.
 */
using System;
using System.Text.RegularExpressions;

namespace jsonopc
{
    internal class Input
    {
        private string _command;
        private Param[] _params;

        private Param[] ParseQuery(string query)
        {
            // A dash at the start or after whitespace and before a letter splits "-h x -s y" into
            // "", "h x", "s y"; the leading empty piece is why data is one shorter.
            var array = Regex.Split(query, @"(?:^|\s)-(?=[a-zA-Z])");
            var data = new Param[array.Length-1];
            var j = 0;

            foreach(string pair in array)
            {
                if (pair != String.Empty)
                {
                    // The option name ends at the first space, so a piece without one makes
                    // IndexOf return -1 and Substring throw.
                    var opt = pair.Substring(0, pair.IndexOf(' ')).ToLower();
                    var val = pair.Substring(opt.Length).Trim();
                    data[j] = new Param(opt, val);
                    j++;
                }
            }

            return data;
        }

        public Input(string command, string query)
        {
            _command = command;
            _params = ParseQuery(query);
        }

        public string Command { get { return _command; } }
        public Param[] Params { get { return _params; } }
    }
}
