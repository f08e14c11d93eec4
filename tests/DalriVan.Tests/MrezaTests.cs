using DalriVan;
using UnityEngine;
using Xunit;

public class MrezaTests
{
    [Fact]
    public void NamjenskiServerOdgovaraNaUpitListe()
    {
        Igra.Cisto();
        Assert.Equal("", Net.HostDedicated("Moj server", 47791, "tajna", 16));
        try
        {
            var q = ServerList.Query("127.0.0.1:47791");
            while (!q.IsCompleted) Engine.Frame(Igra.Korak);
            Assert.True(q.Result.online, q.Result.status);
            Assert.Equal("Moj server", q.Result.name);
            Assert.Equal(0, q.Result.players);
            Assert.True(q.Result.password);
        }
        finally { Net.Leave(); }
    }

    [Fact]
    public void ListaServeraDodajIUkloni()
    {
        Igra.Cisto();
        ServerList.Add("Kod Mirze", " 127.0.0.1:7777 ");
        Assert.Contains(("Kod Mirze", "127.0.0.1:7777"), ServerList.Load());
        ServerList.Remove("127.0.0.1:7777");
        Assert.Empty(ServerList.Load());
    }
}
