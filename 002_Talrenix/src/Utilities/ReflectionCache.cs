using System;
using System.Collections.Generic;
using System.Reflection;

namespace Talrenix.Utilities
{
    /// <summary>
    /// A class used to cache the reflection objects of a given type.
    /// The information is stored on startup and easily retrieved on
    /// demand at a later time. This class also provides a couple of 
    /// helper methods.
    /// </summary>
    public static class ReflectionCache
    {
        /// <summary>
        /// Every cache is filled lazily and never emptied. The plain Dictionary has no locking, so
        /// concurrent first calls for the same type can race on Add.
        /// </summary>
        private static Dictionary<Type, FieldInfo[]> _hashPrivateInstance = new Dictionary<Type, FieldInfo[]>();
        private static Dictionary<Type, FieldInfo[]> _hashPublicFields = new Dictionary<Type, FieldInfo[]>();
        private static Dictionary<Type, PropertyInfo[]> _hashPublicInstance = new Dictionary<Type, PropertyInfo[]>();
        private static Dictionary<Type, FieldInfo[]> _hashEnum = new Dictionary<Type, FieldInfo[]>();


        /// <summary>
        /// Gets the private fields of a type.
        /// </summary>
        /// <param name="type">The specified Type.</param>
        /// <returns>An array of FieldInfo objects containing the fields of a specific type.</returns>
        public static FieldInfo[] GetPrivateInstanceFields(Type type)
        {

            // The first call for a type runs reflection, and later calls return the same array
            // instance. Callers must not modify the returned array.
            if (!_hashPrivateInstance.ContainsKey(type))
                _hashPrivateInstance.Add(type, type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic));
            
            return _hashPrivateInstance[type];
        }

        /// <summary>
        /// Gets the public fields of a type.
        /// </summary>
        /// <param name="type">The specified Type.</param>
        /// <returns>An array of FieldInfo objects containing the fields of a specific type.</returns>
        public static FieldInfo[] GetPublicInstanceFields(Type type)
        {
            if (!_hashPublicFields.ContainsKey(type))
            {
                _hashPublicFields.Add(type, type.GetFields(BindingFlags.Instance | BindingFlags.Public));
            }
            return _hashPublicFields[type];
        }
        /// <summary>
        /// Gets the public properties of a type.
        /// </summary>
        /// <param name="type">The specified Type.</param>
        /// <returns>An array of PropertyInfo objects containing the propeties of a specific type.</returns>
        public static PropertyInfo[] GetPublicInstanceProperties(Type type)
        {

            if (!_hashPublicInstance.ContainsKey(type))
                _hashPublicInstance.Add(type, type.GetProperties(BindingFlags.Instance | BindingFlags.Public));

            return _hashPublicInstance[type];
        }

        /// <summary>
        /// Gets the fields of an enumeration type.
        /// </summary>
        /// <param name="type">The specified Type.</param>
        /// <returns>An array of FieldInfo objects containing the fields of an enumeration.</returns>
        public static FieldInfo[] GetEnumFields(Type type)
        {

            // An enum's members are its public static fields, so these flags return the enum
            // values. The value__ backing field is an instance field and is left out.
            if (!_hashEnum.ContainsKey(type))
                _hashEnum.Add(type, type.GetFields(BindingFlags.Static | BindingFlags.Public));

            return _hashEnum[type];
        }

        /// <summary>
        /// Copies values of private fields from one object to another.
        /// </summary>
        /// <param name="a">The object to copy the values to</param>
        /// <param name="b">The object to copy the values from</param>
        public static void SetFields(object a, object b)
        {
            // Only non-public instance fields are matched, and they are matched by both name and
            // type. Fields that exist on only one side are left unchanged on a.
            FieldInfo[] fia = GetPrivateInstanceFields(a.GetType());
            FieldInfo[] fib = GetPrivateInstanceFields(b.GetType());

            foreach (FieldInfo f1 in fia)
            {
                foreach (FieldInfo f2 in fib)
                {
                    // Field names are unique within a type, so after the first match the inner
                    // loop can stop.
                    if (f1.Name == f2.Name && f1.FieldType == f2.FieldType)
                    {
                        f1.SetValue(a, f2.GetValue(b));
                        break;
                    }
                }
            }
        }
    }
}
