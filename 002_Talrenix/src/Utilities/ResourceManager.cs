using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using System;

namespace Talrenix.Utilities
{
    /// <summary>
    /// Used for to abstract the management of localized
    /// resources
    /// </summary>
    public abstract class ResourceManager
    {
        /// <summary>
        /// Used internally when the given string was not found
        /// </summary>
        public const string KeyNotFound = ".";
        /// <summary>
        /// Used internally when the given string index is out of range
        /// </summary>
        public const string IndexOutOfRange = "[]";
        /// <summary>
        /// Used internally when the culture of the given string was not found
        /// </summary>
        public const string CultureKeyNotFound = "?";
        /// <summary>
        /// The name of the table containing the row containing the string of the key printing out
        /// whether the langauge in the specified column is read only or not
        /// </summary>
        public const string IsReadOnlyTableName = "isreadonly";
        /// <summary>
        /// The name of the table containing the row containing the string of the key printing out
        /// the version number of the current resource file.
        /// </summary>
        public const string VersionTableName = "version";

        /// <summary>
        /// Maps each key to one string per language column. _hash maps a culture name to its column
        /// index.
        /// </summary>
        private Dictionary<string, string[]> _dictionary;
        private Dictionary<string, int> _hash;
        private Dictionary<string, string> _legend;
        /// <summary>
        /// _current is the column used by GetString, and _default is the fallback column used when
        /// RedirectEmpty is set. Both start at 0.
        /// </summary>
        private int _current, _default;
        protected string path;
        private bool _redirect, _throwException;
        /// <summary>
        /// Will throw a KeyNotFoundException when 
        /// a key is not found in the resource file.
        /// </summary>
        public bool ThrowExceptionNotFound
        {
            get { return _throwException; }
            set { _throwException = value; }
        }

        /// <summary>
        /// Returns the legend of languages and cultures
        /// </summary>
        public Dictionary<string, string> Legend
        {
            get { return _legend; }
        }

        /// <summary>
        /// Returns true if the resource file is
        /// in read-only mode.
        /// </summary>
        public abstract bool IsReadOnly { get; }
        /// <summary>
        /// Returns version number of the resource
        /// file.
        /// </summary>
        public abstract long Version { get; }

        /// <summary>
        /// A live key view that follows the dictionary built in Initialize.
        /// </summary>
        internal Dictionary<string, string[]>.KeyCollection Keys
        {
            get { return _dictionary.Keys; }
        }

        /// <summary>
        /// The default language of the resource file.
        /// </summary>
        public string DefaultLanguage
        {
            // A reverse lookup from column index to culture name. It returns null when no culture
            // maps to _default.
            get
            {
                foreach (KeyValuePair<string, int> pair in _hash)
                    if (pair.Value == _default) return pair.Key;
                return null;
            }
            set
            {
                // Names with no matching culture leave _default unchanged.
                foreach (KeyValuePair<string, int> pair in _hash)
                    if (pair.Key == value) _default = pair.Value;
            }
        }

        /// <summary>
        /// If the language and cultures defined in the resource file
        /// is blank then this will fallback onto the default or first language culture.
        /// </summary>
        public bool RedirectEmpty
        {
            get { return _redirect; }
            set { _redirect = value; }
        }

        /// <summary>
        /// The subclass's Initialize runs here before the subclass constructor body, so it may only
        /// use path and its own static data.
        /// </summary>
        protected ResourceManager(string path)
        {
            Util.CheckDirectoryExists(path);
            this.path = path;
            Initialize(out _dictionary, out _hash, out _legend);
        }

        /// <summary>
        /// Initializes the resource file for use. This method is inherited from the
        /// base class to do any special initialization required for the format of the
        /// resource file.
        /// </summary>
        /// <param name="languages">Dictionary of keys to string arrays containing
        /// the language in each index of the array</param>
        /// <param name="hash">Dictionary of keys to array indices </param>
        /// <param name="legend">Dictionary of keys to values</param>
        protected abstract void Initialize(out Dictionary<string, string[]> languages,
                                           out Dictionary<string, int> hash,
                                           out Dictionary<string, string> legend);

