/*
 * An observable model with no members of its own.
 */
using GalaSoft.MvvmLight;

namespace BelreVia.Metro.Models
{
    public class FileMenuOptionsModel : ObservableObject
    {
         
    }
}
