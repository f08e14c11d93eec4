/*
 * Enums for quest progress and place kinds, where Dom and Zgrada alias Kuca and Stan.
 */
namespace DalriVan
{
    public enum QuestState { Zakljucana, Dostupna, Aktivna, Zavrsena, Neuspjesna }

    public enum PlaceKind { Kuca, Stan, Prodavnica, Kladionica, Kafana, AutoSalon, Autoskola, Hotel, Policija, Agencija, Dom = Kuca, Zgrada = Stan, None = -1 }
}
