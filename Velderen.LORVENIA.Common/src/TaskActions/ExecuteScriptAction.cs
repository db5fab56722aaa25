/*
 * Runs an IronPython script from the Script property, with the task's ActionContext available to
 * it as the variable context. If the script's first line starts with "|", it may open with header
 * lines "|key|value", which FireAction adds as context properties before passing on the rest.
 * ExecuteScript runs the code in a new AppDomain and loads every assembly of the current domain
 * into the engine. It routes the script's standard and error output to the log and copies the
 * context properties back. The result is stored under "output"; a script error is logged and
 * rethrown.
 */
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Reflection;
using Velderen.TaskScheduler.Interfaces;

namespace Velderen.LORVENIA.Common.TaskActions
{
    [ActionType(Id = "ExecuteScriptAction", Name = "Execute IronPython Scripts")]
    public class ExecuteScriptAction : IActionHandler
    {

        [ActionProperty]
        public string Script { get; set; }

        public void FireAction(ActionContext context)
        {
            if (context.Properties.ContainsKey("Script") && context.Properties["Script"] != null)
                Script = context.Properties["Script"].ToString();

            if (!string.IsNullOrEmpty(Script) && Script.StartsWith("|")) //la linea inizia col pipe nessuna sintassi da libreria è cosi quindi lo util per l'handling dei tag del context
            {
                try
                {
                    var index = 0;
                    Dictionary<string, string> contextTags = new Dictionary<string, string>();

                    // Splitting on both CR and LF with RemoveEmptyEntries drops blank lines, from
                    // the header and from the Python body alike.
                    var lines = Script.Split(Environment.NewLine.ToCharArray(),StringSplitOptions.RemoveEmptyEntries);

                    foreach (var line in lines)
                    {
                        //esco fuori vado al parsing dello script
                        if (!line.StartsWith("|"))
                        {
                            break;
                        }
                        //rimuovo il separatore del tag
                        var tagLine = line.Split(new string[] {"|"}, StringSplitOptions.RemoveEmptyEntries);
                        // Example: "|mode|fast" yields key "mode" and value "fast"; segments after
                        // the second are ignored, and a line without two non-empty parts ends the
                        // header.
                        if (tagLine != null && tagLine.Length >= 2 && !string.IsNullOrEmpty(tagLine[0].Trim()) && !string.IsNullOrEmpty(tagLine[1].Trim()))
                        {
                            // A key repeated in the header makes Add throw; the catch then leaves
                            // Script as read, header lines included, and no properties are added.
                            contextTags.Add(tagLine[0].Trim(), tagLine[1].Trim()); //rimuovo gli spazi per policy
                        }
                        else
                        {
                            break;
                        }

                        // Counts the header lines consumed, so the body rebuilt below starts right
                        // after them.
                        index++;
                    }

                    if (contextTags != null && contextTags.Keys.Count > 0)
                    {
                        foreach (var contextTag in contextTags)
                        {
                            if (!context.Properties.ContainsKey(contextTag.Key)) //forzo la put solo se la propery non esiste già
                            {
                                context.Properties.Add(contextTag.Key, contextTag.Value);
                                Velderen.Common.Logging.Logger.WriteInfo("Aggiunto nel context la properties {0} con valore {1}", contextTag.Key,contextTag.Value);
                            }
                        }
                    }

                    StringBuilder builder = new StringBuilder();
                    for (int i = index; i < lines.Length; i++)
                    {
                        builder.AppendLine(lines[i]);
                    }
                    Script = builder.ToString();
                }
                catch (Exception ex)
                {
                    // Parse errors are only logged at info level, and execution still goes on with
                    // Script.
                    Velderen.Common.Logging.Logger.WriteInfo("Errore nel parsing dei context tag dallo script {0} {1}",ex.Message,ex.ToString());
                }
            }


            try
            {
                // context is passed by reference so ExecuteScript can copy the script's property
                // changes into it.
                var output = ExecuteScript(ref context, Script);
                context.Properties["output"] = output;

                if (output != null)
                {

                    Velderen.Common.Logging.Logger.WriteInfo("Ouput was: " + output.ToString());
                }
                else
                {

                    Velderen.Common.Logging.Logger.WriteInfo("Void output");
                }

            }
            catch (Exception ex)
            {
                Velderen.Common.Logging.Logger.WriteError("Script error: ", ex);
                throw ex;
            }
        }


