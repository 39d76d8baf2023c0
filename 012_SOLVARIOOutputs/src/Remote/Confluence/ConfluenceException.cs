/*
 * Exception type that carries a message along with the inner exception that caused it.
 */
using System;

namespace SOLVARIO.Outputs.Remote.Confluence
{
    public class ConfluenceException : Exception
    {
        public ConfluenceException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
