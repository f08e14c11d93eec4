namespace DalriVan
{
    /// <summary>Kućni računar: vježba teorije za vozački (test bez ocjene).</summary>
    public static class Pc
    {
        public static void Open() => Autoskola.OpenTheory(false);
    }
}
