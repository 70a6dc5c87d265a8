using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FusionClass;
using Xunit;

/// <summary>
/// The rules the jobs rest on: the reply cache, the log rotation, reading a sale, and the period
/// reports' error branch.
/// </summary>
[Collection("Controller")]
public class RuleTests
{
    /// <summary>
    /// The same fixture object for every class in the collection, holding one StandIn process and
    /// at most one open FusionInterop.
    /// </summary>
    private ControllerFixture m_fixture;

    /// <summary>
    /// xUnit passes in the collection's single ControllerFixture; the class keeps it rather than
    /// building its own.
    /// </summary>
    public RuleTests(ControllerFixture p_fixture)
    {
        m_fixture = p_fixture;
    }

    [Fact]
    public void CacheFilesEachReplyUnderItsModuleAndServesTheMatchingRequest()
    {
        CacheHandler cache = new CacheHandler();
        // reply, the request it answers, a request it must not answer
        FusionMsg[][] cases = {
            new[] { Msg("EVT_PUMP_STATUS_CHANGE_ID_002", "ST", "IDLE"), Msg("REQ_PUMP_STATUS_ID_002"), Msg("REQ_PUMP_STATUS_ID_001") },
            new[] { Msg("RES_PUMP_GET_LAST_SALE_ID_002", "PM", "2", "SA", "40"), Msg("REQ_PUMP_GET_LAST_SALE_ID_002"), Msg("REQ_PUMP_GET_LAST_SALE_ID_003") },
            new[] { Msg("EVT_PUMP_PRICE_LEVEL_ID_003", "LV", "2"), Msg("REQ_PUMP_GET_PRICE_LEVEL_ID_003"), Msg("REQ_PUMP_GET_PRICE_LEVEL_ID_002") },
            new[] { Msg("EVT_VIR_READER_STATUS_CHANGE_ID_001", "ST", "VI_PRESENT"), Msg("REQ_VIR_STATUS_ID_001"), Msg("REQ_VIR_STATUS_ID_002") },
            new[] { Msg("RES_GET_SALE_DETAIL", "RC", "OK", "SA", "41"), Msg("REQ_GET_SALE_DETAIL", "SID", "41"), Msg("REQ_GET_SALE_DETAIL", "SID", "42") },
            new[] { Msg("RES_GET_TANK_DELIVERY", "RC", "OK", "DID", "9"), Msg("REQ_GET_TANK_DELIVERY", "DID", "9"), Msg("REQ_GET_TANK_DELIVERY", "DID", "8") },
            new[] { Msg("RES_LAST_TANK_DELIVERY_ID_004", "ST", "OK"), Msg("REQ_LAST_TANK_DELIVERY_ID_004"), Msg("REQ_LAST_TANK_DELIVERY_ID_001") },
            new[] { Msg("RES_FCRT_PUMPS_CONFIG", "PUMPS", "1"), Msg("REQ_FCRT_PUMPS_CONFIG"), Msg("REQ_FCRT_GRADES_CONFIG") },
            new[] { Msg("RES_FCRT_GRADES_CONFIG", "GRADES", "1"), Msg("REQ_FCRT_GRADES_CONFIG"), Msg("REQ_GET_FUSION_VERSION") },
            new[] { Msg("RES_FCRT_GET_GRAL_CONFIG", "TWTY", "STANDALONE"), Msg("REQ_FCRT_GET_GRAL_CONFIG"), Msg("REQ_FCRT_PRODUCTS_CONFIG") },
            new[] { Msg("RES_GET_FUSION_VERSION", "BIN", "1"), Msg("REQ_GET_FUSION_VERSION"), Msg("REQ_FCRT_PRODUCTS_CONFIG") },
            new[] { Msg("RES_FCRT_PRODUCTS_CONFIG", "PRODS", "1"), Msg("REQ_FCRT_PRODUCTS_CONFIG"), Msg("REQ_TANK_INFO_ID_001") },
            new[] { Msg("RES_TANK_INFO_ID_001", "TK", "1"), Msg("REQ_TANK_INFO_ID_001"), Msg("REQ_TANK_INFO_ID_002") },
        };
        // One cache serves all cases, so replies filed by earlier cases stay filed. The order
        // matters: each third request, such as REQ_FCRT_GRADES_CONFIG in the pumps case, is
        // checked before the case that files its reply. Reordering the rows could make a miss a
        // hit.
        foreach (FusionMsg[] oneCase in cases)
        {
            Assert.Null(cache.get(oneCase[1]));
            cache.update(oneCase[0]);
            // Same, not Equal: the cache is expected to hand back the very object that was filed.
            Assert.Same(oneCase[0], cache.get(oneCase[1]));
            Assert.Null(cache.get(oneCase[2]));
        }
        // Once read, a last tank delivery and a reply with no module of its own are gone.
        Assert.Null(cache.get(Msg("REQ_LAST_TANK_DELIVERY_ID_004")));
        Assert.Null(cache.get(Msg("REQ_TANK_INFO_ID_001")));
        // getFTMode yields the TWTY value of the general configuration filed in the loop, an entry
        // still present after its read, unlike the two above.
        Assert.Equal("STANDALONE", cache.getFTMode());
    }

