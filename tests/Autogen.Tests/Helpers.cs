using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autogen.Tests
{
    static class Helpers
    {
        static Helpers()
        {
            // The test host is the process's executable, so the program's start-up folder is not
            // this one: load the shipped data files from here, as FormController would from there.
            Talrenix.Autogen.Autogen.LoadConfiguration(Data("autogen-profiles.xml"));
            Talrenix.Autogen.Autogen.LoadBaudrates(Data("autogen-bauds.xml"));
        }

        public static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// Drops the handlers that windows of earlier tests left on Autogen's static events.
        /// </summary>
        public static void DetachAutogenEvents()
        {
            foreach (var f in typeof(Talrenix.Autogen.Autogen).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType) && f.Name != "ResponseHandler")
                    f.SetValue(null, null);
        }
    }
}
