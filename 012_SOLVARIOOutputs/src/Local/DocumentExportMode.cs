namespace SOLVARIO.Outputs.Local
{
    /// <summary>
    /// What a DocumentExporter exports; Undefined is the invalid default.
    /// </summary>
    public enum DocumentExportMode
    {
        Undefined,
        Article,
        Manual
    }
}
