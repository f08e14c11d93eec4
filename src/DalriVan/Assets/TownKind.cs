/*
 * Integer codes for the kinds of settlement, numbered 0 to 2.
 */
namespace DalriVan
{
    /// <summary>Vrsta naselja (Town.kind).</summary>
    public static class TownKind
    {
        public const int Selo = 0, Varos = 1, Grad = 2;
    }
}
