/*
 * Builds a proxy DLL next to the running assembly when it is needed, by filling placeholders in a
 * template from the application folder and compiling it with the C# code provider. It then loads
 * the DLL and binds four methods by name. The static constructor does all of this once, before any
 * instance member runs, and keeps the proxy object and method handles in static fields. As a
 * result, every instance forwards to one shared proxy object, and each public method invokes its
 * counterpart with no arguments and discards any result.
 */
using System;
using System.IO;
using System.Reflection;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Windows.Forms;

namespace Subassembly
{
    // Forwards calls to a proxy assembly that is compiled at runtime from a template
    // and loaded through reflection.
    class Rahmenbruecke_2
    {
        /// <summary>
        /// Single proxy object shared by all instances; only InitializeMethods sets it.
        /// </summary>
        static object _subassemblyProxy = null;
        static MethodInfo _DrawMethod = null;
        static MethodInfo _GetLogicalNamesMethod = null;
        static MethodInfo _GetInputParametersMethod = null;
        static MethodInfo _GetOutputParametersMethod = null;

        static Rahmenbruecke_2()
        {
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string proxyDllFile = Path.Combine(assemblyFolder, "37aa6d5fc3c14b2fbb8e9c060ad6f45a_Proxy.dll");
            string applicationFolder = Path.GetDirectoryName(Application.ExecutablePath);
            string templateFile = Path.Combine(applicationFolder, "ProxyDllTemplate.tpl");
            // Regenerates when the DLL is missing, or when the template exists and was written
            // after the DLL; with no template, an existing DLL is used as it is.
            bool needRegenerate = false;
            if (!File.Exists(proxyDllFile))
            {
                needRegenerate = true;
            }
            else if (File.Exists(templateFile))
            {
                DateTime proxyDllTime = File.GetLastWriteTime(proxyDllFile);
                DateTime templateFileTime = File.GetLastWriteTime(templateFile);
                // For example, a template saved after the DLL was last written makes proxyDllTime
                // earlier than templateFileTime, so the proxy is rebuilt.
                if (proxyDllTime < templateFileTime)
                {
                    needRegenerate = true;
                }
            }
            if (needRegenerate)//need generate proxy dll
            {
                // Reached without checking that the template exists, so a missing DLL together
                // with a missing template makes ReadAllText throw from the static constructor.
                string code = File.ReadAllText(templateFile);
                code = code.Replace("%SubassemblyClassName_Proxy%", "Rahmenbruecke_2");
                code = code.Replace("%XamlFileName_Proxy%", "37aa6d5fc3c14b2fbb8e9c060ad6f45a");
                code = code.Replace("%Version_Proxy%", "11.0.659.0");
                string systemWindowsFormsDllFile = "System.Windows.Forms.dll";
                string microsoftCsharpDllFile = "Microsoft.CSharp.dll";
                string systemDllFile = "System.dll";
                string[] reference = new string[] { systemWindowsFormsDllFile, microsoftCsharpDllFile, systemDllFile };
                // The old DLL is removed before compiling, so after a failed compile no DLL is
                // left and the next load tries to regenerate it.
                if (File.Exists(proxyDllFile))
                    File.Delete(proxyDllFile);
                CompileCodes(code, reference, proxyDllFile);
            }
            // Runs whether or not regeneration happened; a compile failure throws first and skips
            // it.
            InitializeMethods(proxyDllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                // Any failure while loading or binding surfaces, with its cause, as an exception
                // from the static constructor, as a failed compile does.
                Assembly asm = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw instead of returning null when the type is
                // absent.
                Type type = asm.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Rahmenbruecke_2", true);
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to load proxy assembly " + dllFile + "!", ex);
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            //Compile the sourceCodes
            CompilerParameters cp = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;
            using (var objCSharpCodeProvider = new CSharpCodeProvider())
            {
                CompilerResults cr = objCSharpCodeProvider.CompileAssemblyFromSource(cp, new string[] { sourceCodes });
                if (cr.Errors.HasErrors)
                {
                    string errors = "";
                    // Every entry is appended on its own line, warnings included, so the exception
                    // message carries the full compiler output.
                    foreach (CompilerError error in cr.Errors)
                        errors += Environment.NewLine + error.ToString();
                    throw new ApplicationException("Failed to compile assembly from source!" + errors);
                }
            }
        }

        public void Draw()
        {
            // A null argument array matches only a parameterless method; the return value is
            // dropped.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