        /// <summary>
        /// Obtains the string corresponds to the given language and key.
        /// </summary>
        /// <param name="key">The string key corresponding to the desired value.</param>
        /// <returns>The string value corresponds to the given language and key.</returns>
        public string GetString(string key)
        {
            try
            {
                if (_dictionary.ContainsKey(key))
                {
                    // Reads the current column. A row shorter than that column throws
                    // IndexOutOfRangeException, which is turned into "[]".
                    string value = _dictionary[key][_current];
                    // With RedirectEmpty set, a blank or whitespace-only entry falls back to the
                    // default column. A null entry throws on Trim before the check runs.
                    if (string.IsNullOrEmpty(value.Trim()) && _redirect)
                        return _dictionary[key][_default];
                    return value;
                }
                else
                {
                    if (_throwException)
                        throw new KeyNotFoundException(key + " was not found.");
                    try
                    {
                        // Missing keys are appended to a log file in the working directory. Write
                        // errors are ignored, and the key itself is returned as the text.
                        TextWriter writer = new StreamWriter("Talrenix.Util.RM.GetString.MissingKey.Text", true);
                        writer.WriteLine(string.Format("Date: {0}, Key: {1}", DateTime.Now.ToShortDateString(), key));
                        writer.Close();
                    }
                    catch { }
                    return key;
                }
            }
            catch (IndexOutOfRangeException) { return IndexOutOfRange; }
        }

        /// <summary>
        /// Obtains the string corresponds to the given language and culture.
        /// </summary>
        /// <param name="key">The string key corresponding to the desired value.</param>
        /// <param name="culture">The culture of the specified language.</param>
        /// <returns>The string value corresponds to the given language and key.</returns>
        public string GetString(string key, CultureInfo culture)
        {
            if (culture != null)
            {
                // A valid culture changes _current permanently, so later calls to GetString(key)
                // use it as well. An unknown culture returns "?" and leaves the column as it was.
                try { _current = _hash[culture.Name]; }
                catch (KeyNotFoundException) { return CultureKeyNotFound; }
            }
            return GetString(key);
        }

        /// <summary>
        /// Gets the cultures defined in the resource.
        /// </summary>
        /// <param name="rm">The current ResourceManager</param>
        /// <returns>An array of CultureInfo containing cultures defined in the resource</returns>
        public static CultureInfo[] GetCultures(ResourceManager rm)
        {
            List<CultureInfo> list = new List<CultureInfo>();
            foreach (string s in rm._hash.Keys)
                list.Add(CultureInfo.GetCultureInfo(s));
            return list.ToArray();
        }

        /// <summary>
        /// Wrapper method for the MessageBox class for ease of use with localized strings.
        /// </summary>
        /// <param name="key">The string key corresponding to the desired value.</param>
        /// <returns>A System.Windows.Forms.DialogResult value indicating with button
        /// was clicked by the user.</returns>
        public DialogResult ShowMessageBox(string key)
        {
            return MessageBox.Show(GetString(key));
        }

        /// <summary>
        /// Wrapper method for the MessageBox class for ease of use with localized strings.
        /// </summary>
        /// <param name="key">The string key corresponding to the desired value.</param>
        /// <param name="caption">A string value specifying the caption of the message box.</param>
        /// <param name="buttons">A System.Windows.Forms.MessageBoxButtons value specifying
        /// the buttons options to be displayed on the message box.</param>
        /// <returns>A System.Windows.Forms.DialogResult value indicating with button
        /// was clicked by the user.</returns>
        public DialogResult ShowMessageBox(string key, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(GetString(key), caption, buttons);
        }

        /// <summary>
        /// Wrapper method for the MessageBox class for ease of use with localized strings.
        /// </summary>
        /// <param name="key">The string key corresponding to the desired value.</param>
        /// <param name="caption">A string value specifying the caption of the message box.</param>
        /// <param name="buttons">A System.Windows.Forms.MessageBoxButtons value specifying
        /// the buttons options to be displayed on the message box.</param>
        /// <param name="icon">A System.Windows.Forms.MessageBoxIcon value specifying
        /// the icon to the displayed on the message box.</param>
        /// <returns>A System.Windows.Forms.DialogResult value indicating with button
        /// was clicked by the user.</returns>
        public DialogResult ShowMessageBox(string key, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(GetString(key), caption, buttons, icon);
        }

        /// <summary>
        /// Process-wide slots with no initialization or locking of their own.
        /// </summary>
        public static ResourceManager Singleton;
        public static CultureInfo CultureInfo;
    }
}
