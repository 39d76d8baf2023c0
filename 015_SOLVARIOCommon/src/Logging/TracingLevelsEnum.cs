/*
 * Five tracing levels, implicitly numbered 0 (Debug) through 4 (Fatal).
 */
namespace SOLVARIO.Common.Logging
{
    public enum TracingLevelsEnum
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
