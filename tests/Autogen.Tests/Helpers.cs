using System;
using System.IO;
using System.Reflection;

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
    }
}
