using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex
{
    /// <summary>
    /// A language of a workspace: the texts of its items by name, editable, with a notification for each change.
    /// </summary>
    public class Language
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<string, LanguageValue> values = new Dictionary<string, LanguageValue>();
        private readonly List<LanguageValue> order = new List<LanguageValue>();

        /// <summary>Raised when a text is set or changed; the argument is the value with its new text.</summary>
        public event EventHandler<LanguageValue> ValueChanged;

        /// <summary>Creates the empty language <paramref name="name"/>.</summary>
        public Language(string name)
        {
            Name = name ?? string.Empty;
        }

        /// <summary>The language name (an ISO code such as "it"); empty for the default language.</summary>
        public string Name { get; }

        /// <summary>The texts, in the order they were added.</summary>
        public IEnumerable<LanguageValue> Values
        {
            get
            {
                lock (syncRoot)
                    return order.ToArray();
            }
        }

        /// <summary>Builds a language from its file data; later values of a repeated name win.</summary>
        public static Language Parse(LanguageData data)
        {
            if (data is null)
                throw new ArgumentNullException(nameof(data));

            var language = new Language(data.Name);
            foreach (LanguageValue value in data.Values.Where(v => v?.Name != null))
                language.Set(value.Name, value.Text);
            return language;
        }

        /// <summary>The text of the item <paramref name="name"/>, or null when the language has none.</summary>
        public string GetValue(string name)
        {
            if (name is null)
                return null;
            lock (syncRoot)
                return values.TryGetValue(name, out LanguageValue value) ? value.Text : null;
        }

        /// <summary>Sets the text of the item <paramref name="name"/> and raises <see cref="ValueChanged"/> if it changed.</summary>
        public void SetValue(string name, string text)
        {
            if (name is null)
                throw new ArgumentNullException(nameof(name));

            LanguageValue changed = Set(name, text);
            if (changed != null)
                ValueChanged?.Invoke(this, changed);
        }

        /// <summary>The data to save in a language file.</summary>
        public LanguageData ToData()
        {
            return new LanguageData { Name = Name, Values = Values.Select(v => new LanguageValue(v.Name, v.Text)).ToArray() };
        }

        /// <summary>The language name.</summary>
        public override string ToString() => Name;

        private LanguageValue Set(string name, string text)
        {
            lock (syncRoot)
            {
                if (values.TryGetValue(name, out LanguageValue value))
                {
                    if (value.Text == text)
                        return null;
                    value.Text = text;
                    return value;
                }

                value = new LanguageValue(name, text);
                values.Add(name, value);
                order.Add(value);
                return value;
            }
        }
    }
}
