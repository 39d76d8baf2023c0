/*
 * Creates a new EasyDitaAPI client for the given account on every call.
 */
using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class DefaultEasyDitaProviderFactory : IEasyDitaProviderFactory
    {
        public IEasyDitaAPI GetProvider(EasyDitaAccount account)
        {
            return new EasyDitaAPI(account);
        }
    }
}
