namespace Ixnovik.Constants
{
    /// <summary>
    /// Order gives the numeric values 0 to 5, so reordering changes any stored integer.
    /// </summary>
    public enum PairKeysStatus
    {
        Unpaired,
        PrimaryKeyPaired,
        ForeignKeysPaired,
        AllPaired,
        PrimaryKeyNotPaired,
        ForeignKeysNotPaired
    }
}
