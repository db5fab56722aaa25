/*
 * Parses a delimited list of key=value pairs into Fact objects, then rewrites them in a second
 * pass. A key marked with *0 absorbs the values of the following keys that share its prefix. A key
 * ending in * has a charset'language' prefix split off its value and is flagged, and a last pass
 * percent-decodes each flagged value with its charset. ParseFacts is the ';' entry point, and
 * ContainsKey and GetValueByKey then look keys up ignoring case, taking the first match.
 */
using System;
using Core;

namespace Ibe200.Database {
    internal class Fact {
        private string _key = "";
        private string _value = "";

        /// <summary>
        /// Parser states: 0 reads a key up to '=', 1 reads a value up to an unquoted delimiter.
        /// </summary>
        private const int StateKey = 0;
        private const int StateValue = 1;
        private string _charset;
        private string _language;
        private bool _isEncoded;

        /// <summary>
        /// Returns chars[start..end). Trim first skips whitespace at both ends, then stripQuotes
        /// drops one leading and one trailing double quote independently, so "abc" and "abc both
        /// give abc.
        /// </summary>
        private static string Extract(char[] chars, int start, int end, bool trim, bool stripQuotes) {
            if (trim) {
                for (; start < chars.Length && char.IsWhiteSpace(chars[start]); start++) {
                }
                for (; end > start && char.IsWhiteSpace(chars[end - 1]); end--) {
                }
            }
            if (stripQuotes) {
                if (start < end && chars[start] == '"') {
                    start++;
                }
                if (start < end && chars[end - 1] == '"') {
                    end--;
                }
            }
            return new string(chars, start, end - start);
        }

        public static ObjectList ParseFacts(string text) {
            return ParseDelimitedPairs(text, ';');
        }

        /// <summary>
        /// Each '%' takes the next two bytes as a hex pair and appends the decoded byte; other
        /// bytes go in as they are, and the buffer turns the bytes into text in the given charset,
        /// so %C3%A9 with UTF-8 yields é.
        /// </summary>
        private static string DecodeValue(string text, string charset, string language)
        {
            byte[] bytes = StringUtil.GetBytes(text);
            ByteBuffer buffer = new ByteBuffer();
            buffer.SetEncoding(charset);
            int pos = 0;
            while (pos < bytes.Length) {
                byte current = bytes[pos++];
                if (current == '%') {
                    current = Base64Encoder.DecodeHex(bytes, pos);
                    pos += 2;
                }
                buffer.Append(current);
            }
            return buffer.GetString();
        }

        public static ObjectList ParseDelimitedPairs(string text, char delimiter) {
            ObjectList facts = new ObjectList();
            int state = 0, start = 0, pos = 0;
            string
                key = "",
                value = "";
            bool inQuotes = false;
            
            if (text != null && text.Length > 0) {
                char[] chars = text.ToCharArray();
                for (start = pos = 0; pos < chars.Length; pos++) {
                    switch (state) {
                        case 0:
                            // In the key state a ';' restarts the key, so a token with no '='
                            // before the next ';' is dropped; this test is for ';' whatever the
                            // delimiter.
                            if (chars[pos] == ';') {
                                start = pos + 1;
                                break;
                            }
                            if (chars[pos] != '=') {
                                break;
                            }
                            key = Extract(chars, start, pos, true, false);
                            start = pos + 1;
                            state = 1;
                            break;
                        case 1:
                            // Quotes only toggle a flag, so a delimiter inside "..." stays part of
                            // the value; Extract removes the quotes afterwards.
                            if (chars[pos] == '"') {
                                inQuotes = !inQuotes;
                            }
                            else if (chars[pos] == delimiter && !inQuotes) {
                                value = Extract(chars, start, pos, true, true);
                                facts.AddItem(new Fact(key, value));
                                start = pos + 1;
                                state = 0;
                            }
                            break;
                    }
                }
                
                // The last value has no closing delimiter, and pos equals chars.Length here; a=1;
                // b="x;y" yields a=1 and b=x;y.
                if (state == StateValue) {
                    value = Extract(chars, start, pos, true, true);
                    facts.AddItem(new Fact(key, value));
                }
            }

            string prefix = "", charset = "", language = "";
            Fact continued = null;
            for (int i = 0; i < facts.Size(); i++) {
                Fact fact = (Fact)facts.Get(i);
                key = fact.GetKey();
                value = fact.GetValue();
                // For key title*0* marker is 5, the prefix kept is title* and the key becomes
                // title; only marker > 0 opens a group, so a key starting with *0 does not.
                int marker = key.IndexOf("*0", StringComparison.Ordinal);
                if (marker > 0) {
                    prefix = StringUtil.Substring(key, 0, marker + 1);
                    continued = fact;
                    fact.SetKey(StringUtil.Substring(key, 0, marker));
                }
                // A trailing * marks an encoded value; a group head was already cut at the marker,
                // so only other keys lose the *. The charset must be non-empty (firstQuote > 0),
                // so utf-8'en'%41 splits but ''%41 keeps its quotes.
                if (key.EndsWith("*", StringComparison.Ordinal)) {
                    if (marker < 0) {
                        fact.SetKey(StringUtil.Substring(key, 0, key.Length - 1));
                    }
                    int firstQuote = value.IndexOf('\'', 0),
                        secondQuote = value.IndexOf('\'', firstQuote + 1);
                    if (firstQuote > 0 && secondQuote > firstQuote) {
                        charset = StringUtil.Substring(value, 0, firstQuote);
                        language = StringUtil.Substring(value, firstQuote + 1, secondQuote);
                        value = StringUtil.Substring(value, secondQuote + 1);
                        fact._charset = charset;
                        fact._language = language;
                    }
                    fact._isEncoded = true;
                    fact.SetValue(value);
                }
                // The group head itself and every fact outside a group skip the merge step.
                if (continued == null || marker >= 0) {
                    continue;
                }
                // A following key such as title*1* is appended to the head and removed; any other
                // key ends the group.
                if (key.StartsWith(prefix, StringComparison.Ordinal)) {
                    continued.SetValue(continued.GetValue() + value);
                    facts.RemoveAt(i);
                } else {
                    continued = null;
                    prefix = "";
                }
                // Runs on both branches: after a removal it revisits index i, which now holds the
                // next fact, and after a group ends it re-examines the current fact with no group
                // open.
                i--;
            }
            
            // Decoding follows merging so the joined value of a group is decoded once, as a whole,
            // with the head's charset.
            for (int i = 0; i < facts.Size(); i++) {
                Fact fact = (Fact)facts.Get(i);
                if (fact._isEncoded) {
                    fact.Decode();
                }
            }
            
            return facts;
        }

        public static bool ContainsKey(ObjectList facts, string key) {
            for (int i = 0; i < facts.Size(); i++) {
                if (((Fact)facts.Get(i)).KeyMatches(key)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns "" both for a missing key and an empty value; ContainsKey tells them apart.
        /// </summary>
        public static string GetValueByKey(ObjectList facts, string key) {
            for (int i = 0; i < facts.Size(); i++) {
                Fact fact = (Fact)facts.Get(i);
                if (fact.KeyMatches(key)) {
                    return fact.GetValue();
                }
            }
            return "";
        }

        public Fact(string key, string value) {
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

        public bool KeyMatches(string key) {
            return StringUtil.EqualsIgnoreCase(key, _key);
        }

        public override string ToString() {
            return _key + "=\"" + _value + "\"";
        }

        private void Decode() {
            if (!_isEncoded) {
                return;
            }
            _value = DecodeValue(_value, _charset, _language);
        }
    }
}
