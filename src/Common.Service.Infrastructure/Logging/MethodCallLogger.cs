/*
 * Writes one Elasticsearch document per logged method call, using one index per method, with every
 * index grouped under a shared alias. Each call builds a client and derives the index name from
 * the method name and the optional prefix. It creates that index with the alias and an automapped
 * TParameter mapping unless the index is confirmed to exist. It then adds the alias if it is
 * missing. Finally it stores the parameter object under a new GUID id, using the object's runtime
 * full type name as the document type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elasticsearch.Net;
using Humanizer;
using Nest;

namespace Common.ServiceInfrastructure.Logging
{
    public class MethodCallLogger : IMethodCallLogger
    {
        private readonly ConnectionSettings _elasticConnectionSettings;
        private readonly string _groupNameAlias;
        private readonly string _indexNamePrefix;

        public MethodCallLogger(string groupNameAlias, Uri elasticSearchUri, string indexNamePrefix)
        {
            _elasticConnectionSettings = ElasticConnectionFactory.GetDefaultConnectionSettings(elasticSearchUri);
            _groupNameAlias = groupNameAlias;
            _indexNamePrefix = indexNamePrefix;
        }

        public async Task LogMethodCall<TParameter>(string methodName, TParameter parameterObject)
            where TParameter : class
        {
            var client = new ElasticClient(_elasticConnectionSettings);

            // A null parameterObject throws here, before any Elasticsearch request is made.
            var parameterTypeFullName = parameterObject.GetType().FullName;

            // For example, prefix "Orders" and method "PlaceOrder" give "Orders-placeorder", which
            // Underscore turns into "orders_placeorder" and Dasherize into "orders-placeorder".
            // With no prefix, the result is just "placeorder".
            var indexName = string.IsNullOrWhiteSpace(_indexNamePrefix)
                ? methodName.ToLower()
                : $"{_indexNamePrefix}-{methodName.ToLower()}".Underscore().Dasherize();

            ExistsResponse indexExistsResult = null;
            // Any failure of the existence check is swallowed and leaves the result null, which is
            // then treated the same as a missing index.
            try
            {
                indexExistsResult = await client.Indices.ExistsAsync(new IndexExistsRequest(Indices.Parse(indexName)));
            }
            catch
            {
            }

            if (indexExistsResult == null || !indexExistsResult.Exists)
            {
                //ensure the index exists with the mappings
                await client.Indices.CreateAsync(indexName,
                    index => index.Index(indexName)
                        .Aliases(an => an.Alias(_groupNameAlias))
                        .Map<TParameter>(x => x
                            .AutoMap()));
            }
            // This covers indices that already existed but were never attached to the group alias,
            // because creation only sets the alias on new indices.
            var aliasExistsResult = await client.Indices.AliasExistsAsync(_groupNameAlias, exists => exists.Index(indexName));
            if (!aliasExistsResult.Exists)
            {
                // Add existing index to the index group
                await client.Indices.BulkAliasAsync(new BulkAliasDescriptor()
                    .Add(@add => @add
                        .Alias(_groupNameAlias)
                        .Index(indexName)));
            }

            await client.LowLevel.IndexUsingTypeAsync<IndexResponse>(indexName, parameterTypeFullName,
                Guid.NewGuid().ToString(), PostData.Serializable(parameterObject));
        }
    }
}
