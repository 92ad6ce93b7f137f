/// <summary>
/// Gives a rarity rank as an integer through GetRank.
/// </summary>
internal interface IRarityData
{
    int GetRank();
}
