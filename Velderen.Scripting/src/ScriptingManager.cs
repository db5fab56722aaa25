/*
 * Compiles and runs IronPython code for the host, sharing one lazily created engine, one
 * compiled-code cache and one run counter across all callers through static members guarded by a
 * single lock. Callers pass script text, a file path or an expression. The matching helper
 * compiles it once and caches it under that text or path. When scripts run in a separate
 * application domain, each statement-script run is counted, and past the configured period the
 * engine, the domain and the cache are torn down so that the next access builds fresh ones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Scripting.Hosting;
using IronPython.Hosting;
using Microsoft.Scripting;
using System.IO;
using System.Reflection;
using Microsoft.Scripting.Runtime;

namespace Velderen.Scripting
{
    public class ScriptingManager
    {
        /// <summary>
        /// Guards the cache, the run counter and the lazy creation of the engine and domain;
        /// because C# locks are re-entrant, the recycle step can call the getters while holding it.
        /// </summary>
        private static object _lock = new Object();
        /// <summary>
        /// Counts statement-script runs since the last recycle; only CheckForDomain reads or
        /// changes it.
        /// </summary>
        private static long _runs = 0;
        /// <summary>
        /// Keyed by script text, file path or expression text in one dictionary; entries belong to
        /// the current engine and are cleared when it is recycled.
        /// </summary>
        private static IDictionary<string, CompiledCode> _scriptsCache = new Dictionary<string, CompiledCode>();

        // Shared ScriptEngine
        private static AppDomain _appDomain;
        /// <summary>
        /// Created on first read, and read from Engine only when scripts run in a separate domain;
        /// the recycle step sets it to null so that the next read makes a new domain.
        /// </summary>
        public static AppDomain AppDomain
        {
            get
            {
                lock (_lock)
                {
                    if (_appDomain == null)
                    {
                        _appDomain = AppDomain.CreateDomain("ScriptDomain");
                    }

                    return _appDomain;
                }
            }
            set
            {
                _appDomain = value;
            }
        }

        private static ScriptEngine _engine;
        /// <summary>
        /// Built on first read under the lock, so concurrent first callers share one engine; after
        /// a recycle sets it to null, the next read builds a new engine.
        /// </summary>
        public static ScriptEngine Engine
        {
            get
            {
                lock (_lock)
                {
                    if (_engine == null)
                    {
                        Dictionary<string, object> options = new Dictionary<string, object>();
                        options["LightweightScopes"] = true;

                        // In separate-domain mode, reading AppDomain here also creates the domain
                        // if it does not exist yet.
                        if (Settings.Default.RunScriptInSeparateDomain)
                        {
                            _engine = Python.CreateEngine(AppDomain, options);
                        }
                        else
                        {
                            _engine = Python.CreateEngine(options);
                        }

                        // make the current domain's assemblies available to the scripts
                        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            // Each assembly is loaded on its own, and a failure is ignored, so one
                            // assembly that cannot load does not stop the rest from becoming
                            // visible to scripts.
                            try
                            {
                                _engine.Runtime.LoadAssembly(asm);
                            }
                            catch { }
                        }
                    }

                    return _engine;
                }
            }
            set
            {
                _engine = value;
            }
        }

        /// <summary>
        /// Compiles once per distinct text; a second call with identical text returns the cached
        /// CompiledCode without going back to the engine.
        /// </summary>
        private static CompiledCode GetScriptSourceFromString(string script)
        {
            lock (_lock)
            {
                if (_scriptsCache.ContainsKey(script))
                    return _scriptsCache[script];

                ScriptSource source = Engine.CreateScriptSourceFromString(script, SourceCodeKind.Statements);
                CompiledCode compiled = source.Compile();
                _scriptsCache[script] = compiled;
                return compiled;
            }
        }

        /// <summary>
        /// Cached by the path string, so a later edit to the file is not picked up until the cache
        /// is cleared by a recycle.
        /// </summary>
        private static CompiledCode GetScriptSourceFromFile(string path)
        {
            lock (_lock)
            {
                if (_scriptsCache.ContainsKey(path))
                    return _scriptsCache[path];

                ScriptSource source = Engine.CreateScriptSourceFromFile(path, Encoding.Default, SourceCodeKind.Statements);
                CompiledCode compiled = source.Compile();
                _scriptsCache[path] = compiled;
                return compiled;
            }
        }

        /// <summary>
        /// Compiled as an expression so that executing it yields a value, which Evaluate converts
        /// to the requested type.
        /// </summary>
        private static CompiledCode GetScriptSourceFromExpression(string expr)
        {
            lock (_lock)
            {
                if (_scriptsCache.ContainsKey(expr))
                    return _scriptsCache[expr];

                ScriptSource source = Engine.CreateScriptSourceFromString(expr, SourceCodeKind.Expression);
                CompiledCode compiled = source.Compile();
                _scriptsCache[expr] = compiled;
                return compiled;
            }
        }

        /// <summary>
        /// Text that parses as a well-formed URI is treated as a file path resolved against the
        /// directory of the executing assembly; anything else is run as inline script text.
        /// </summary>
        public static void ExecuteStringOrFile(string script, ScriptScope scope)
        {
            if (Uri.IsWellFormedUriString(script, UriKind.RelativeOrAbsolute))
            {
                Uri resUri = new Uri(script, UriKind.RelativeOrAbsolute);
                string strPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                
                // Path starts with ./ or ~/ - remove them first; an absolute path is taken as it is
                string fullPath = Path.Combine(strPath, resUri.IsAbsoluteUri ? resUri.LocalPath : script.Remove(0, 2));

                // For example, "./rules/a.py" drops its first two characters and becomes
                // "rules/a.py" under the assembly directory; an absolute URI's local path is
                // rooted, so Path.Combine returns it unchanged.
                if (File.Exists(fullPath))
                {
                    var source = GetScriptSourceFromFile(fullPath);
                    ExecuteCodeSafe(source, scope);
                }
                else
                {
                    throw new ApplicationException($"Rule script file {fullPath} does not exists.");
                }
            }
            else
            {
                CompiledCode source = GetScriptSourceFromString(script);
                ExecuteCodeSafe(source, scope);
            }
        }

        public static void ExecuteString(string script, ScriptScope scope)
        {
            var source = GetScriptSourceFromString(script);
            ExecuteCodeSafe(source, scope);
        }

        /// <summary>
        /// Runs the code in the caller's scope and, in the finally block, counts the run toward
        /// recycling whether it succeeded or threw.
        /// </summary>
        private static void ExecuteCodeSafe(CompiledCode code, ScriptScope scope)
        {
            try
            {
                code.Execute(scope);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                CheckForDomain();
            }
        }

        private static void CheckForDomain()
        {
            // periodically recycle the script domain to release leaked memory

            if (Settings.Default.RunScriptInSeparateDomain)
            {
                // The counter and the recycle step are under _lock, as are the script cache and the
                // lazy Engine and AppDomain getters, so no compile or engine start meets a recycle.
                lock (_lock)
                {
                    _runs++;

                    // With a period of 1000000, the recycle happens on the 1000001st counted run,
                    // and the count then starts again from zero.
                    if (_runs > Settings.Default.RecyclePeriod)
                    {
                        _runs = 0;

                        // The runtime is shut down while the engine still exists, and only after
                        // that is the domain it lives in unloaded.
                        Engine.Runtime.Shutdown();
                        Engine = null;
                        AppDomain.Unload(AppDomain);
                        AppDomain = null;
                        // The compiled code was built by the discarded engine, so the cache is
                        // emptied and later calls recompile against the new one.
                        _scriptsCache.Clear();
                    }
                }
            }
        }

        public static void ExecuteFile(string path, ScriptScope scope)
        {
            var source = GetScriptSourceFromFile(path);
            ExecuteCodeSafe(source, scope);
        }

        /// <summary>
        /// Builds a fresh scope for each call, so variables set here or by the expression do not
        /// leak between calls.
        /// </summary>
        public static T Evaluate<T>(string varname, object ob, string expression)
        {
            ScriptScope scope = Engine.CreateScope();
            scope.SetVariable(varname, ob);

            var source = GetScriptSourceFromExpression(expression);
            var res = source.Execute<T>(scope);
            return res;
        }

        // Python Scripting Execute when ob = result
        public static T Execute<T>(string varname, string resultName, object initialResult, object ob, string code)
        {
            ScriptScope scope = Engine.CreateScope();
            scope.SetVariable(varname, ob);
            scope.SetVariable(resultName, initialResult);

            // The code is compiled as statements so that it can assign resultName; the value is
            // read back from the scope rather than from a return value.
            var source = GetScriptSourceFromString(code);
            source.Execute(scope);

            // The value is read by name after execution, so the code may either leave
            // initialResult in place or assign a new value to resultName.
            T result = scope.GetVariable<T>(resultName);
            return result;
        }
    }
}
