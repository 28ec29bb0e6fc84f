/*
 * Serves string resources from a SQLite file and builds such files from CSV resource directories.
 * Initialize reads the language table, whose first column is the key and each further column one
 * culture, plus the legend table, the read-only marker and the version. GenerateLanguageDatabase
 * merges CsvResourceManager dictionaries from several directories, then writes a .db and a .tdb
 * file through GenerateDatabase, each in one transaction. Both files are then stamped with the
 * same version number. The static Get and Set helpers treat the presence and content of tables as
 * flags and values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Talrenix.Database;

namespace Talrenix.Utilities
{
	public class DbResourceManager : ResourceManager
	{
		public const string TableName = "language";
		public const string LegendName = "legend";
		public const string MaxLengthName = "maxlength";

		/// <summary>
		/// The flag is just the existence of an isreadonly table: the SELECT throws SQLiteException
		/// when it is absent, which yields false.
		/// </summary>
		public static bool GetIsReadOnly(SQLiteConnection c)
		{
            using (DbCommand com = c.CreateCommand())
			{
				try
				{
                    com.CommandText = "SELECT * FROM isreadonly";
                    com.ExecuteNonQuery();
					return true;
				}
				catch (SQLiteException) { }
			}
			return false;
		}
		
		public static void SetIsReadOnly(SQLiteConnection c, DbTransaction t, bool value)
		{
			using (DbCommand com = c.CreateCommand())
			{
				if(value) com.CommandText = "CREATE TABLE IF NOT EXISTS isreadonly (INTEGER)";
				else com.CommandText = "DROP TABLE IF EXISTS isreadonly";
				com.Transaction = t;
				com.ExecuteNonQuery();
			}
		}
		
		/// <summary>
		/// Returns -1 when the version table is missing or empty. Otherwise it returns the second
		/// column of the first row, which SetVersion lays out as the number column.
		/// </summary>
		public static long GetVersion(SQLiteConnection c)
		{
			using (DbCommand com = c.CreateCommand())
			{
				long returnval = -1;
				try
				{
					com.CommandText = "SELECT * FROM version";
					using (DbDataReader reader = com.ExecuteReader())
					{
						if (reader.Read())
						{
							returnval = (long)reader.GetValue(1);
						}
					}
				}
				catch (SQLiteException) { }
				return returnval;
			}
		}

		/// <summary>
		/// The version table is dropped and recreated with two columns on each call, so it holds
		/// only the row inserted here.
		/// </summary>
		public static void SetVersion(SQLiteConnection c, DbTransaction t, long value)
		{
			using (DbCommand com = c.CreateCommand())
			{
				com.CommandText = "DROP TABLE IF EXISTS version";
				com.Transaction = t;
				com.ExecuteNonQuery();
			}
			using (DbCommand com = c.CreateCommand())
			{
				com.CommandText = "CREATE TABLE version (version TEXT, number INTEGER)";
				com.Transaction = t;
				com.ExecuteNonQuery();
			}
			using (DbCommand com = c.CreateCommand())
			{
				com.SetInsertInto(VersionTableName, new string[] { "@version", "@number" }, VersionTableName, value);
				com.Transaction = t;
				com.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The column name is quoted with single quotes, doubling any embedded quote so it stays
		/// one identifier; null becomes an empty name.
		/// </summary>
		public static void AddLanguageColumn(SQLiteConnection c, DbTransaction t, string language)
		{
			using (DbCommand com = c.CreateCommand())
			{
				com.Transaction = t;
				com.CommandText = "ALTER TABLE language ADD COLUMN '" + (language ?? "").Replace("'", "''") + "' TEXT";
				com.ExecuteNonQuery();
			}
		}
		
		bool _isreadonly;
		long _version;
		
		public DbResourceManager(string path) : base(path)
		{
		}

		public override bool IsReadOnly
		{
			get { return _isreadonly; }
		}

		public override long Version
		{
			get { return _version;  }
		}
		
		protected override void Initialize(out Dictionary<string, string[]> languages, out Dictionary<string, int> hash, out Dictionary<string, string> legend)
		{
			languages = new Dictionary<string, string[]>();
			hash = new Dictionary<string, int>();
			legend = new Dictionary<string, string>();

			using (SQLiteConnection c = new SQLiteConnection("Data Source=" + path))
			{
				#region Main data

				c.Open();

				using (DbCommand com = c.CreateCommand())
				{
					com.CommandText = "SELECT * FROM language";
					using (DbDataReader reader = com.ExecuteReader())
					{
						// hash maps each culture column name to its index in the value arrays, one
						// less than its column index because column 0 is the key. With columns
						// key, en, fr, en maps to 0 and fr to 1.
						for (int i = 1; i < reader.FieldCount; i++)
						{
							hash.Add(reader.GetName(i), i - 1);
						}
						while (reader.Read())
						{
							object[] values = new object[reader.FieldCount];
							reader.GetValues(values);

							// NULL cells become empty strings and the key column is cut off, so a
							// row (hi, Hello, NULL) is stored as languages["hi"] = {"Hello", ""}.
							for (int i = 0; i < values.Length; i++)
								if (values[i] is System.DBNull) values[i] = "";

							string[] newvalues = new string[values.Length - 1];
							Array.Copy(values, 1, newvalues, 0, newvalues.Length);

							languages.Add(values[0] as string, newvalues);
						}
					}
				}

				#endregion
				
				// always check these tables incase we are intializing a code with an
				// outdate database.
				CreateLegendTable(c);
				CreateVersionTable(c);

				#region Legend
				using (DbCommand com = c.CreateCommand())
				{
					com.CommandText = "SELECT * FROM legend";
					using (DbDataReader reader = com.ExecuteReader())
					{
						while (reader.Read())
						{
							object[] values = new object[reader.FieldCount];
							reader.GetValues(values);
							legend.Add((values[0] as string), (values[1] as string));
						}
					}
				}
				#endregion
				
				#region Special

				_isreadonly = GetIsReadOnly(c);
				_version = GetVersion(c);

				#endregion
			}
		}

		#region Static Methods
		/// <summary>
		/// Appends the platform directory separator if missing; the path must be non-empty, as
		/// path[path.Length - 1] throws on an empty one.
		/// </summary>
		private static void FixSlash(ref string path)
		{
			if (path[path.Length - 1] != Path.DirectorySeparatorChar)
			{
				path = path + Path.DirectorySeparatorChar;
			}
		}

		/* Database generation */
		public static void GenerateLanguageDatabase(string outputdirpath, string outputfilename, string version, int revision, params string[] inputdirs)
		{
			FixSlash(ref outputdirpath);
			for (int i = 0; i < inputdirs.Length; i++)
			{
				FixSlash(ref inputdirs[i]);
			}
			Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();
			// When several directories supply the same culture, the first directory read keeps its
			// values and later ones only add keys it lacked.
			foreach (string inputdir in inputdirs)
			{
				foreach (string code in CsvResourceManager.GetLanguageCodes(inputdir))
				{
					Dictionary<string, string> newvalues = CsvResourceManager.GenerateDictionary(code, inputdir);
					if (languages.ContainsKey(code))
					{
						foreach (KeyValuePair<string, string> pair in newvalues)
						{
							if (!languages[code].ContainsKey(pair.Key))
							{
								languages[code].Add(pair.Key, pair.Value);
							}
						}
					}
					else
					{
						languages.Add(code, newvalues);
					}
				}
			}
			
			// The legend and maxlength pseudo-cultures are taken out so they become their own
			// tables rather than language columns.
			Dictionary<string, string> legend = null;
			if (languages.ContainsKey(LegendName))
			{
				legend = languages[LegendName];
				languages.Remove(LegendName);
			}
			Dictionary<string, string> lengths = null;
			if (languages.ContainsKey(MaxLengthName))
			{
				lengths = languages[MaxLengthName];
				languages.Remove(MaxLengthName);
			}

			string outputfilepath = outputdirpath + outputfilename + ".db";
			string outputfilepathro = outputdirpath + outputfilename + ".tdb";
			// Existing output files are deleted so both databases are built from scratch.
			if (File.Exists(outputfilepath))
				File.Delete(outputfilepath);

			if (File.Exists(outputfilepathro))
				File.Delete(outputfilepathro);

			GenerateDatabase(languages, legend, lengths, outputfilepath, true);
			GenerateDatabase(languages, legend, lengths, outputfilepathro, false);
			// The version loses its dots and gains a two-digit revision: "1.2.3" with revision 5
			// gives "123" + "05", stored as 12305. Revision 123 is cut to "12".
			version = version.Replace(".", "");
			version += revision.ToString().PadLeft(2, '0').Substring(0, 2);

			using (SQLiteConnection c = new SQLiteConnection("Data Source = " + outputfilepath))
			{
				c.Open();
				SetVersion(c, null, long.Parse(version));
				c.Close();
			}

			using (SQLiteConnection c = new SQLiteConnection("Data Source = " + outputfilepathro))
			{
				c.Open();
				SetVersion(c, null, long.Parse(version));
				c.Close();
			}

		}

		/// <summary>
		/// Everything runs in one transaction that commits only at the end, so a failure part-way
		/// commits nothing from this run. Only keys of the en culture become rows; a culture
		/// missing one of them gets an empty string there.
		/// </summary>
		private static void GenerateDatabase(Dictionary<string, Dictionary<string, string>> languages, Dictionary<string, string> legend, Dictionary<string, string> lengths, string path, bool isReadonly)
		{
			using (SQLiteConnection c = new SQLiteConnection("Data Source = " + path))
			{
				c.Open();
				using (DbTransaction t = c.BeginTransaction())
				{
					SetIsReadOnly(c, t, isReadonly);
					CreateLanguageTable(c, t);
					CreateLegendTable(c, t);
					CreateVersionTable(c, t);

					List<string> columns = new List<string>(languages.Keys);

					foreach (string column in columns)
					{
                        DbResourceManager.AddLanguageColumn(c, t, column);
					}

					// Culture names become parameter names prefixed with @, with @key first; the
					// insert loop strips the @ again to look up each culture's dictionary.
					for (int i = 0; i < columns.Count; i++)
					{
						columns[i] = "@" + columns[i];
					}
					columns.Insert(0, "@key");
					Dictionary<string, string>.KeyCollection keys = languages["en"].Keys;
					foreach (string key in keys)
					{
						using (DbCommand com = c.CreateCommand())
						{
							List<string> insertions = new List<string>();
							insertions.Add(key);
							for (int i = 1; i < columns.Count; i++)
							{
								string code = columns[i].Remove(0, 1);
								insertions.Add(languages[code].ContainsKey(key) ? languages[code][key] : "");
							}
                            com.SetInsertInto(TableName, columns.ToArray(), insertions.ToArray());

							com.Transaction = t;
							com.ExecuteNonQuery();
						}
					}

					if (legend != null)
					{
						foreach (string key in legend.Keys)
						{
							using (DbCommand com = c.CreateCommand())
							{
								com.SetInsertInto(LegendName, new string[] { "@prefix", "@description" }, key, legend[key]);
								com.Transaction = t;
								com.ExecuteNonQuery();
							}
						}
					}

					// Write the MaxLengthTable since this table is constantly being updated but we don't need to do it in readonly mode
					if (!isReadonly && lengths != null)
					{
						// The maxlength table goes only into the database built with isReadonly
						// false, which is the .tdb file.
						CreateMaxLengthTable(c, t);

						foreach (string key in lengths.Keys)
						{
							using (DbCommand com = c.CreateCommand())
							{
							    com.SetInsertInto(MaxLengthName, new string[] { "@key", "@length" }, key, lengths[key]);
								com.Transaction = t;
								com.ExecuteNonQuery();
							}
						}
					}

					t.Commit();
				}
				c.Close();
			}
		}

		/* Table creation functions, can be used as long as all required columns are added in */
		private static void CreateLanguageTable(DbConnection c)
		{
			CreateLanguageTable(c, null);
		}

		private static void CreateLanguageTable(DbConnection c, DbTransaction t)
		{
			using (DbCommand com = c.CreateCommand())
			{
                com.CommandText = DbMethods.GetTableCreator(DatabaseType.SQLite, TableName, new string[] { "key" }, new string[] { "TEXT UNIQUE PRIMARY KEY" });
				com.Transaction = t;
				com.ExecuteNonQuery();
			}
		}

		private static void CreateLegendTable(DbConnection c)
		{
			CreateLegendTable(c, null);
		}

		private static void CreateLegendTable(DbConnection c, DbTransaction t)
		{
			using (DbCommand com = c.CreateCommand())
			{
                com.CommandText = DbMethods.GetTableCreator(DatabaseType.SQLite, LegendName, new string[] { "prefix", "description" }, new string[] { "TEXT UNIQUE PRIMARY KEY", "TEXT" });
				com.Transaction = t;
				com.ExecuteNonQuery();
			}
		}

		private static void CreateVersionTable(DbConnection c)
		{
			CreateVersionTable(c, null);
		}

		/// <summary>
		/// Creates the version table only if absent, so Initialize can read it from older files
		/// without failing.
		/// </summary>
		private static void CreateVersionTable(DbConnection c, DbTransaction t)
		{
			using (DbCommand com = c.CreateCommand())
			{
				com.CommandText = "CREATE TABLE IF NOT EXISTS version (INTEGER)";
				com.Transaction = t;
				com.ExecuteNonQuery();
			}
		}

		private static void CreateMaxLengthTable(DbConnection c)
		{
			CreateMaxLengthTable(c, null);
		}
		
		/// <summary>
		/// Dropping first means each call rebuilds the maxlength table empty.
		/// </summary>
		private static void CreateMaxLengthTable(DbConnection c, DbTransaction t)
		{
			using (DbCommand com = c.CreateCommand())
			{
				com.CommandText = "DROP TABLE IF EXISTS maxlength";
				com.Transaction = t;
				com.ExecuteNonQuery();
			}
			using (DbCommand com = c.CreateCommand())
			{
                com.CommandText = DbMethods.GetTableCreator(DatabaseType.SQLite, MaxLengthName, new string[] { "key", "length" }, new string[] { "TEXT UNIQUE PRIMARY KEY", "INTEGER" });
				com.Transaction = t;
				com.ExecuteNonQuery();
			}
		}

		#endregion
	}
}
