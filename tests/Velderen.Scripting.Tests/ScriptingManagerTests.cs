using System.IO;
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
    }
}