    [Fact]
    public void CacheDropsThePumpsConfigurationAndPriceLevelsOnNewPrices()
    {
        CacheHandler cache = new CacheHandler();
        cache.update(Msg("RES_FCRT_PUMPS_CONFIG", "PUMPS", "1"));
        cache.update(Msg("RES_FCRT_GRADES_CONFIG", "GRADES", "1"));
        cache.update(Msg("EVT_PUMP_PRICE_LEVEL_ID_001", "LV", "1"));
        // The event carries no parameters. It is expected to clear the pumps configuration and the
        // price level of pump 1 but leave the grades configuration filed.
        cache.update(Msg("EVT_NEW_PRICES_LOADED"));
        Assert.Null(cache.get(Msg("REQ_FCRT_PUMPS_CONFIG")));
        Assert.Null(cache.get(Msg("REQ_PUMP_GET_PRICE_LEVEL_ID_001")));
        Assert.NotNull(cache.get(Msg("REQ_FCRT_GRADES_CONFIG")));
    }

    [Fact]
    public void CacheDropsASaleDetailWhenTheSaleEnds()
    {
        CacheHandler cache = new CacheHandler();
        string[] endings = { "EVT_PUMP_NEW_TRANSACTION_ID_001", "EVT_PAYMENT_SALE_CLEARED" };
        // Each pass refiles sale 7 in the same cache, so each ending event is checked on its own
        // against a freshly filed detail.
        foreach (string ending in endings)
        {
            cache.update(Msg("RES_GET_SALE_DETAIL", "RC", "OK", "SA", "7", "PM", "1"));
            Assert.NotNull(cache.get(Msg("REQ_GET_SALE_DETAIL", "SID", "7")));
            // The ending event carries the same SA 7 and PM 1 as the detail filed just before.
            cache.update(Msg(ending, "SA", "7", "PM", "1"));
            Assert.Null(cache.get(Msg("REQ_GET_SALE_DETAIL", "SID", "7")));
        }
        // A detail the controller could not give is not filed.
        cache.update(Msg("RES_GET_SALE_DETAIL", "RC", "ERROR", "SA", "8"));
        Assert.Null(cache.get(Msg("REQ_GET_SALE_DETAIL", "SID", "8")));
    }

