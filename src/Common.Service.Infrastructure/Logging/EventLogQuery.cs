/*
 * Looks up logged events in Elasticsearch and renders each hit as an HTML fragment. Both public
 * queries build an exact term query and pass it to ListHtmlEvents. One matches on ID against an
 * index or alias named by the caller; the other matches on referenceNumber against the alias fixed
 * at construction. ListHtmlEvents runs the search and resolves each hit's document type name to a
 * CLR type through the TypeFinder built from the supplied assemblies. It then formats the hit's
 * JSON with the humanized index name as its title. The connection settings are shared, but every
 * search builds a new client from them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Common.Support;
using Common.Support.Extensions;
using Humanizer;
using Nest;
using Newtonsoft.Json.Linq;

namespace Common.ServiceInfrastructure.Logging
{
    public class EventLogQuery
    {
        private readonly IConnectionSettingsValues _connectionSettings;
        private readonly string _aliasName;
        private readonly TypeFinder _typeFinder;

        public EventLogQuery(string aliasName, Uri elasticSearchUri, Assembly[] typeLookupAssemblies)
        {
            _aliasName = aliasName;
            _connectionSettings = new ConnectionSettings(elasticSearchUri);
            _typeFinder = new TypeFinder(typeLookupAssemblies);
        }

        public async Task<IEnumerable<string>> GetByID(string id, string eventGroupName)
        {
            // The caller's group name is the search target, so a single index or an alias covering
            // several indices both work.
            var search = new SearchRequest(eventGroupName);
            search.Query = new TermQuery
            {
                Field = "ID",
                Value = id
            };
            var searchHtml = await ListHtmlEvents(search);
            return searchHtml;
        }

        public async Task<IEnumerable<string>> GetByReferenceNumber(string referenceNumber)
        {
            var search = new SearchRequest(_aliasName);
            search.Query = new TermQuery
            {
                Field = "referenceNumber",
                Value = referenceNumber
            };
            // Results come back in the order the search hits are returned, one HTML string per
            // hit.
            var searchHtml = await ListHtmlEvents(search);
            return searchHtml;
        }

        private async Task<IEnumerable<string>> ListHtmlEvents(SearchRequest search, TypeInfo eventTypeInfo = null, string headerTagPropertyName = "header")
        {
            var client = new ElasticClient(_connectionSettings);
            var searchResponse = await client.SearchAsync<object>(search);
            var result = new List<string>();
            foreach (var hit in searchResponse.Hits)
            {
                var source = hit.Source;
                // The index name, humanized into title case, becomes the heading passed to ToHTML.
                var index = hit.Index.Humanize(LetterCasing.Title);
                var type = hit.Type;

                // Hit types are full CLR type names, which MethodCallLogger writes as the document
                // type, so the lookup depends on the assemblies given at construction.
                var hitType = _typeFinder.GetTypeFromFullName(type);
                var eventJson = JObject.FromObject(source);
                var eventType = hitType.GetTypeInfo();
                var htmlHeader = eventJson.ToHTML(index,
                    HTMLLayout.ListVertically_Block, eventType, headerTagPropertyName);
                result.Add(htmlHeader);
            }

            return result;
        }
    }
}
