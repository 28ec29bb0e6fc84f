using System;
using System.Reflection;
using System.IO;
using System.Xml;

namespace Talrenix.Utilities
{
    /// <summary>
    /// A flat XML file with one element per public field or property, written by name and read back
    /// into members of the same name.
    /// </summary>
    public abstract class XmlSettingsFile
    {
        public string Path { get; private set; }

        public string Name { get; set; }

        protected XmlSettingsFile(string path)
        {
            Name = GetType().Name;
            Path = path;

            FileInfo fi = new FileInfo(path);
            if (!Directory.Exists(fi.DirectoryName))
            {
                Directory.CreateDirectory(fi.DirectoryName);
            }
        }

        /// <summary>
        /// Override this method to create additional support for custom
        /// types that are not supported with this class.
        /// </summary>
        /// <param name="value">the string value to be parsed into type</param>
        /// <param name="type">the type that the value should be parsed into</param>
        /// <returns>the object value after parsing</returns>
        protected virtual object ParseUnknownType(string value, Type type)
        {
            return value;
        }

        /// <summary>
        /// Reloads the file from disk.
        /// </summary>
        public virtual void Reload()
        {
            try
            {
                if (File.Exists(Path))
                {
                    Type type = GetType();
                    using (XmlTextReader reader = new XmlTextReader(Path))
                    {
                        // Setting the resolver to null stops external DTDs and entities from being
                        // fetched while reading.
                        reader.XmlResolver = null;
                        string name = null;
                        string value = null;
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    // The name of the last element seen. Text is applied to the
                                    // field and property with that name, and names that match
                                    // nothing are ignored.
                                    name = reader.Name;
                                    break;
                                case XmlNodeType.Text:
                                    value = reader.Value;

                                    // A single member can be both a field and a property only in
                                    // name. Either match is set, and any parse error aborts the
                                    // rest of the reload silently.
                                    FieldInfo fi = type.GetField(name,
                                        BindingFlags.Instance |
                                        BindingFlags.Public);
                                    if (fi != null) fi.SetValue(this, Parse(value, fi.FieldType));

                                    PropertyInfo pi = type.GetProperty(name,
                                        BindingFlags.Instance |
                                        BindingFlags.Public);
                                    if (pi != null && pi.CanWrite) pi.SetValue(this, Parse(value, pi.PropertyType), null);
                                    break;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        public void Save()
        {
            Save(this);
        }

        protected virtual void Save(object instance)
        {
            using (XmlTextWriter writer = new XmlTextWriter(Path, System.Text.Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement(Name);
                WriteTypeFields(writer, instance);
                WriteTypeProperties(writer, instance);
                SaveExtra(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        protected virtual void SaveExtra(XmlTextWriter writer)
        {
        }

        private static void WriteTypeFields(XmlTextWriter w, object instance)
        {
            FieldInfo[] fis = ReflectionCache.GetPublicInstanceFields(instance.GetType());
            foreach (FieldInfo fi in fis)
            {
                // Members declared on this base class itself, such as Path and Name, are not
                // written as settings.
                if (fi.DeclaringType == typeof(XmlSettingsFile)) continue;
                // Arrays cannot be round-tripped through ToString, so saving fails before the
                // field is written.
                if (fi.FieldType.IsArray) throw new NotSupportedException("Arrays are not supported.");
                object o = fi.GetValue(instance);
                w.WriteStartElement(fi.Name);
                if (o != null) w.WriteString(o.ToString());
                w.WriteEndElement();
            }
        }

        private static void WriteTypeProperties(XmlTextWriter w, object instance)
        {
            PropertyInfo[] pis = ReflectionCache.GetPublicInstanceProperties(instance.GetType());
            foreach (PropertyInfo pi in pis)
            {
                if (pi.DeclaringType == typeof(XmlSettingsFile)) continue;
                if (pi.PropertyType.IsArray) throw new NotSupportedException("Arrays are not supported.");

                if (pi.CanRead)
                {
                    object o = pi.GetValue(instance, null);
                    w.WriteStartElement(pi.Name);
                    if (o != null) w.WriteString(o.ToString());
                    w.WriteEndElement();
                }
            }
        }

        private object Parse(string value, Type type)
        {
            // Primitive values are tried as each parser in turn, and the first success decides the
            // boxed type, not the target type. For example, "5" read for a long field returns an
            // int, and SetValue then throws.
            if (type == typeof(String)) return value;
            else if (type.IsPrimitive)
            {
                bool boolean;
                if (Boolean.TryParse(value, out boolean)) return boolean;

                int int32;
                if (Int32.TryParse(value, out int32)) return int32;

                uint uint32;
                if (UInt32.TryParse(value, out uint32)) return uint32;

                short int16;
                if (Int16.TryParse(value, out int16)) return int16;

                ushort uint16;
                if (UInt16.TryParse(value, out uint16)) return uint16;

                byte uint8;
                if (Byte.TryParse(value, out uint8)) return uint8;

                sbyte int8;
                if (SByte.TryParse(value, out int8)) return int8;

                char character;
                if (Char.TryParse(value, out character)) return character;

                float single;
                if (Single.TryParse(value, out single)) return single;

                double double_value;
                if (Double.TryParse(value, out double_value)) return double_value;

                long int64;
                if (Int64.TryParse(value, out int64)) return int64;

                ulong uint64;
                if (UInt64.TryParse(value, out uint64)) return uint64;

                decimal _decimal;
                if (Decimal.TryParse(value, out _decimal)) return _decimal;

            }
            else if (type.IsEnum) return Enum.Parse(type, value, true);
            return ParseUnknownType(value, type);
        }
    }
}
