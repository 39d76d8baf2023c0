using System.Text.RegularExpressions;
using System.IO;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public static class EasyDitaHelper
    {
        /// <summary>
        /// The pattern matches runs of characters other than word characters and hyphens; it
        /// needs at least one such character to match.
        /// </summary>
        private static Regex _nameRegex = new Regex(@"[^\w-]+");


        public static bool IsNameValid(string name) {
            // A name is valid when it contains no character other than word characters and hyphens.
            return !_nameRegex.IsMatch(name);
        }

        public static string ToValidName(string name)
        {
            // Spaces become underscores before the filter runs, so they survive it; other
            // punctuation is removed.
            name = name.Trim().Replace(" ", "_");

            var hasExt = false;
            try
            {
                // Names with characters not allowed in paths throw here; they are then handled as
                // names without an extension.
                hasExt = Path.HasExtension(name);
            }
            catch (System.Exception)
            {
            }

            if (hasExt)
            {
                var ext = Path.GetExtension(name);
                // Only the base name is filtered, so the extension dot is kept; for example "my
                // file.v2.png" becomes "my_filev2.png".
                name = Path.GetFileNameWithoutExtension(name);

                name = _nameRegex.Replace(name, "");
                name = Path.ChangeExtension(name, ext);
            }
            else
            {
                name = _nameRegex.Replace(name, "");
            }

            return name;
        }
    }
}
