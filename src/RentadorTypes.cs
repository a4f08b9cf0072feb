using System.Collections.Generic;

namespace Rentador.Types
{
    /// <summary>
    /// One item of an engine choice list: the key the engine stores and the text it shows.
    /// </summary>
    public class ChoiceItem
    {
        private string key;
        private string value;

        public ChoiceItem(string key, string value)
        {
            this.key = key;
            this.value = value;
        }

        public string Key
        {
            get { return key; }
        }

        public string Value
        {
            get { return value; }
        }
    }

    /// <summary>
    /// The items of a choice in the engine's order; DefaultKey is the key of the engine default.
    /// </summary>
    public class ChoiceItemList : List<ChoiceItem>
    {
        private string defaultKey;

        public string DefaultKey
        {
            get { return defaultKey; }
            set { defaultKey = value; }
        }

        /// <summary>
        /// A new instance on every read, so callers may fill it.
        /// </summary>
        public static ChoiceItemList Empty
        {
            get { return new ChoiceItemList(); }
        }
    }
}
