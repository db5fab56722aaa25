/*
 * Mutable key/value string pair whose value can grow word by word, with a space between words.
 */
namespace Ibe200.Database {
    internal class KeyValueText : CloneableBase {
        public KeyValueText() : this("", "") {
        }

        private string _key = "";
        private string _value = "";

        public KeyValueText(string key, string value) {
            _key = key;
            _value = value;
        }

        public void SetKey(string key) {
            _key = key;
        }

        public string GetKey() {
            return _key;
        }

        public void SetValue(string value) {
            _value = value;
        }

        public string GetValue() {
            return _value;
        }

        public void AppendValue(string text) {
            if (_value.Length > 0) {
                _value += " ";
            }
            _value += text;
        }

        /// <summary>
        /// Unlike AppendValue, the space is added only when addSpace is true and the value is
        /// already non-empty, so an empty value never gains a leading space.
        /// </summary>
        public void AppendWord(string text, bool addSpace) {
            if (_value.Length > 0 & addSpace) {
                _value += " ";
            }
            _value += text;
        }

        /// <summary>
        /// Compares the whole key ignoring case; it does not test for a prefix.
        /// </summary>
        public bool KeyStartsWith(string key) {
            return StringUtil.EqualsIgnoreCase(key, _key);
        }
    }
}
