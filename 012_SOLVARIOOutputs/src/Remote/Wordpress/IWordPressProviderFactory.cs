using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Remote.Wordpress
{
    /// <summary>
    /// Each client it returns is bound to the account it was given.
    /// </summary>
    public interface IWordPressProviderFactory
    {
        WordPressClient GetProvider(WordPressAccount account);
    }
}
