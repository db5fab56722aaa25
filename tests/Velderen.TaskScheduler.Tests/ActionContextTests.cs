using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Velderen.TaskScheduler.Actions;
using Xunit;

namespace Velderen.TaskScheduler.Tests
{
    public class ActionContextTests
    {
        [Fact]
        public void ContextCrossesAppDomainsWithoutItsSyncObject()
        {
            var context = new ActionContext { Properties = new Hashtable { { "Folder", "in" } }, Subscription = "<a />", SyncObject = new object() };
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, context);
            stream.Position = 0;

            var copy = (ActionContext)new BinaryFormatter().Deserialize(stream);

            Assert.Equal("in", copy.Properties["Folder"]);
            Assert.Equal("<a />", copy.Subscription);
            Assert.Null(copy.SyncObject);
        }
    }
}