    [Fact]
    public void LogRotatesBySizeAndKeepsTheNewestBackups()
    {
        // Disconnect also deletes FTIps.txt and waits 3.5 seconds before the log files are set up.
        m_fixture.Disconnect();
        // Seven older backups whose names, read as digits after the underscore, are out of order;
        // older[1] has the highest digits.
        string[] older = { "FusionClass_20240101000000000.log.gz", "FusionClass_20250101000000000.log.gz", "FusionClass_20230101000000000.log.gz",
                           "FusionClass_20190101000000000.log.gz", "FusionClass_20210101000000000.log.gz", "FusionClass_20200101000000000.log.gz",
                           "FusionClass_20220101000000000.log.gz" };
        foreach (string name in older)
        {
            File.WriteAllText(name, "old");
        }
        // With one byte past 1024 × 1024 characters, a size limit of 1 at megabyte scale is
        // exceeded, so the first write is expected to rotate and keep two backup slots.
        File.WriteAllText("logenabled.bin", "LOG_SIZE:1\nBACKUP_SLOTS:2\n");
        File.WriteAllText("FusionClass.log", new string('x', 1024 * 1024 + 1));
        try
        {
            Log.getInstance().LogInfo("after the rotation");

            string[] backups = Directory.GetFiles(".", "FusionClass*gz");
            Array.Sort(backups);
            // Of the seven seeded backups plus the new one, only two remain: the highest-named
            // seeded one and the new one, whose name sorts after it.
            Assert.Equal(2, backups.Length);
            Assert.EndsWith(older[1], backups[0]);
            // The second backup after sorting is the new one; decompressed, it must hold all 1024
            // × 1024 + 1 characters of the rotated log.
            using (StreamReader reader = new StreamReader(new GZipStream(File.OpenRead(backups[1]), CompressionMode.Decompress)))
            {
                Assert.Equal(1024 * 1024 + 1, reader.ReadToEnd().Length);
            }
            string log = File.ReadAllText("FusionClass.log");
            Assert.Contains("after the rotation", log);
            // The fresh log holds the new line but none of the rotated filler.
            Assert.DoesNotContain("xxx", log);

            // Under the size nothing rotates.
            Log.getInstance().LogInfo("no rotation");
            // The new log is far under the limit, so the second write leaves the backup count at
            // two.
            Assert.Equal(2, Directory.GetFiles(".", "FusionClass*gz").Length);
        }
        finally
        {
            // Runs even after a failed assertion, so later facts and the next Log setup do not
            // find these files.
            RemoveLogFiles();
        }
    }

    [Fact]
    public void LogRotatesDailyWhenLastWrittenOnAnEarlierDay()
    {
        m_fixture.Disconnect();
        // A 10-byte log is far below a limit of 5, so only the LOG_DAILY rule can cause the
        // rotation checked here.
        File.WriteAllText("logenabled.bin", "LOG_SIZE:5\nLOG_DAILY:true\nBACKUP_SLOTS:5\n");
        File.WriteAllText("FusionClass.log", "yesterday\n");
        // Backdating the last write by a day is what triggers the daily rule on the next write.
        File.SetLastWriteTime("FusionClass.log", DateTime.Now.AddDays(-1));
        try
        {
            Log.getInstance().LogInfo("today");
            Assert.Single(Directory.GetFiles(".", "FusionClass*gz"));
            Assert.DoesNotContain("yesterday", File.ReadAllText("FusionClass.log"));
        }
        finally
        {
            RemoveLogFiles();
        }
    }

    [Fact]
    public void SaleReadFromAMessageKeepsNothingOfTheSaleBefore()
    {
        FusionSale sale = new FusionSale();
        // The payment info holds two attributes joined by '~'. The lookup below uses "maplate" in
        // lower case and still expects X.
        sale.SetSale(Msg("RES_GET_SALE_DETAIL", "PM", "2", "SA", "77", "SHF", "5", "IVO", "10.5", "PRA", "12.25", "PAY_IN", "TAG=A1~MAPLATE=X").Serialize());
        // The preset amount is formatted with the invariant culture so 12.25 does not print as
        // 12,25 under a comma culture.
        Assert.Equal("2 77 5 10.5 12.25 X", sale.GetPumpNr() + " " + sale.GetSaleID() + " " + sale.GetShiftID() + " " + sale.GetInitialVolume() + " " +
                     sale.GetPresetAmount().ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + sale.GetPaymentInfoAttribute("maplate"));

        // A second read with only SA 78 must reset everything else.
        sale.SetSale(Msg("RES_GET_SALE_DETAIL", "SA", "78").Serialize());
        // Expected as pump 0, sale 78, shift 0, an empty initial volume (hence two spaces), preset
        // 0 and empty payment info.
        Assert.Equal("0 78 0  0 ", sale.GetPumpNr() + " " + sale.GetSaleID() + " " + sale.GetShiftID() + " " + sale.GetInitialVolume() + " " +
                     sale.GetPresetAmount() + " " + sale.GetPaymentInfo());
    }

