using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Scripting.Hosting;
using Xunit;

namespace Velderen.Scripting.Tests
{
    public class ScriptingManagerTests
    {
        [Fact]
        public void RunsStatementsAndScriptFilesWithVariablesFromCSharp()
        {
            var scope = ScriptingManager.Engine.CreateScope();
            scope.SetVariable("a", 2);
            ScriptingManager.ExecuteStringOrFile("b = a * 21", scope);
            Assert.Equal(42, scope.GetVariable<int>("b"));

            string file = Path.Combine(Path.GetTempPath(), "double.py");
            File.WriteAllText(file, "result = value * 2\n");
            scope.SetVariable("value", "ab");
            ScriptingManager.ExecuteFile(file, scope);
            Assert.Equal("abab", scope.GetVariable<string>("result"));

            Assert.Equal(7, ScriptingManager.Evaluate<int>("x", 3, "x + 4"));
        }

        [Fact]
        public void ExecuteReturnsTheResultTheCodeAssigns()
        {
            Assert.Equal(10, ScriptingManager.Execute<int>("x", "result", 0, 5, "result = x * 2"));
        }

        [Fact]
        public void RunsAScriptFileGivenBesideTheAssemblyOrByAbsolutePath()
        {
            var scope = ScriptingManager.Engine.CreateScope();
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(ScriptingManager).Assembly.Location), "beside.py"), "near = 1\n");
            ScriptingManager.ExecuteStringOrFile("./beside.py", scope);
            Assert.Equal(1, scope.GetVariable<int>("near"));

            string absolute = Path.Combine(Path.GetTempPath(), "absolute.py");
            File.WriteAllText(absolute, "far = 2\n");
            ScriptingManager.ExecuteStringOrFile(absolute, scope);
            Assert.Equal(2, scope.GetVariable<int>("far"));
        }

        [Fact]
        public void ThreadsThatStartTheEngineTogetherShareOneEngine()
        {
            // The race is run a few times, so that one lucky schedule does not hide a second engine.
            for (int round = 0; round < 5; round++)
            {
                ScriptingManager.Engine = null;
                var engines = new ScriptEngine[4];
                var threads = new Thread[engines.Length];
                var barrier = new Barrier(engines.Length);
                for (int i = 0; i < threads.Length; i++)
                {
                    int n = i;
                    threads[n] = new Thread(() => { barrier.SignalAndWait(); engines[n] = ScriptingManager.Engine; });
                    threads[n].Start();
                }
                foreach (var thread in threads)
                    thread.Join();

                Assert.Single(engines.Distinct());
            }
        }
    }
}
