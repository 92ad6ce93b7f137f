/*
 * Pairs an item setting record with a count held as a long.
 */
using Galvarex.MD;

namespace Galvarex.Home
{
    internal struct ItemCount
    {
        public DItemSettingData item;
        public long count;
    }
}
