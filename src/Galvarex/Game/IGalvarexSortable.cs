/*
 * A sortable item: it compares itself with another by a sort method and carries an index.
 */
using Galvarex.Home;

namespace Galvarex.Game
{
    public interface IGalvarexSortable
    {
        int Compare(CSortDialog.Method method, IGalvarexSortable other);
        int Index { get; set; }
    }
}
