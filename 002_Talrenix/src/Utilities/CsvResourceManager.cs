/*
 * Loads read-only string resources from per-culture text files in one directory. GetLanguageCodes
 * finds culture codes from the .language file names, and GenerateDictionary reads one culture's
 * key,value lines. Initialize folds these into arrays of per-culture values for each key, with the
 * culture order recorded in hash and the version taken from the English __VERSION entry. The
 * Export overloads write a manager's strings back out as key,value lines for one culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Data.SQLite;
using System.Data;
using Talrenix.Database;

namespace Talrenix.Utilities
{
	public class CsvResourceManager : ResourceManager
	{
		public const char Seperator = ',';
		public const string VersionKey = "__VERSION";

		long _version = -1;

		public CsvResourceManager(string dirpath)
			: base(dirpath)
		{
		}

		#region Overriden Properties

		public override bool IsReadOnly
		{
			get { return true; }
		}

		public override long Version
		{
			get { return _version; }
		}

		#endregion

		/* Initialization of the resource dictionaries */
		protected override void Initialize(out Dictionary<string, string[]> languages, out Dictionary<string, int> hash, out Dictionary<string, string> legend)
		{
			#region Arguments
			legend = null;
			languages = new Dictionary<string, string[]>();
			hash = new Dictionary<string, int>();
			#endregion

			#region Storage Variables
			string[] culturenames = CsvResourceManager.GetLanguageCodes(path);
			Dictionary<string, Dictionary<string, string>> cultures = new Dictionary<string, Dictionary<string, string>>();
			#endregion

			#region Process
			int index = 0;
			foreach (string cultureName in culturenames)
			{
				// Files named for maxlength or legend hold metadata, not a culture, so they get no
				// slot in hash.
				if (cultureName.IndexOf("maxlength") > -1 || cultureName.IndexOf("legend") > -1)
					continue;
				hash[cultureName] = index++;
				cultures[cultureName] = CsvResourceManager.GenerateDictionary(cultureName, path);
			}
			// The English file defines the key set: a key absent from en is dropped, and a culture
			// lacking an en key makes the dictionary indexer throw KeyNotFoundException.
			Dictionary<string, string>.KeyCollection keys = cultures["en"].Keys;
			foreach (string key in keys)
			{
				string[] languagevals = new string[cultures.Keys.Count];
				int index2 = 0;

				foreach (string languagekey in cultures.Keys)
				{
					languagevals[index2++] = cultures[languagekey][key];
				}

				languages[key] = languagevals;
			}
			if (cultures["en"].ContainsKey(VersionKey))
			{
				// long.Parse throws on a non-numeric __VERSION; with no entry the version stays
				// -1.
				_version = long.Parse(cultures["en"][VersionKey]);
			}

			#endregion
		}

		#region Static Methods
		/// <summary>
		/// The code is the file name up to its first dot, so fr.language and fr.extra.language both
		/// give "fr", kept once. The ".language" test runs on the whole path.
		/// </summary>
		public static string[] GetLanguageCodes(string dirpath)
		{
			List<string> codes = new List<string>();
			string[] localfilenames = Directory.GetFiles(dirpath);
			//All files
			foreach (string filename in localfilenames)
			{
				//.language files
				if (filename.IndexOf(".language") > -1)
				{
					//after the folder path and slash
					string[] split1 = filename.Split(new char[] { Path.DirectorySeparatorChar });
					//after the extension period
					string[] split2 = split1[split1.Length - 1].Split(new char[] { '.' });
					//the language code
					string code = split2[0];
					if (!codes.Contains(code))
					{
						codes.Add(code);
					}
				}
			}
			return codes.ToArray();
		}

		public static void Export(ResourceManager resources, CultureInfo culture, string path)
		{
			using (StreamWriter writer = new StreamWriter(path))
			{
				Export(resources, culture, writer);
			}
		}

		public static void Export(ResourceManager resources, CultureInfo culture, StreamWriter writer)
		{
			List<string> keyvals = Export(resources, culture);
			foreach (string line in keyvals)
			{
				writer.WriteLine(line);
			}
		}

		public static List<string> Export(ResourceManager resources, CultureInfo culture)
		{
			// Holding the lock keeps the key walk from overlapping other code that locks the same
			// manager.
			lock (resources)
			{
				List<string> retval = new List<string>();

				foreach (string key in resources.Keys)
				{
					string keyval = key + Seperator + resources.GetString(key, culture);
					retval.Add(keyval);
				}

				return retval;
			}
		}


		/// <summary>
		/// Reads every file whose name before the first dot equals cultureName, whatever its
		/// extension. Blank lines, lines starting with # and lines without a comma are skipped.
		/// </summary>
		public static Dictionary<string, string> GenerateDictionary(string cultureName, string dirpath)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			string[] localfilenames = Directory.GetFiles(dirpath);
			foreach (string filename in localfilenames)
			{
				string[] split1 = filename.Split(new char[] { Path.DirectorySeparatorChar });
				string[] split2 = split1[split1.Length - 1].Split(new char[] { '.' });
				if (string.Equals(split2[0], cultureName))
				{
					using (StreamReader reader = new StreamReader(filename))
					{
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							if (!string.IsNullOrEmpty(line))
							{
								if (line[0] != '#')
								{
									// Only the first comma splits key from value; later pieces are
									// rejoined, so "title,Hello, world" gives key "title" and
									// value "Hello, world". A literal \n becomes a newline in the
									// first piece only, and a repeated key keeps the last value
									// read.
									string[] keyval = line.Split(new char[] { Seperator });
									if (keyval.Length >= 2)
									{
										String value = keyval[1];
										value = value.Replace("\\n", "\n");
										if (keyval.Length > 2)
										{
											for (int c = 2; c < keyval.Length; c++)
											{
												value = value + "," + keyval[c];
											}
										}
										dict[keyval[0]] = value;

									}
								}
							}
						}
					}
				}
			}
			return dict;
		}
		#endregion
	}
}
