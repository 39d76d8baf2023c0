/*
 * Abstract base for a step's media; it holds no data of its own.
 */
namespace SOLVARIO.Common.Data
{
    public abstract class DocumentArticleMedia
    {
        protected DocumentArticleMedia()
        {
        }
    }
}
