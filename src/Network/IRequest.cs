/*
 * Shared HTTP request contract: each request supplies its path and builds its payload as a string.
 */
namespace Network
{
    namespace API
    {
        /// <summary>
        /// http requestの共通I/F
        /// </summary>
        public interface IRequest
        {
            string Path { get; }
            string GetPayload();
        }
    }
}
