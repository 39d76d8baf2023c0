namespace SOLVARIO.Common.Log
{
    /// <summary>The signed-in ValteVik account of the licence service.</summary>
    public class ValteVikUser
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }

    /// <summary>What an unlicensed user may still do for free.</summary>
    public class FreeFeaturesInfo
    {
        public int ExportPublishCount { get; set; }
    }
}
