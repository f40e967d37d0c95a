/*
 * Holds one option name and its value, built by Input and read by Program's command handlers.
 */
namespace jsonopc
{
    internal class Param
    {
        private string _option;
        private string _value;

        public Param(string option, string value)
        {
            _option = option;
            _value = value;
        }

        public string Option { get { return _option; } }
        public string Value { get { return _value; } }
    }
}
