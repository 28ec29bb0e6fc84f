using Nini.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace Talrenix.Utilities
{
    /// <summary>
    /// Represents a single IniConfiguration.
    /// </summary>
    public class IniConfiguration
    {
        /// <summary>
        /// Assigned by the subclass's Reload when the base section is found. It stays null until
        /// then, and the indexers throw in that state.
        /// </summary>
        internal IConfig _config;

        /// <summary>
        /// Obtains a double from the configuration
        /// =========================DOUBLE=========================
        /// (This Version Does Not Have Documentation Regarding Setter)
        /// ========================================================
        /// </summary>
        public double this[KeyType<double> nt]
        {
            get { return _config.GetDouble(nt.Key, nt.Default); }
            set { Set(nt.Key, value); }
        }
        /// <summary>
        /// Obtains a string from the configuration
        /// =========================STRING=========================
        /// (This Version Does Not Have Documentation Regarding Setter)
        /// ========================================================
        /// </summary>
        public string this[KeyType<string> nt]
        {
            get { return _config.GetString(nt.Key, nt.Default); }
            set { Set(nt.Key, value); }
        }
        /// <summary>
        /// Obtains a bool from the configuration
        /// =========================BOOLEAN========================
        /// (This Version Does Not Have Documentation Regarding Setter)
        /// ========================================================
        /// </summary>
        public bool this[KeyType<bool> nt]
        {
            get { return _config.GetBoolean(nt.Key, nt.Default); }
            set { Set(nt.Key, value); }
        }
        /// <summary>
        /// Obtains a float from the configuration
        /// =========================FLOAT==========================
        /// (This Version Does Not Have Documentation Regarding Setter)
        /// ========================================================
        /// </summary>
        public float this[KeyType<float> nt]
        {
            get { return _config.GetFloat(nt.Key, nt.Default); }
            set { Set(nt.Key, value); }
        }
        /// <summary>
        /// Obtains a long from the configuration
        /// =========================LONG===========================
        /// (This Version Does Not Have Documentation Regarding Setter)
        /// ========================================================
        /// </summary>
        public long this[KeyType<long> nt]
        {
            get { return _config.GetLong(nt.Key, nt.Default); }
            set { Set(nt.Key, value); }
        }
        /// <summary>
        /// Obtains an int from the configuration
        /// =========================INT============================
        /// (This Version Does Not Have Documentation Regarding Setter)
        /// ========================================================
        /// </summary>
        public int this[KeyType<int> nt]
        {
            get { return _config.GetInt(nt.Key, nt.Default); }
            set { Set(nt.Key, value); }
        }

        public string Name
        {
            get
            {
                return _config.Name;
            }
        }

        /// <summary>
        /// Gets the keys of this configuration.
        /// </summary>
        /// <returns>An array containing the keys of this configuration.</returns>
        public string[] GetKeys()
        {
            return _config.GetKeys();
        }
        /// <summary>
        /// Gets the values of this configuration.
        /// </summary>
        /// <returns>An array containing the values of this configuration.</returns>
        public string[] GetValues()
        {
            return _config.GetValues();
        }

        /// <summary>
        /// Obtains a string from the configuration
        /// =========================STRING=========================
        /// (This Version Also Allows Setting Configuration Variables)
        /// ========================================================
        /// </summary>
        public string this[string key]
        {
            // This is the raw string lookup, with no default value, so a missing key yields
            // whatever Nini's Get returns.
            get { return _config.Get(key); }
            set { _config.Set(key, value); }
        }

        private void Set(string key, object value)
        {
            _config.Set(key, value);
        }

        public IniConfiguration(IConfig config)
        {
            _config = config;
        }
    }

    /// <summary>
    /// Represents a preferences file, must inherit from this
    /// class to specify the filepath of the preferences file
    /// </summary>
    public abstract class IniConfigurationSource : IniConfiguration
    {
        private readonly IniConfigSource _src;
        private readonly ReadOnlyCollection<IniConfiguration> _roconfigs;
        private readonly string _basename;
        /// <summary>
        /// Returns the name of the Base configuraton file.
        /// The base configuration cannot be modified.
        /// </summary>
        /// <returns>Name of the base configuration.</returns>
        protected abstract string GetNewConfigurationName();
        private readonly List<IniConfiguration> _configs = new List<IniConfiguration>();
        /// <summary>
        /// Creates a new preferences file that can read and write preferences
        /// </summary>
        /// <param name="path">Path to the preferences file</param>
        protected IniConfigurationSource(string path)
            : base(null)
        {
            Util.CheckDirectoryExists(path);
            _basename = GetNewConfigurationName();
            _roconfigs = new ReadOnlyCollection<IniConfiguration>(_configs);
            // A file that cannot be read or has no sections is deleted. It is then recreated with
            // just the base section and saved, so Reload always has a file to read.
            try
            {
                _src = new IniConfigSource(path);
                if (_src.Configs.Count == 0) throw new InvalidOperationException();
                
            }
            catch
            {
                if (File.Exists(path)) File.Delete(path);
                _src = new IniConfigSource();
                _src.Configs.Add(_basename);
                _src.Save(path);
            }
            // Reload rebinds _config to the base section, and the indexers need that before they
            // can be used.
            Reload();
        }

        public virtual void Reload()
        {
            // Rereading the file drops unsaved changes. The wrappers are rebuilt, so
            // IniConfiguration instances from earlier calls no longer appear in Configurations.
            _src.Reload();
            _configs.Clear();
            foreach (IConfig config in _src.Configs)
            {
                if (config.Name.Equals(_basename)) _config = config;
                else _configs.Add(new IniConfiguration(config));
            }
        }

        public virtual void Save()
        {
            _src.Save(); 
        }

        public IniConfiguration Add(string name)
        {
            // Section names are compared with ordinal equality against the non-base sections only.
            // For a name that already exists, the method returns null.
            foreach (IniConfiguration config in _configs)
            {
                if (config.Name.Equals(name))
                    return null;
            }
            IniConfiguration value = new IniConfiguration(_src.AddConfig(name));
            _configs.Add(value);
            return value;
        }

        public bool Remove(IniConfiguration config)
        {
            // The wrapper is removed first, and only when it belongs to this source is its section
            // dropped from the file model. Save must still be called to persist the change.
            if (_configs.Remove(config))
            {
                _src.Configs.Remove(config._config);
                return true;
            }
            return false;
        }

        public bool Remove(string name)
        {
            foreach (IniConfiguration config in _configs)
            {
                if (config.Name.Equals(name))
                    return Remove(config);
            }
            return false;
        }

        /// <summary>
        /// A live read-only view, so it reflects later Add, Remove and Reload calls.
        /// </summary>
        public ReadOnlyCollection<IniConfiguration> Configurations
        {
            get { return _roconfigs; }
        }
    }
}