    [Fact]
    public void PeriodReportWithoutOkStatusCarriesTheMessage()
    {
        FusionClassInterop.FusionInterop fusion = m_fixture.Connect();
        string info = "earlier";
        // For period 99 the sample data answers without an OK status. The call still returns true,
        // and info is overwritten with the ST value followed by the message.
        Assert.True(fusion.PeriodSalesbySaleType("S", "99", "", ref info));
        Assert.Equal("ST=ERROR|PERIOD_NOT_FOUND|", info);
        info = null;
        // For period 11 the call returns false, and info, set to null just before, stays null.
        Assert.False(fusion.PeriodSalesbySaleType("S", "11", "", ref info));
        Assert.Null(info);
    }

    [Fact]
    public void MessageWithAFieldWithoutValueKeepsItsOtherFields()
    {
        // FLAG has no '=' and no value; parsing must skip it and still find SM after it.
        FusionMsg msg = new FusionMsg("00045|5|2||POST|RES_PUMP_GET_INFO_ID_001|||FLAG|SM=FULLSERVICE||^");
        Assert.Equal("RES_PUMP_GET_INFO_ID_001 FULLSERVICE", msg.getEventType() + " " + msg.GetParameter("SM"));
    }

    [Fact]
    public void ReplyWithItsHeaderSplitAcrossReadsIsReadWhole()
    {
        m_fixture.Disconnect();
        TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.6"), FusionSettings.port);
        listener.Start();
        TcpClient controller = null;
        // Answers the first request, the general configuration, in two writes, the first three
        // characters of the header apart from the rest.
        Thread answer = new Thread(() =>
        {
            controller = listener.AcceptTcpClient();
            NetworkStream stream = controller.GetStream();
            byte[] header = new byte[8];
            // The first five ASCII characters of the 8-byte header are parsed as the length of the
            // rest of the request, which is read and dropped.
            stream.ReadExactly(header, 0, 8);
            stream.ReadExactly(new byte[int.Parse(Encoding.ASCII.GetString(header, 0, 5))]);
            byte[] reply = Encoding.ASCII.GetBytes(Msg("RES_FCRT_GET_GRAL_CONFIG", "TWTY", "STANDALONE").Serialize());
            // Three bytes, a 300 ms pause, then the rest, so the library's first read sees only
            // part of the header.
            stream.Write(reply, 0, 3);
            Thread.Sleep(300);
            stream.Write(reply, 3, reply.Length - 3);
        });
        answer.Start();
        FusionClassInterop.FusionInterop fusion = new FusionClassInterop.FusionInterop();
        try
        {
            fusion.Connection("127.0.0.6");
            // Waits until the whole reply has been written before the twins type is asked for.
            answer.Join();
            string type = string.Empty, ip = string.Empty;
            Assert.True(fusion.GetFusionTwinsType(ref type, ref ip));
            Assert.Equal("STANDALONE", type);
        }
        finally
        {
            // Close also sleeps and deletes FTIps.txt; the listener and accepted client are then
            // released.
            ControllerFixture.Close(fusion);
            listener.Stop();
            // Null if the test failed before the listener accepted a connection.
            if (controller != null)
            {
                controller.Close();
            }
        }
    }

    /// <summary>
    /// File.Delete raises no error for a file that does not exist, so this works whether or not
    /// rotation ran.
    /// </summary>
    private static void RemoveLogFiles()
    {
        File.Delete("logenabled.bin");
        File.Delete("FusionClass.log");
        foreach (string name in Directory.GetFiles(".", "FusionClass*gz"))
        {
            File.Delete(name);
        }
    }

    /// <summary>
    /// Arguments alternate key then value, added in that order. An odd count makes the last
    /// p_keysAndValues[i + 1] read past the end.
    /// </summary>
    private static FusionMsg Msg(string p_strEvent, params string[] p_keysAndValues)
    {
        FusionMsg retVal = new FusionMsg();
        retVal.setEventType(p_strEvent);
        for (int i = 0; i < p_keysAndValues.Length; i += 2)
        {
            retVal.addParameter(p_keysAndValues[i], p_keysAndValues[i + 1]);
        }
        return retVal;
    }
}
