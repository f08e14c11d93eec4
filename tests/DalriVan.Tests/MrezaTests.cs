/*
 * Network tests run over local UDP: a dedicated server answering list queries, the saved server
 * list, and a host that takes in a guest who sends raw text packets. Every test starts from
 * Igra.Cisto, and those that host end with Net.Leave in a finally block, which stops the session
 * before the next test. The packets are text fields separated by |.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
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
        // The address is stored without the surrounding spaces.
        ServerList.Add("Kod Mirze", " 127.0.0.1:7777 ");
        Assert.Contains(("Kod Mirze", "127.0.0.1:7777"), ServerList.Load());
        ServerList.Remove("127.0.0.1:7777");
        Assert.Empty(ServerList.Load());
    }

    // Gost (drugi Player, ovdje goli UDP) uđe kod domaćina: njegov lik se pojavi i hoda za pomacima, chat stiže na ekran.
    [Fact]
    public void DomacinVidiGostaKakoHodaIPise()
    {
        Igra.Cisto();
        Assert.Equal("", Net.Host("Domacin", 47792));
        try
        {
            Engine.LoadScene("Igra");
            Engine.Run(3, Igra.Korak);
            Engine.Click("IMAM 18+");
            Assert.Contains("Ti si domaćin. Prijatelji se spajaju na:", Engine.ScreenText());
            using var gost = new UdpClient(0);
            // Sends the text as UTF-8 to the host's port on loopback.
            void Salji(string m) { var b = Encoding.UTF8.GetBytes(m); gost.Send(b, b.Length, new IPEndPoint(IPAddress.Loopback, 47792)); }
            // 10 s igre, koliko i domaćin čeka tihog gosta
            void Cekaj(System.Func<bool> uslov)
            {
                // At most 600 frames, which is 10 s at 1/60 s per frame.
                for (int i = 0; i < 600 && !uslov(); i++) Engine.Frame(Igra.Korak);
                Assert.True(uslov());
            }

            Salji("HELLO|2|Gost|");
            Cekaj(() => Net.Players.Count == 2);
            // A position update for player 2 at x = 10, z = 30.
            Salji("STATE|2|10.00|0.00|30.00|90.0|walk|3.00|0.00|0");
            Cekaj(() => GameObject.Find("Igrac_2") != null);
            var lik = GameObject.Find("Igrac_2").transform;
            Assert.Equal(10f, lik.position.x, 2);
            Igra.Sekunde(0.5f);
            Salji("STATE|2|12.00|0.00|30.00|90.0|walk|3.00|0.00|0");
            // The figure moves over several frames, so the test waits until x passes 11.9 on its
            // way to 12.
            Cekaj(() => lik.position.x > 11.9f);

            Salji("CHAT|2|zdravo");
            Cekaj(() => Engine.ScreenText().Contains("Gost: zdravo"));
            Assert.Contains("2 igrača: Domacin, Gost", Engine.ScreenText());
        }
        finally { Net.Leave(); }
    }
}
