/*
 * Registers the graph-backed catalog search provider by post-configuring the commerce search
 * options. One PostConfigure callback makes sure a provider entry named
 * CommerceGraphSearchProvider exists with a fixed type and parameters. It then makes that entry
 * the default provider, and adds a placeholder indexer only when none is configured. PostConfigure
 * runs after every Configure call, so these values override whatever the application set.
 */
using Mediachase.Search;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Optimizely.Commerce.GraphSearchProvider
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddCommerceGraphSearchProvider(this IServiceCollection services)
        {
            // Runs once when SearchOptions is first resolved; the list is created here when absent
            // so the lookup and Add below never see a null list.
            services.PostConfigure<SearchOptions>(so =>
            {
                if (so.SearchProviders == null)
                {
                    so.SearchProviders = new List<SearchProviderOptions>();
                }
                // Matching ignores case, so an existing entry spelled in any casing is reused and
                // rewritten rather than a second entry being added.
                var commerceGraphSearchProviderOptions = so.SearchProviders.FirstOrDefault(i => i.Name.Equals("CommerceGraphSearchProvider", StringComparison.OrdinalIgnoreCase));

                if (commerceGraphSearchProviderOptions == null)
                {
                    so.SearchProviders.Add(new SearchProviderOptions
                    {
                        Name = "CommerceGraphSearchProvider",
                        Parameters = new Dictionary<string, string>
                        {
                            { "queryBuilderType", "Optimizely.Commerce.GraphSearchProvider.Internal.GraphSearchQueryBuilder, Optimizely.Commerce.GraphSearchProvider" },
                            { "simulateFaceting", "true" }
                        },
                        Type = "Optimizely.Commerce.GraphSearchProvider.CommerceGraphSearchProvider, Optimizely.Commerce.GraphSearchProvider"
                    });
                }
                else
                {
                    // An existing entry keeps its name, but its Type and its whole Parameters
                    // dictionary are replaced, so any extra parameters it carried are dropped.
                    commerceGraphSearchProviderOptions.Type = "Optimizely.Commerce.GraphSearchProvider.CommerceGraphSearchProvider, Optimizely.Commerce.GraphSearchProvider";
                    commerceGraphSearchProviderOptions.Parameters = new Dictionary<string, string>
                    {
                            { "queryBuilderType", "Optimizely.Commerce.GraphSearchProvider.Internal.GraphSearchQueryBuilder, Optimizely.Commerce.GraphSearchProvider" },
                            { "simulateFaceting", "true" }
                    };
                }

                so.DefaultSearchProvider = "CommerceGraphSearchProvider";

                // Indexers the application already configured are left untouched; the placeholder
                // is added only to a null or empty list.
                if (so.Indexers == null || so.Indexers.Count == 0)
                {
                    so.Indexers ??= new List<SearchIndexerOptions>();
                    so.Indexers.Add(new SearchIndexerOptions()
                    {
                        Name = "No Indexer",
                        Type = "no-indexer",
                    });
                }
            });
            return services;
        }
    }
}
