/*
 * Declares a single parameterless Play operation for implementers to supply.
 */
namespace BelreVia.Metro.Services {
    public interface ISoundManager {
        void Play();
    }
}
