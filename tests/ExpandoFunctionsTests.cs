/*
 * Checks that ToExpando turns JSON into nested dynamic members and that ToJson and Flatten write
 * such an object back as text.
 */
using System.Dynamic;
using ExpandoExtensions;
using Xunit;

namespace WiFiSensorCloudAPITest.Tests
{
    public class ExpandoFunctionsTests
    {
        [Fact]
        public void ExpandoHelpersReadNestedJsonAndWriteItBack()
        {
            dynamic device = "{\"name\":\"Lab\",\"unit\":{\"symbol\":\"C\"},\"channels\":[{\"label\":\"T\"}],\"readings\":[\"21.5\"]}".ToExpando();
            Assert.Equal("Lab", (string)device.name);
            Assert.Equal("C", (string)device.unit.symbol);
            Assert.Equal("T", (string)device.channels[0].label);
            // A bare string inside an array is expected under a member named Unknown, and an empty
            // string is expected to parse to null.
            Assert.Equal("21.5", (string)device.readings[0].Unknown);
            Assert.Null("".ToExpando());

            ExpandoObject summary = "{\"name\":\"Lab\",\"unit\":{\"symbol\":\"C\"},\"count\":2}".ToExpando();
            Assert.Equal("{\"name\": \"Lab\",\"unit\": {\"symbol\": \"C\"},\"count\": 2}", summary.ToJson());
            // Unlike ToJson, Flatten is expected to leave top-level names unquoted and to write
            // nested objects with no space after the colon.
            Assert.Equal("{name: \"Lab\",unit: {\"symbol\":\"C\"},count: 2}", summary.Flatten());
            Assert.Equal("{\"channels\": [{\"label\": \"T\"}]}", "{\"channels\":[{\"label\":\"T\"}]}".ToExpando().ToJson());
        }
    }
}
