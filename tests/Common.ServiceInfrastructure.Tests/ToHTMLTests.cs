/*
 * Checks the HTML that ToHTML builds from a JSON object and a type that declares the properties to
 * show.
 */
using System.Reflection;
using Common.Support.Extensions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Common.ServiceInfrastructure.Tests
{
    public class ToHTMLTests
    {
        public class Rendered
        {
            public string Name { get; set; }
            public string Missing { get; set; }
            public object Items { get; set; }
        }

        [Fact]
        public void ToHTML_ListsHeaderThenDeclaredPropertiesEncoded()
        {
            // NAME differs in case from Name, Missing has no key, and header is not a property of
            // Rendered, so only Name and Items follow the header.
            var obj = JObject.Parse("{\"items\":[1,{\"a\":\"b\"}],\"header\":\"Top\",\"NAME\":\"<x> & y\"}");

            var html = obj.ToHTML("A & B", HTMLLayout.ListVertically_Block, typeof(Rendered).GetTypeInfo(), "header");

            Assert.Equal("<div><h1>A &amp; B</h1><header>Top</header>"
                + "<div><b>Name</b>: &lt;x&gt; &amp; y</div>"
                + "<div><b>Items</b>: [1,{&quot;a&quot;:&quot;b&quot;}]</div></div>", html);
        }
    }
}
