/*
 * Creates a fresh WordPressClient for the given account on every GetProvider call, with no
 * caching.
 */
using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Remote.Wordpress
{
    public class DefaultWordPressProviderFactory : IWordPressProviderFactory
    {
        public WordPressClient GetProvider(WordPressAccount account)
        {
            return new WordPressClient(account);
        }
    }
}
