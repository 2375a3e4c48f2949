/*
 * Parses and rebuilds pipe-separated "key=value" messages, keeping the fields in a dictionary.
 * SetFields merges a message into the current fields, and a repeated key overwrites the earlier
 * value. ToString joins the fields back together with '|'. LastMessage keeps the last non-empty
 * text given to SetFields.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Core.BaseBroker
{
    public class MessageBuilder
    {
        /// <summary>Last raw message.</summary>
        public string LastMessage { get; private set; }
        Dictionary<string, string> Fields;
        public MessageBuilder()
        {
            Fields = new Dictionary<string, string>();
        }

        public MessageBuilder(string message)
            : this()
        {
            SetFields(message);
        }

        /// <summary>Get or set field indexed by key, if key not exists return null.</summary>
        public string this[string key]
        {
            get
            {
                string val;
                // Dictionary.TryGetValue throws ArgumentNullException for a null key, so the
                // getter does not accept null even though the setter ignores it.
                if (!Fields.TryGetValue(key, out val))
                    return null;
                return val;
            }
            set
            {
                // A null or empty key is silently ignored, so a field such as "=x" is dropped.
                if (string.IsNullOrEmpty(key)) return;
                Fields[key] = value;
            }
        }

        /// <summary>Set fields with specific message, e.g. "Key1=Value1|Key2=Value2|Key3|Key4=Value4|".</summary>
        public void SetFields(string message)
        {
            // An empty message leaves both LastMessage and the fields unchanged.
            if (string.IsNullOrEmpty(message)) return;
            LastMessage = message;
            int index;
            string key, value;
            foreach (string field in message.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first '=' splits a field, so "A=b=c" gives key A the value "b=c". A
                // field with no '=', such as "Key3", is skipped.
                index = field.IndexOf('=');
                if (index != -1)
                {
                    key = field.Substring(0, index);
                    // "Key2=" has '=' as its last character, so the value becomes an empty string
                    // instead of Substring being called past the end.
                    if ((index += 1) < field.Length)
                        value = field.Substring( index );
                    else
                        value = string.Empty;
                    this[key] = value;
                }
            }
        }

        /// <summary>Clear all fields.</summary>
        public void Clear()
        {
            // LastMessage is not reset here.
            Fields.Clear();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Output follows the dictionary's enumeration order, has no trailing '|', and contains
            // none of the dropped key-only fields, so it may differ from the message that was
            // parsed.
            foreach (KeyValuePair<string, string> item in Fields)
            {
                if (sb.Length == 0)
                    sb.AppendFormat("{0}={1}", item.Key, item.Value);
                else
                    sb.AppendFormat("|{0}={1}", item.Key, item.Value);
            }
            return sb.ToString();
        }
    }
}
