/*
 * Keeps one static CDebugDB instance, created when the type initializes.
 */
namespace Galvarex.DebugDB
{
    public class CDebugDB
    {
        private static CDebugDB m_Instance = new CDebugDB();
    }
}
