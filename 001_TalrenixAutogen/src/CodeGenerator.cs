using System;
using System.Collections.Generic;

using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Talrenix.Communications;

namespace Talrenix.Autogen
{
    public static class CodeGenerator
    {
        /// <summary>
        /// Compiles and generates a callback method contained in the specified C# source code.
        /// </summary>
        /// <param name="code">The C# source code.</param>
        /// <param name="referencedAssemblies">The assemblies that the code references.</param>
        /// <returns>An anonymous method ready to use as a callback.</returns>
        public static PredicateEventHandler<ResponseEventArgs> CSharpGenerate(string code, params string[] referencedAssemblies)
        {
            CompilerParameters parameters = GetCompilerParameters(code, referencedAssemblies);

            CompilerResults results = CSharpProvider.CompileAssemblyFromSource(parameters, code);

            if (results.Errors.HasErrors)
            {
                return null;
            }

            return GetGeneratedMethod(results.CompiledAssembly);
        }

        /// <summary>
        /// Get the generated callback method contained in the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly containing the callback.</param>
        /// <returns>An anonymous method ready to use as a callback.</returns>
        private static PredicateEventHandler<ResponseEventArgs> GetGeneratedMethod(Assembly assembly)
        {
            foreach (MethodInfo info in assembly.GetTypes()[0].GetMethods())// the first type contains our callback method
            {
                if (info.ReturnType == typeof(bool))
                {
                    ParameterInfo[] parametersInfos = info.GetParameters();

                    if (parametersInfos.Length == 2 && parametersInfos[0].ParameterType == typeof(Object) && parametersInfos[1].ParameterType == typeof(ResponseEventArgs))
                    {
                        return (Delegate.CreateDelegate(typeof(PredicateEventHandler<ResponseEventArgs>), info)) as PredicateEventHandler<ResponseEventArgs>;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Create the compiler's parameters.
        /// </summary>
        /// <param name="code">The source code.</param>
        /// <param name="referencedAssemblies">The assemblies that the code references.</param>
        /// <returns>The compiler parameters.</returns>
        private static CompilerParameters GetCompilerParameters(string code, params string[] referencedAssemblies)
        {
            CompilerParameters parameters = new CompilerParameters();
            parameters.GenerateInMemory = true;
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.AddRange(referencedAssemblies);
            //get "using" part of the code
            int startOfClass = code.IndexOf("class ");
            string[] lines = code.Substring(0, startOfClass).Split(new char[] { ';' });
            foreach (string line in lines)
            {
                if (line.IndexOf("using") > -1)
                {
                    string library = line.Replace("using", "").Replace(";", "").Trim();
                    if (library.IndexOf("System.") <= -1 && library != "System") // these libraries are already referenced
                    {
                        parameters.ReferencedAssemblies.Add(GetDllPath(library));
                    }
                }
            }

            return parameters;
        }

        /// <summary>
        /// Gets the path of the specified library's dll, next to the executing assembly.
        /// </summary>
        /// <param name="library">The library.</param>
        /// <returns>The dll path.</returns>
        private static string GetDllPath(string library)
        {
            string p = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            return System.IO.Path.Combine(p, library + ".dll");
        }


        private static readonly CSharpCodeProvider CSharpProvider = new CSharpCodeProvider();
    }
}
