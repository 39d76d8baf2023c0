using SOLVARIO.Common.Data;
using SOLVARIO.Outputs.Remote.Wordpress;

namespace SOLVARIO.Outputs.Remote.HowTo
{
    public interface IHowToProviderFactory
    {
        /// <summary>
        /// Returns the concrete WordPressClient, not an interface as the other factories do.
        /// </summary>
        WordPressClient GetProvider(HowToAccount account);
    }
}
