/*
 * Contract for an object whose WPF image can be read and replaced.
 */
using System.Windows.Media;

namespace SOLVARIO.UI.Data
{
    public interface IMediaImageSourceSupport
    {
        ImageSource ImageSource { get; set; }
    }
}
