/*
 * Serves both factory interfaces with one client type. A HowTo account is converted to a WordPress
 * account and handled by the WordPress overload, so each call returns a new WordPressClient.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Remote.Wordpress;

namespace SOLVARIO.Outputs.Remote.HowTo
{
    public class DefaultHowToProviderFactory : IHowToProviderFactory, IWordPressProviderFactory
    {
        public WordPressClient GetProvider(HowToAccount account)
        {
            return GetProvider(account.ToWordpressAccount());
        }

        public WordPressClient GetProvider(WordPressAccount account)
        {
            return new WordPressClient(account);
        }
    }
}
