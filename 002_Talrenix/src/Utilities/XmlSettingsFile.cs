/*
 * Saves and loads an object's public fields and properties as a flat XML file, one child element
 * per member under a root element named by Name. Save writes fields first and then properties,
 * each as its ToString value, and SaveExtra lets a derived class append more elements. Reload
 * reads the file back, pairing each text node with the last element name seen and setting the
 * matching public field or writable property through Parse. Types that Parse does not handle go to
 * ParseUnknownType, which a derived class can override.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml;

namespace Talrenix.Utilities
{
    public abstract class XmlSettingsFile
    {
        public string Path { get; private set; }

        public string Name { get; set; }

        protected XmlSettingsFile(string path)
        {
            // Defaults to the runtime type name and becomes the root element on Save; it can be
            // changed before saving.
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
                        // A null XmlResolver stops the reader from resolving external resources
                        // such as DTDs.
                        reader.XmlResolver = null;
                        string name = null;
                        string value = null;
                        while (reader.Read())
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    name = reader.Name;
                                    break;
                                case XmlNodeType.Text:
                                    // A text node belongs to the most recent start element, so
                                    // <Count>5</Count> sets the member named Count to 5; an empty
                                    // element has no text node and leaves its member unchanged.
                                    value = reader.Value;

                                    FieldInfo fi = type.GetField(name,
                                        BindingFlags.Instance |
                                        BindingFlags.Public);
                                    // A name with no matching member is ignored. A parse or type
                                    // failure throws, and the catch below ends the whole reload,
                                    // keeping any values already set.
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
                if (fi.DeclaringType == typeof(XmlSettingsFile)) continue;
                if (fi.FieldType.IsArray) throw new NotSupportedException("Arrays are not supported.");
                object o = fi.GetValue(instance);
                w.WriteStartElement(fi.Name);
                // A null value still writes an empty element, which Reload then leaves untouched.
                if (o != null) w.WriteString(o.ToString());
                w.WriteEndElement();
            }
        }

        private static void WriteTypeProperties(XmlTextWriter w, object instance)
        {
            PropertyInfo[] pis = ReflectionCache.GetPublicInstanceProperties(instance.GetType());
            foreach (PropertyInfo pi in pis)
            {
                // Path and Name are declared on this base class and are skipped here, so they
                // never appear in the file.
                if (pi.DeclaringType == typeof(XmlSettingsFile)) continue;
                if (pi.PropertyType.IsArray) throw new NotSupportedException("Arrays are not supported.");

                // Write-only properties are left out because they cannot be read.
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
            // Primitive values are parsed as the member's own type, the way ToString wrote them.
            if (type == typeof(String)) return value;
            else if (type.IsPrimitive) return Convert.ChangeType(value, type);
            else if (type.IsEnum) return Enum.Parse(type, value, true);
            // The default ParseUnknownType returns the string itself, so for a type such as
            // DateTime the SetValue in Reload fails unless a derived class parses it.
            return ParseUnknownType(value, type);
        }
    }
}