        /// <summary>
        /// Carries one value; the private setter fixes it at construction.
        /// </summary>
        public class OutputEvtArgs<T> : EventArgs
        {
            public T Value { get; private set; }
            public OutputEvtArgs(T value)
            {
                this.Value = value;
            }
        }

        /// <summary>
        /// StreamWriter that raises StringWritten for each Write(string) or Write(bool) call, after
        /// passing the text on to the stream; other Write overloads raise nothing.
        /// </summary>
        public class EventRaisingStreamWriter : StreamWriter
        {
            // Event that launches when String is written to the stream
            public event EventHandler<OutputEvtArgs<String>> StringWritten;

            // Pass on the construction info
            public EventRaisingStreamWriter(Stream s) : base(s) { }

            // Quick helper func to launch the event if not null
            private void LaunchEvent(String txtWritten)
            {
                if (StringWritten != null)
                    StringWritten(this, new OutputEvtArgs<string>(txtWritten));
            }

            // Launch event on overrides you want to capture...
            public override void Write(string value)
            {
                base.Write(value);
                LaunchEvent(value);
            }
            // Can make it generic as well 
            public override void Write(bool value)
            {
                base.Write(value);
                LaunchEvent(value.ToString());
            }
        }

        private object ExecuteScript(ref ActionContext context, string code)
        {

            // A fresh domain is created for every run and unloaded in finally, whether or not the
            // script succeeds.
            AppDomain domain = AppDomain.CreateDomain("AgentScriptDomain_" + Guid.NewGuid().ToString());
            try
            {
                var options = new Dictionary<string, object>();
                options["LightweightScopes"] = true;
                var engine = IronPython.Hosting.Python.CreateEngine(domain, options);

                var runtime = engine.Runtime;
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();

                // Every assembly loaded in the current domain is offered to the script; ones the
                // runtime refuses are skipped silently, and each loaded name is printed to the
                // console.
                for (var assemblyIndex = 0; assemblyIndex < assemblies.Length; assemblyIndex++)
                {
                    try
                    {
                        runtime.LoadAssembly(assemblies[assemblyIndex]);
                        Console.WriteLine("--> " + assemblies[assemblyIndex].FullName);
                    }
                    catch { }
                }


                var scope = engine.CreateScope();
                scope.SetVariable("context", context);

                var source = engine.CreateScriptSourceFromString(code, Microsoft.Scripting.SourceCodeKind.Statements);



                // Standard and error output share one stream and writer, so both reach the log
                // through OnStringWritten.
                MemoryStream stream = new MemoryStream();
                var sw = new EventRaisingStreamWriter(stream);
                // Add our event handler to play with the output
                sw.StringWritten += new EventHandler<OutputEvtArgs<String>>(OnStringWritten);
                engine.Runtime.IO.SetOutput(stream, sw);
                engine.Runtime.IO.SetErrorOutput(stream, sw);

                var output = source.Execute(scope);

                // The script worked on a copy of the context in its own AppDomain: the properties
                // it set (also on a context it rebound the variable to) are joined to the task's.
                context.Properties = scope.GetVariable<ActionContext>("context").Properties;

                return output;
            }
            finally
            {
                if (domain != null)
                    AppDomain.Unload(domain);
            }
        }

        private void OnStringWritten(Object sender, OutputEvtArgs<String> e)
        {
            // Collapses doubled carriage returns and drops one trailing line break. Example:
            // "done\r\n" logs "[PYTHON] done", while a bare "\r\n" becomes empty and is skipped.
            var line = e.Value.Replace("\r\r\n", "\r\n");
            if (line.EndsWith("\r\n")) line = line.Substring(0, line.Length - 2);
            if (string.IsNullOrEmpty(line)) return;
            Velderen.Common.Logging.Logger.WriteInfo("[PYTHON] " + line);

        }

    }
}
