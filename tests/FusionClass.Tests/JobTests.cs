/*
 * Calls the library through FusionInterop and Fusion against a controller reached through the
 * shared ControllerFixture. Each test then checks the values handed back by ref and the requests
 * the controller recorded, read with Received, WaitForReceived and Lines. Most tests reuse the
 * connection from m_fixture.Connect(); those that need their own connection, address or controller
 * call m_fixture.Disconnect() first and end with ControllerFixture.Close. xUnit runs the tests of
 * the "Controller" collection one at a time, so no two of them talk to the controller at once. The
 * expected strings follow the controller's sample data, so changing that data means changing them.
 */
using System.Collections;
using System.Runtime.InteropServices;
using FusionClass;
using FusionClassInterop;
using Xunit;

/// <summary>
/// One test for each job of the library, called as a point-of-sale program calls it, against the
/// stand-in controller with the sample forecourt of stubs/forecourt.txt.
/// </summary>
[Collection("Controller")]
public class JobTests
{
    /// <summary>
    /// Gives access to the running controller and its record of received messages, and to the
    /// connect, disconnect and restart helpers used below.
    /// </summary>
    private ControllerFixture m_fixture;

    /// <summary>
    /// xUnit passes the collection's fixture in through this constructor.
    /// </summary>
    public JobTests(ControllerFixture p_fixture)
    {
        m_fixture = p_fixture;
    }

    [Fact]
    public void Job01_ConnectKeepAliveReconnectAndClose()
    {
        // The fixture's connection is dropped first because this test makes, restarts and closes
        // connections of its own.
        m_fixture.Disconnect();
        FusionInterop fusion = new FusionInterop();
        fusion.FusionConnect(ControllerFixture.Address);
        Assert.True(fusion.ConnectionStatus());
        Fusion direct = new Fusion();
        direct.Connection(ControllerFixture.Address);
        // 800 ms is above the 500 ms floor that Mistakes_TimeoutUnder500IsRefused checks, so it
        // must be accepted and read back unchanged.
        Assert.True(direct.SetTimeout(800));
        Assert.Equal(800, direct.GetTimeout());
        // Echo gives 1 when the controller answers; it is tried on both the Fusion and the
        // FusionInterop object.
        Assert.Equal(1, direct.Echo());
        Assert.Equal(1, fusion.Echo());
        m_fixture.Controller.WaitForReceived("ECHO");

        // Nothing sent for 60 s: the library sends an echo by itself.
        int echoes = m_fixture.Controller.Received("ECHO").Count;
        // echoes is counted after the explicit echoes, so only a later, unprompted echo can raise
        // the count; 70000 ms leaves 10 s on top of the 60 s idle time.
        Assert.True(StandIn.WaitFor(() => m_fixture.Controller.Received("ECHO").Count > echoes, 70000), "no background echo");

        // The controller drops; the library notices on its next sends and reconnects by itself
        // with an emptied cache, so the general configuration is asked for again.
        int pumps = 0;
        // The count is read once before the restart so the general configuration is already known
        // when the controller drops.
        Assert.True(fusion.GetPumpsCount(ref pumps));
        m_fixture.RestartController();
        // The lambda sends a PumpOpen on each poll, since the drop is only seen on a send, and the
        // wait ends once ConnectionStatus is false.
        Assert.True(StandIn.WaitFor(() => { fusion.PumpOpen(1); return !fusion.ConnectionStatus(); }, 5000));
        Assert.True(StandIn.WaitFor(() => fusion.ConnectionStatus(), 5000), "not reconnected by itself");
        Thread.Sleep(3500);
        // Connection is called while already connected; the test expects it to leave a working
        // connection with the three pumps of the sample data.
        fusion.Connection(ControllerFixture.Address);
        Assert.True(fusion.ConnectionStatus());
        Assert.True(fusion.GetPumpsCount(ref pumps));
        Assert.Equal(3, pumps);
        Assert.NotEmpty(m_fixture.Controller.Received("REQ_FCRT_GET_GRAL_CONFIG"));

        // Closed and opened again at once: the loop of the closed connection has ended.
        File.WriteAllText("logenabled.bin", "LOG_SIZE:5\n");
        // Writing logenabled.bin turns the diagnostic log on, as Job16 shows, so the Close below
        // is logged; the finally block removes both files so later tests run with the log off.
        try
        {
            fusion.Close();
            fusion.Connection(ControllerFixture.Address);
            Assert.True(fusion.ConnectionStatus());
            Assert.Contains("Thread Main loop finished", File.ReadAllText("FusionClass.log"));
        }
        finally
        {
            File.Delete("logenabled.bin");
            File.Delete("FusionClass.log");
        }

        // After Dispose, ConnectionStatus is expected to turn false within 5 s.
        fusion.Dispose();
        Assert.True(StandIn.WaitFor(() => !fusion.ConnectionStatus(), 5000));
        ControllerFixture.Close(null);
    }

    [Fact]
    public void Job02_PumpCommandsAreSent()
    {
        FusionInterop fusion = m_fixture.Connect();
        // Starting from "x" lets the next check prove that PumpAuthorization overwrote message
        // with an empty string.
        string message = "x";
        Assert.Equal(1, fusion.PumpAuthorization(1, 1, ref message));
        Assert.Equal(string.Empty, message);
        Assert.Equal(1, fusion.PumpDeAuthorization(1));
        Assert.Equal(1, fusion.PumpPause(2));
        Assert.Equal(1, fusion.PumpReauthorize(2));
        Assert.Equal(1, fusion.PumpOpen(3));
        Assert.Equal(1, fusion.PumpClose(3));
        Assert.Equal(1, fusion.PumpClearPreset(1));
        // The terminal commands are called on a Fusion object with its own connection to the same
        // address.
        Fusion terminals = new Fusion();
        terminals.Connection(ControllerFixture.Address);
        Assert.Equal(1, terminals.TerminalOpen(4));
        Assert.Equal(1, terminals.TerminalClose(4));

        // Each event name ends in the device number padded to three digits: pump 1 gives _ID_001
        // and terminal 4 gives _ID_004.
        string[] sent = { "REQ_PUMP_AUTH_ID_001", "REQ_PUMP_DEAUTH_ID_001", "REQ_PUMP_PAUSE_ID_002", "REQ_PUMP_REAUTH_ID_002",
                          "REQ_PUMP_OPEN_ID_003", "REQ_PUMP_CLOSE_ID_003", "REQ_PUMP_CLEAR_PRESET_ID_001",
                          "REQ_TERMINAL_OPEN_ID_004", "REQ_TERMINAL_CLOSE_ID_004" };
        // Each expected request is waited for in turn.
        foreach (string evType in sent)
        {
            m_fixture.Controller.WaitForReceived(evType);
        }
    }

    [Fact]
    public unsafe void Job03_PresetsAreSent()
    {
        FusionInterop fusion = m_fixture.Connect();
        // Each preset goes to its own pump, 11 to 17, so its request can be picked out by event
        // name.
        Assert.Equal(1, fusion.PumpPreset(11, "MONEY", "20.00", 1, 5001, "CARD=1"));
        // Called without the last argument, PAY_IN is expected empty, hence the trailing bar in
        // '10|VOLUME|2|5002|'.
        Assert.Equal(1, fusion.PumpPreset(12, "VOLUME", "10", 2, 5002));
        Assert.Equal(1, fusion.PumpCustomPreset(13, "MONEY", "15.00", "2", 5003, "CARD=2"));
        // An empty hose string gives an empty HO, seen as '16.00||5004'.
        Assert.Equal(1, fusion.PumpCustomPreset(14, "MONEY", "16.00", "", 5004));
        Fusion direct = new Fusion();
        direct.Connection(ControllerFixture.Address);
        // PumpPresetGrade sends its number as GR, not HO.
        Assert.Equal(1, direct.PumpPresetGrade(15, "VOLUME", "30", 3, 5005));
        // The value is passed as a NUL-terminated ANSI string in unmanaged memory; one buffer
        // serves both calls and is freed only after the second.
        IntPtr value = Marshal.StringToHGlobalAnsi("12.5");
        // Here the preset type is numeric: 1 is expected to send VOLUME and 2 to send MONEY, and a
        // payment id of 0 leaves PAY_PID empty, as the checks for pumps 16 and 17 show.
        Assert.Equal(1, direct.PumpPresetU(16, 1, (sbyte*)value, 2, 5006));
        Assert.Equal(1, direct.PumpPresetGradeU(17, 2, (sbyte*)value, 1, 0));
        Marshal.FreeHGlobal(value);

        FusionMsg preset = m_fixture.Controller.WaitForReceived("REQ_PUMP_PRESET_ID_011");
        Assert.Equal("20.00|MONEY|1|5001|CARD=1", Fields(preset, "VA", "TY", "HO", "PAY_PID", "PAY_IN"));
        Assert.Equal("10|VOLUME|2|5002|", Fields(m_fixture.Controller.WaitForReceived("REQ_PUMP_PRESET_ID_012"), "VA", "TY", "HO", "PAY_PID", "PAY_IN"));
        Assert.Equal("15.00|2|CARD=2", Fields(m_fixture.Controller.WaitForReceived("REQ_PUMP_PRESET_ID_013"), "VA", "HO", "PAY_IN"));
        Assert.Equal("16.00||5004", Fields(m_fixture.Controller.WaitForReceived("REQ_PUMP_PRESET_ID_014"), "VA", "HO", "PAY_PID"));
        Assert.Equal("30|VOLUME|3", Fields(m_fixture.Controller.WaitForReceived("REQ_PUMP_PRESET_ID_015"), "VA", "TY", "GR"));
        Assert.Equal("12.5|VOLUME|2|5006", Fields(m_fixture.Controller.WaitForReceived("REQ_PUMP_PRESET_ID_016"), "VA", "TY", "HO", "PAY_PID"));
        Assert.Equal("12.5|MONEY|1|", Fields(m_fixture.Controller.WaitForReceived("REQ_PUMP_PRESET_ID_017"), "VA", "TY", "GR", "PAY_PID"));
    }

    [Fact]
    public void Job04_PumpAndForecourtStatus()
    {
        FusionInterop fusion = m_fixture.Connect();
        string status = string.Empty, subStatus = string.Empty, hose = string.Empty, grade = string.Empty;
        Assert.Equal(1, fusion.PumpStatus(1, ref status, ref subStatus));
        Assert.Equal("IDLE READY", status + " " + subStatus);
        // PumpStatusDetail also returns hose and grade, here hose 2 and grade 3 for pump 2.
        Assert.Equal(1, fusion.PumpStatusDetail(2, ref status, ref subStatus, ref hose, ref grade));
        Assert.Equal("CALLING NOZZLE_UP 2 3", status + " " + subStatus + " " + hose + " " + grade);

        // Pump 2 reports its hose, so the grade comes from the configuration.
        string color = string.Empty, name = string.Empty;
        // hose and grade are cleared so the values checked next must come from
        // PumpStatusWithGrade, not from PumpStatusDetail.
        hose = string.Empty;
        grade = string.Empty;
        Assert.Equal(1, fusion.PumpStatusWithGrade(2, ref status, ref subStatus, ref hose, ref grade, ref color, ref name));
        Assert.Equal("2 3 Black Diesel", hose + " " + grade + " " + color + " " + name);
        // Pump 3 reports only its grade, so the hose carrying it is found in the configuration.
        color = string.Empty;
        name = string.Empty;
        // hose is not cleared here, so the 1 checked for pump 3 has to overwrite pump 2's hose 2.
        Assert.Equal(1, fusion.PumpStatusWithGrade(3, ref status, ref subStatus, ref hose, ref grade, ref color, ref name));
        Assert.Equal("FUELLING 1 3 Black Diesel", status + " " + hose + " " + grade + " " + color + " " + name);

        string forecourt = string.Empty;
        Assert.Equal(1, fusion.ForecourtStatus(ref forecourt));
        Assert.Equal("159", forecourt);
        string mode = string.Empty;
        Assert.Equal(1, fusion.GetServiceMode(1, ref mode));
        Assert.Equal("FULLSERVICE", mode);
    }

    [Fact]
    public void Job05_DeliveryProgress()
    {
        FusionInterop fusion = m_fixture.Connect();
        string amount = string.Empty, volume = string.Empty, ppu = string.Empty, gradeName = string.Empty, gradeColor = string.Empty;
        int grade = 0, hose = 0;
        // In this call, grade comes before hose among the ref arguments.
        Assert.Equal(1, fusion.GetDeliveryProgress(3, ref amount, ref volume, ref ppu, ref grade, ref hose));
        Assert.Equal("12.40 8.74 1.419 3 1", amount + " " + volume + " " + ppu + " " + grade + " " + hose);
        grade = 0;
        // Here hose comes before grade, the reverse of GetDeliveryProgress; grade was reset to 0
        // so the 3 checked next is set by this call.
        Assert.Equal(1, fusion.GetDeliveryProgressWithGrade(3, ref amount, ref volume, ref ppu, ref hose, ref grade, ref gradeName, ref gradeColor));
        Assert.Equal("3 Diesel Black", grade + " " + gradeName + " " + gradeColor);
    }

    [Fact]
    public void Job06_Totalizers()
    {
        FusionInterop fusion = m_fixture.Connect();
        string volume = string.Empty, money = string.Empty;
        Assert.Equal(1, fusion.GetTotalizers(1, 2, ref volume, ref money));
        Assert.Equal("80211.10 130663.88", volume + " " + money);
    }

    [Fact]
    public void Job07_Prices()
    {
        FusionInterop fusion = m_fixture.Connect();
        // GetPriceLevel returns the level itself, not a status code.
        Assert.Equal(2, fusion.GetPriceLevel(3));
        string price = string.Empty;
        Assert.Equal(1, fusion.GetPrice(1, 2, ref price));
        Assert.Equal("1.629", price);
        string message = "x";
        int pid = 0;
        Assert.Equal(1, fusion.SetPrice(2, 1, "1.659", ref message, ref pid));
        Assert.Equal(1, fusion.SetPriceLevel(2, 2));
        // SetPrice(2, 1, "1.659") is expected to become the first entry of a price-change request,
        // with its arguments in G01NR, G01LV and G01PR.
        Assert.Equal("2|1|1.659", Fields(m_fixture.Controller.WaitForReceived("REQ_PRICES_SET_NEW_PRICE_CHANGE"), "G01NR", "G01LV", "G01PR"));
        // SetPriceLevel(2, 2) puts pump 2 in the event name and sends the level as LV.
        Assert.Equal("2", m_fixture.Controller.WaitForReceived("REQ_PUMP_SET_PRICE_LEVEL_ID_002").GetParameter("LV"));
    }

    [Fact]
    public void Job08_ForecourtConfiguration()
    {
        FusionInterop fusion = m_fixture.Connect();
        int pumps = 0, configId = 0;
        Assert.True(fusion.GetPumpsCount(ref pumps));
        Assert.Equal(3, pumps);
        Assert.True(fusion.GetConfigurationID(ref configId));
        Assert.Equal(7, configId);

        int hoses = 0, priceLevel = 0, physicalId = 0, gradeNr = 0;
        string loopId = string.Empty, ppu = string.Empty, tanks = string.Empty;
        Assert.True(fusion.GetPumpInfo(3, ref hoses, ref priceLevel, ref physicalId, ref loopId));
        // For pump 3 the sample data gives one hose, price level 2, physical id 3 and loop L2.
        Assert.Equal("1 2 3 L2", hoses + " " + priceLevel + " " + physicalId + " " + loopId);
        int pump = 1;
        // pump goes in by ref; pump 1 is expected to have 2 hoses.
        Assert.True(fusion.GetPumpHoses(ref pump, ref hoses));
        Assert.Equal(2, hoses);
        Assert.True(fusion.GetHose(1, 2, ref ppu, ref tanks, ref gradeNr));
        Assert.Equal("1.629 2 2", ppu + " " + tanks + " " + gradeNr);
        // The pump's last hose, by its logical id.
        Assert.True(fusion.GetHoseByLogicalID(2, 22, ref ppu, ref tanks, ref gradeNr));
        Assert.Equal("1.389 3 3", ppu + " " + tanks + " " + gradeNr);
        // 31 is not a logical hose id of pump 2, so the lookup fails.
        Assert.False(fusion.GetHoseByLogicalID(2, 31, ref ppu, ref tanks, ref gradeNr));
        pump = 0;
        // Pump 0 matches no pump and gives false.
        Assert.False(fusion.GetPumpHoses(ref pump, ref hoses));

        string gradeName = string.Empty, gradeColor = string.Empty;
        Assert.True(fusion.GetGrade(2, ref gradeName));
        Assert.Equal("Premium", gradeName);
        Assert.True(fusion.GetGradeColor(1, ref gradeName, ref gradeColor));
        Assert.Equal("Regular Green", gradeName + " " + gradeColor);
        // Grades read again into the same forecourt replace the ones before.
        FusionForecourt forecourt = new FusionForecourt();
        // SetGrades parses a whole serialized reply; it is called on forecourt and also given
        // forecourt by ref.
        Assert.True(forecourt.SetGrades("00000|5|2||POST|RES_FCRT_GRADES_CONFIG|||GRADES=1|G001GNR=1|G001DES=Regular||^", ref forecourt));
        Assert.True(forecourt.SetGrades("00000|5|2||POST|RES_FCRT_GRADES_CONFIG|||GRADES=1|G001GNR=1|G001DES=Super||^", ref forecourt));
        Assert.Equal("Super", forecourt.GetGradeDetail(1).m_gradeDescription);

        int products = 0;
        string productId = string.Empty, productNr = string.Empty, description = string.Empty, type = string.Empty;
        // With several products, each ref string holds one value per product joined with ';' in
        // the same order, so UL95 pairs with 1 and DSL with 3.
        Assert.True(fusion.GetFCRTProducts(ref products, ref productId, ref productNr, ref description, ref type));
        Assert.Equal("2 UL95;DSL 1;3 Unleaded 95;Diesel FUEL;FUEL", products + " " + productId + " " + productNr + " " + description + " " + type);

        string mac = string.Empty, bin = string.Empty, hardware = string.Empty, os = string.Empty;
        Assert.True(fusion.GetFusionVersionInfo(ref mac, ref bin, ref hardware, ref os));
        Assert.Equal("02:00:00:00:00:01 4.2.1 B3 Linux", mac + " " + bin + " " + hardware + " " + os);

        string twinsType = string.Empty, twinsIp = string.Empty;
        Assert.True(fusion.GetFusionTwinsType(ref twinsType, ref twinsIp));
        // With no twin configured, the IP string carries a message instead of an address.
        Assert.Equal("STANDALONE|Fusion Twins not configured", twinsType + "|" + twinsIp);
    }

    [Fact]
    public void Job09_Sales()
    {
        FusionInterop fusion = m_fixture.Connect();
        int saleId = 101, pumpNr = 0, hoseNr = 0, gradeNr = 0, priceLevel = 0;
        string volume = "", amount = "", ppu = "", type = "", initDate = "", initTime = "", date = "", time = "", paymentType = "", paymentInfo = "";
        string volIni = "", volFin = "", atcvo = "", avgtm = "", atcivo = "", atcfvo = "";
        double preset = 0;
        // This longest GetSale overload also returns the start date and time and six more volume
        // fields; the later calls use shorter overloads of the same read.
        Assert.Equal(1, fusion.GetSale(ref saleId, ref pumpNr, ref hoseNr, ref gradeNr, ref volume, ref amount, ref ppu, ref priceLevel, ref type,
                                       ref initDate, ref initTime, ref date, ref time, ref preset, ref paymentType, ref paymentInfo,
                                       ref volIni, ref volFin, ref atcvo, ref avgtm, ref atcivo, ref atcfvo));
        Assert.Equal("1 1 1 20.56 30.00 1.459 1 PREPAY 2026-12-13 08:01:10 2026-12-13 08:03:40 30 CASH TAG=ATT7 152319.69 152340.25 20.49 14.2 152300.11 152320.60",
                     string.Join(" ", pumpNr, hoseNr, gradeNr, volume, amount, ppu, priceLevel, type, initDate, initTime, date, time, preset,
                                 paymentType, paymentInfo, volIni, volFin, atcvo, avgtm, atcivo, atcfvo));
        // saleId is passed by ref, so it is set again before each call.
        saleId = 102;
        Assert.Equal(1, fusion.GetSale(ref saleId, ref pumpNr, ref hoseNr, ref gradeNr, ref volume, ref amount, ref ppu, ref priceLevel, ref type,
                                       ref date, ref time, ref preset, ref paymentType, ref paymentInfo, ref volIni, ref volFin, ref atcvo, ref avgtm, ref atcivo, ref atcfvo));
        Assert.Equal("2 FLEET 80171.10", pumpNr + " " + paymentType + " " + volIni);
        saleId = 103;
        Assert.Equal(1, fusion.GetSale(ref saleId, ref pumpNr, ref hoseNr, ref gradeNr, ref volume, ref amount, ref ppu, ref priceLevel, ref type,
                                       ref date, ref time, ref preset, ref paymentType, ref paymentInfo, ref volIni, ref volFin));
        Assert.Equal("3 5510.00", pumpNr + " " + volFin);
        saleId = 101;
        // This overload has no pump number; grade 1 and volume 20.56 are sale 101's again.
        Assert.Equal(1, fusion.GetSale(ref saleId, ref hoseNr, ref gradeNr, ref volume, ref amount, ref ppu, ref priceLevel, ref type,
                                       ref date, ref time, ref preset, ref paymentType, ref paymentInfo));
        Assert.Equal("1 20.56", gradeNr + " " + volume);

        string lastSaleId = "", presetText = "", alarm = "", initialVolume = "", finalVolume = "";
        long shiftId = 0;
        // This GetLastSale form adds the shift id, the start and end volumes and an alarm field;
        // for pump 1 the last sale is 101 in shift 12.
        Assert.Equal(1, fusion.GetLastSale(1, ref lastSaleId, ref shiftId, ref hoseNr, ref gradeNr, ref volume, ref amount, ref ppu, ref priceLevel,
                                           ref initialVolume, ref finalVolume, ref type, ref date, ref time, ref presetText, ref paymentType,
                                           ref alarm, ref paymentInfo, ref atcvo, ref avgtm, ref atcivo, ref atcfvo));
        Assert.Equal("101 12 152340.25 0", lastSaleId + " " + shiftId + " " + finalVolume + " " + alarm);
        // Pump 2's last sale has no meter volumes, so its sale detail is read as well.
        Assert.Equal(1, fusion.GetLastSale(2, ref lastSaleId, ref hoseNr, ref gradeNr, ref volume, ref amount, ref ppu, ref priceLevel,
                                           ref type, ref date, ref time, ref presetText, ref paymentType, ref paymentInfo));
        Assert.Equal("102 POSTPAY 08:14:30", lastSaleId + " " + type + " " + time);

        int lastPump = 0;
        // GetLastSaleOnFusion also reports which pump made the most recent sale: pump 3 with sale
        // 103 in the sample data.
        Assert.Equal(1, fusion.GetLastSaleOnFusion(ref lastPump, ref lastSaleId, ref shiftId, ref hoseNr, ref gradeNr, ref volume, ref amount, ref ppu,
                                                   ref priceLevel, ref initialVolume, ref finalVolume, ref type, ref date, ref time, ref presetText,
                                                   ref paymentType, ref alarm, ref paymentInfo, ref atcvo, ref avgtm, ref atcivo, ref atcfvo));
        Assert.Equal("3 103 5500.00 5510.00 CARD", lastPump + " " + lastSaleId + " " + initialVolume + " " + finalVolume + " " + paymentType);

        string unpayMessage = string.Empty, unpayStatus = string.Empty;
        // UnPaySale returns 1 with the controller's message and status in the refs, and its
        // request must reach the controller.
        Assert.Equal(1, fusion.UnPaySale(101, 1, ref unpayMessage, ref unpayStatus));
        Assert.Equal("Sale unpaid OK", unpayMessage + " " + unpayStatus);
        m_fixture.Controller.WaitForReceived("REQ_PAYMENT_UNPAY_SALE");
        saleId = 101;
        string error = "", errorCode = "";
        // ClearSale sends the sale id and its two strings as SA, TY and AT.
        Assert.True(fusion.ClearSale(ref saleId, "PAID", "CASH", ref error, ref errorCode));
        Assert.Equal("101|PAID|CASH", Fields(m_fixture.Controller.WaitForReceived("REQ_PAYMENT_CLEAR_SALE"), "SA", "TY", "AT"));

        string value = string.Empty;
        // The attribute is looked up by name in sale 102's payment info.
        Assert.True(fusion.GetPaymentInfoAttribute(102, "maplate", ref value));
        Assert.Equal("ABC123", value);
        string attendant = "", vehicle = "", driver = "", plate = "", driverId = "", odometer = "";
        Assert.Equal(1, fusion.GetMultipleAuthData(102, ref attendant, ref vehicle, ref driver, ref plate, ref driverId, ref odometer));
        Assert.Equal("Ann VAN12 Bob ABC123 D55 120500", string.Join(" ", attendant, vehicle, driver, plate, driverId, odometer));

        Fusion direct = new Fusion();
        direct.Connection(ControllerFixture.Address);
        FusionSale sale = new FusionSale();
        // grade starts null and GetPaf1Sale must fill it, since its description is read right
        // after.
        FusionGrade grade = null;
        string attendantId = string.Empty;
        Assert.Equal(1, direct.GetPaf1Sale(102, ref sale, ref grade, ref attendantId));
        Assert.Equal("102 Diesel ATT9", sale.GetSaleID() + " " + grade.m_gradeDescription + " " + attendantId);
    }

    [Fact]
    public void Job10_PumpTests()
    {
        FusionInterop fusion = m_fixture.Connect();
        // tank starts at 2 and is passed by ref; that starting value is what the request's TANK
        // field is expected to carry.
        int pump = 0, tank = 2;
        string status = string.Empty, message = string.Empty;
        Assert.True(fusion.SetSaleAsPumpTest(101, ref pump, ref status, ref message));
        Assert.Equal("1 OK Sale set as pump test", pump + " " + status + " " + message);
        Assert.True(fusion.SetSaleAsPumpTestWithReturnToTank(102, ref pump, ref status, ref message, ref tank));
        // Any recorded REQ_PAYMENT_PUMP_TEST with SA 102 and TANK 2 satisfies the check.
        Assert.Contains(m_fixture.Controller.Received("REQ_PAYMENT_PUMP_TEST"), m => m.GetParameter("SA") == "102" && m.GetParameter("TANK") == "2");
        Assert.True(fusion.ClearPumpTest(101, ref pump, ref status, ref message));
        Assert.Equal("OK Pump test cleared", status + " " + message);
    }

    [Fact]
    public void Job11_VehicleIdentificationReaders()
    {
        FusionInterop fusion = m_fixture.Connect();
        Assert.Equal(1, fusion.StartReadVIR(1));
        Assert.Equal(1, fusion.StopReadVIR(1));
        m_fixture.Controller.WaitForReceived("REQ_VIR_START_READ_ID_001");
        m_fixture.Controller.WaitForReceived("REQ_VIR_STOP_READ_ID_001");
        string readerId = string.Empty;
        // The reader's status comes back as the return value, and its reading comes back through
        // readerId.
        Assert.Equal("VI_PRESENT", fusion.VIRStatusRequest(1, ref readerId));
        Assert.Equal("TAG4411", readerId);
    }

    [Fact]
    public void Job12_Tanks()
    {
        FusionInterop fusion = m_fixture.Connect();
        int product = 0;
        string capacity = "", unit = "", temperatureUnit = "", fuelHeight = "", fuelVolume = "", fuelTemperature = "";
        string waterHeight = "", waterVolume = "", alarms = "", measureDate = "", measureTime = "";
        Assert.Equal(1, fusion.ATGInfo(1, ref product, ref capacity, ref unit, ref temperatureUnit, ref fuelHeight, ref fuelVolume,
                                       ref fuelTemperature, ref waterHeight, ref waterVolume, ref alarms, ref measureDate, ref measureTime));
        Assert.Equal("1 20000 LITRES CELSIUS 1520 12500 18.5 20 15 NONE 2026-12-13 08:30:00",
                     string.Join(" ", product, capacity, unit, temperatureUnit, fuelHeight, fuelVolume, fuelTemperature, waterHeight,
                                 waterVolume, alarms, measureDate, measureTime));

        string tankId = "", fph = "", fpv = "", fwh = "", fwl = "", ft = "", fpvtc = "", dv = "", dvtc = "", ipt = "", iph = "", ipv = "";
        string iwh = "", iwv = "", ipvtc = "", endDate = "", endTime = "", startDate = "", startTime = "", source = "", status = "";
        int tankCount = 0;
        // Delivery 55 spans two tanks, so per-tank values come joined with ';', e.g. tankId '1;3'
        // with count 2 and dv '5000;6000'.
        Assert.True(fusion.GetTankDeliveryById(55, ref tankId, ref tankCount, ref fph, ref fpv, ref fwh, ref fwl, ref ft, ref fpvtc, ref dv,
                                               ref dvtc, ref ipt, ref iph, ref ipv, ref iwh, ref iwv, ref ipvtc, ref endDate, ref endTime,
                                               ref startDate, ref startTime, ref source, ref status));
        Assert.Equal("1;3 2 5000;6000 4990;5985 7500;3000 12500;9000 17.9;17.0 2026-12-12 22:00:00 22:40:00 ATG COMPLETED",
                     string.Join(" ", tankId, tankCount, dv, dvtc, ipv, fpv, ipt, startDate, startTime, endTime, source, status));

        // deliveryId is a boxed int, and its ToString gives the 55 checked below.
        ValueType deliveryId = 0;
        Assert.True(fusion.GetLastTankDelivery(1, ref deliveryId, ref fph, ref fpv, ref fwh, ref fwl, ref ft, ref fpvtc, ref dv, ref dvtc,
                                               ref ipt, ref iph, ref ipv, ref iwh, ref iwv, ref ipvtc, ref endDate, ref endTime,
                                               ref startDate, ref startTime, ref source, ref status));
        // The last delivery of tank 1 is expected to be delivery 55.
        Assert.Equal("55 5000 900 1520 COMPLETED", deliveryId + " " + dv + " " + iph + " " + fph + " " + status);
    }

    [Fact]
    public void Job13_ShiftsAndPeriodReports()
    {
        FusionInterop fusion = m_fixture.Connect();
        string st = "", message = "", errorCode = "", pid = "", periodType = "";
        // ShiftClose("S") returns the status, message, new period id and period type through refs.
        Assert.True(fusion.ShiftClose("S", ref st, ref message, ref errorCode, ref pid, ref periodType));
        Assert.Equal("OK Period closed 12 S", st + " " + message + " " + pid + " " + periodType);
        Fusion direct = new Fusion();
        direct.Connection(ControllerFixture.Address);
        // closes is the count before the call, so the entry at that index is taken as the request
        // ClosePeriodRequest sent, whose PT must be D.
        int closes = m_fixture.Controller.Received("REQ_SHIFT_CLOSE_PERIOD").Count;
        Assert.Equal(1, direct.ClosePeriodRequest("D"));
        Assert.Equal("D", m_fixture.Controller.Received("REQ_SHIFT_CLOSE_PERIOD")[closes].GetParameter("PT"));

        string info = string.Empty;
        Assert.True(fusion.PeriodStatusRequest(ref info));
        Assert.Equal("SID=12|SSD=2026-12-13|SST=06:00:00|STI=OPEN|DID=340|DSD=2026-12-13|DST=00:00:00|DTI=OPEN|MSD=2026-12-01|MST=00:00:00|MTI=OPEN|YSD=2026-01-01|YST=00:00:00|YTI=OPEN|", info);
        info = string.Empty;
        // Period 11 of type S is requested by SID and PT.
        Assert.True(fusion.PeriodStatusRequestByID(ref info, 11, "S"));
        Assert.Equal("SID=11|SSD=2026-12-12|SST=06:00:00|STI=CLOSED|STF=2026-12-13|SFD=2026-12-13|SFT=06:00:00|PT=S|ST=OK|MSG=|", info);
        Assert.Equal("11|S", Fields(m_fixture.Controller.WaitForReceived("REQ_SHIFT_PERIOD_STATUS_BY_ID"), "SID", "PT"));

        // The pte text 'CASH||CARD' is expected to be split on '|' with the empty part dropped:
        // CASH and CARD go out as PTE_001 and PTE_002, and PTEC counts 2.
        Assert.True(fusion.PeriodSalesByGrade("S", "11", "CASH||CARD", ref info));
        Assert.Equal("ST=OK|PT=S|PID=11|QT=2|G1NR=1|G1MN=Regular|G1VO=1520.40|G2NR=3|G2MN=Diesel|G2VO=980.10|", info);
        Assert.Equal("S|11|CASH|CARD|2", Fields(m_fixture.Controller.WaitForReceived("REQ_SHIFT_PERIOD_SALES_BY_GRADE"), "PT", "PID", "PTE_001", "PTE_002", "PTEC"));
        // Each report also has an overload without pte, expected to start the same way.
        Assert.True(fusion.PeriodSalesByGrade("S", "11", ref info));
        Assert.StartsWith("ST=OK|PT=S|PID=11|QT=2|G1NR=1|", info);
        // Keys after QT follow ordinal order, so T1AM, T1TY and T1VO come before T2AM.
        Assert.True(fusion.PeriodSalesbySaleType("S", "11", "", ref info));
        Assert.Equal("ST=OK|PT=S|PID=11|QT=2|T1AM=2610.00|T1TY=PREPAY|T1VO=1800.00|T2AM=1015.72|T2TY=POSTPAY|T2VO=700.50|", info);
        Assert.True(fusion.PeriodSalesbySaleType("S", "11", ref info));
        Assert.StartsWith("ST=OK|PT=S|PID=11|QT=2|T1AM=2610.00|", info);
        Assert.True(fusion.PeriodSalesByGradeSalesByHoseAndType("S", "11", "", ref info));
        Assert.Equal("ST=OK|PT=S|PID=11|QT=1|H1HO=1|H1PM=1|H1VO=820.00|", info);
        Assert.True(fusion.PeriodSalesByGradeSalesByHoseAndType("S", "11", ref info));
        Assert.StartsWith("ST=OK|PT=S|PID=11|QT=1|H1HO=1|", info);
        Assert.True(fusion.PeriodSalesByPaymentType("S", "11", "CASH", ref info));
        Assert.Equal("ST=OK|PT=S|PID=11|QT=2|P1AM=1200.00|P1TY=CASH|P2AM=2425.72|P2TY=CARD|", info);
        // A single pte value is expected both as PTE and as PTE_001, with PTEC 1.
        Assert.Equal("CASH|CASH|1", Fields(m_fixture.Controller.WaitForReceived("REQ_SHIFT_PERIOD_SALES_BY_PAYMENT_TYPE"), "PTE", "PTE_001", "PTEC"));
        Assert.True(fusion.PeriodSalesByPaymentType("S", "11", ref info));
        Assert.StartsWith("ST=OK|PT=S|PID=11|QT=2|P1AM=1200.00|", info);
        // Ordinal order puts P1AM, P1ST and P1TY in that order, since A < S < T.
        Assert.True(fusion.PeriodSalesByPaymentSaleTypes("S", "11", "", ref info));
        Assert.Equal("ST=OK|PT=S|PID=11|QT=1|P1AM=1200.00|P1ST=PREPAY|P1TY=CASH|", info);
    }

    [Fact]
    public void Job14_CardAcceptanceNetwork()
    {
        FusionInterop fusion = m_fixture.Connect();
        string authCode = "", invoice = "", responseCode = "", responseText = "";
        Assert.True(fusion.KeepAliveAn());
        // AuthorizeAn takes the transaction fields in a fixed order and returns the authorisation
        // code, invoice and response through the last four refs.
        Assert.True(fusion.AuthorizeAn("POS", "1", "1.0", 7, "POS", "M1", "2.0", "FLEET", "SWIPE", 2, 8001, "20261213", "081500", "TRACK2",
                                       "UL95", "1.459", "0", "30.00", "20.56", "", "30.00", "L", "EUR", "3", "12", "", "", "",
                                       ref authCode, ref invoice, ref responseCode, ref responseText));
        Assert.Equal("A77120 INV-0042 00 APPROVED", authCode + " " + invoice + " " + responseCode + " " + responseText);
        // Of the arguments, 7, 2, 8001 and 'TRACK2' are expected in TI, PUN, TSN and PT.
        Assert.Equal("7|2|8001|TRACK2", Fields(m_fixture.Controller.WaitForReceived("REQ_AUTH_AN"), "TI", "PUN", "TSN", "PT"));
        // authCode from AuthorizeAn is passed on, and CompletionAn must send it as ACOD.
        Assert.True(fusion.CompletionAn("POS", "1", "1.0", 7, "POS", "M1", "2.0", "FLEET", "SWIPE", 2, 8001, "20261213", "081900", "TRACK2",
                                        "UL95", "1.459", "0", "30.00", "20.56", "", "30.00", "L", "EUR", "3", "12", "", "", "", authCode,
                                        ref invoice, ref responseCode, ref responseText));
        Assert.Equal("INV-0042 00 COMPLETED", invoice + " " + responseCode + " " + responseText);
        Assert.Equal("A77120", m_fixture.Controller.WaitForReceived("REQ_COMPL_AN").GetParameter("ACOD"));
        Assert.True(fusion.TagValidationAn());
        Assert.True(fusion.CancelationAn("POS", "1", "1.0", 7, "POS", "M1", "2.0", "FLEET", "SWIPE", 2, 8001, "20261213", "082000"));
        // A required field left empty: nothing is sent.
        int cancels = m_fixture.Controller.Received("REQ_CANCEL_AN").Count;
        // Here the ninth argument, 'SWIPE' above, is empty, so the call gives false and the
        // REQ_CANCEL_AN count stays the same.
        Assert.False(fusion.CancelationAn("POS", "1", "1.0", 7, "POS", "M1", "2.0", "FLEET", "", 2, 8001, "20261213", "082000"));
        Assert.Equal(cancels, m_fixture.Controller.Received("REQ_CANCEL_AN").Count);
    }

    [Fact]
    public void Job15_TwinsSwitchToTheSlaveAndBackToTheMaster()
    {
        // The fixture's connection is dropped because this test connects to two controllers of its
        // own.
        m_fixture.Disconnect();
        string master = "127.0.0.2", slave = "127.0.0.3";
        // Each data file names the other controller as the twin partner.
        string masterData = WriteTwinData("master.txt", "MASTER", slave);
        string slaveData = WriteTwinData("slave.txt", "SLAVE", master);
        StandIn masterController = new StandIn(masterData, master);
        StandIn slaveController = new StandIn(slaveData, slave);
        FusionInterop fusion = new FusionInterop();
        try
        {
            fusion.Connection(master);
            // 500 ms is the lowest timeout SetTimeout accepts.
            fusion.SetTimeout(500);
            string type = string.Empty, ip = string.Empty;
            Assert.True(fusion.GetFusionTwinsType(ref type, ref ip));
            Assert.Equal("MASTER " + slave, type + " " + ip);
            // FTIps.txt is expected to list both controllers with their roles, master first; the
            // wait of up to 10 s allows for the file being written after the call.
            Assert.True(StandIn.WaitFor(() => File.Exists("FTIps.txt") && File.ReadAllText("FTIps.txt").Contains("SLAVE:" + slave), 10000), "FTIps.txt not written");
            Assert.Equal(new[] { "MASTER:" + master, "SLAVE:" + slave }, File.ReadAllLines("FTIps.txt"));

            // The master fails: the library goes on with the slave.
            masterController.Dispose();
            // Each poll sends a PumpOpen so the failure is noticed, and up to 15 s are allowed for
            // the request to show up at the slave.
            Assert.True(StandIn.WaitFor(() => { fusion.PumpOpen(1); return slaveController.Received("REQ_PUMP_OPEN_ID_001").Count > 0; }, 15000), "not switched to the slave");
            int pumps = 0;
            Assert.True(fusion.GetPumpsCount(ref pumps));
            // The pump configuration is expected to be requested from the slave, not served from
            // what was read from the master.
            Assert.NotEmpty(slaveController.Received("REQ_FCRT_PUMPS_CONFIG"));

            // The master returns: within a minute the library is back on it.
            masterController = new StandIn(masterData, master);
            // 75000 ms gives the one-minute return 15 s of slack; a general-configuration request
            // at the master shows that the library reconnected there.
            Assert.True(StandIn.WaitFor(() => masterController.Received("REQ_FCRT_GET_GRAL_CONFIG").Count > 0, 75000), "not back on the master");
            Assert.True(StandIn.WaitFor(() => fusion.ConnectionStatus(), 5000));
            fusion.PumpClose(1);
            masterController.WaitForReceived("REQ_PUMP_CLOSE_ID_001");
        }
        finally
        {
            // The connection is closed before the controllers are disposed; by then
            // masterController may be the second instance.
            ControllerFixture.Close(fusion);
            masterController.Dispose();
            slaveController.Dispose();
        }
    }

    [Fact]
    public void Job16_DiagnosticLogOnlyWhileEnabled()
    {
        m_fixture.Disconnect();
        // The log file is deleted first, so its absence after the count read shows that nothing
        // was logged while logenabled.bin was missing.
        File.Delete("FusionClass.log");
        FusionInterop fusion = m_fixture.Connect();
        int pumps = 0;
        Assert.True(fusion.GetPumpsCount(ref pumps));
        Assert.False(File.Exists("FusionClass.log"));

        // With logenabled.bin present, the next call is logged; the finally block removes the file
        // again.
        File.WriteAllText("logenabled.bin", "LOG_SIZE:5\nBACKUP_SLOTS:5\n");
        try
        {
            string status = string.Empty, subStatus = string.Empty;
            fusion.PumpStatus(2, ref status, ref subStatus);
            // The expected line names the request sent for pump 2's status.
            Assert.Contains("** Need to answer to POS : REQ_PUMP_STATUS_ID_002", File.ReadAllText("FusionClass.log"));
        }
        finally
        {
            File.Delete("logenabled.bin");
            File.Delete("FusionClass.log");
        }
    }

    [Fact]
    public void Job17_ReplyCacheServesLaterCalls()
    {
        FusionInterop fusion = m_fixture.Connect();
        string status = string.Empty, subStatus = string.Empty;
        int pumps = 0;
        // The first calls fill the reply cache; asked is the controller's line count after them.
        Assert.Equal(1, fusion.PumpStatus(1, ref status, ref subStatus));
        Assert.True(fusion.GetPumpsCount(ref pumps));
        int asked = m_fixture.Controller.Lines().Count;

        Assert.Equal(1, fusion.PumpStatus(1, ref status, ref subStatus));
        Assert.True(fusion.GetPumpsCount(ref pumps));
        // An unchanged count means the repeated calls sent nothing to the controller.
        Assert.Equal(asked, m_fixture.Controller.Lines().Count);
        int saleId = 103, hoseNr = 0, gradeNr = 0, priceLevel = 0;
        string volume = "", amount = "", ppu = "", type = "", date = "", time = "", paymentType = "", paymentInfo = "";
        double preset = 0;
        Assert.Equal(1, fusion.GetSale(ref saleId, ref hoseNr, ref gradeNr, ref volume, ref amount, ref ppu, ref priceLevel, ref type,
                                       ref date, ref time, ref preset, ref paymentType, ref paymentInfo));
        // The same holds for a sale read by id: the second GetSale of sale 103 must add no line.
        asked = m_fixture.Controller.Lines().Count;
        Assert.Equal(1, fusion.GetSale(ref saleId, ref hoseNr, ref gradeNr, ref volume, ref amount, ref ppu, ref priceLevel, ref type,
                                       ref date, ref time, ref preset, ref paymentType, ref paymentInfo));
        // Status IDLE, 3 pumps and volume 10.00 are still returned from the cache.
        Assert.Equal("IDLE 3 10.00", status + " " + pumps + " " + volume);
        Assert.Equal(asked, m_fixture.Controller.Lines().Count);
    }

    [Fact]
    public void Mistakes_TimeoutUnder500IsRefused()
    {
        m_fixture.Connect();
        Fusion fusion = new Fusion();
        fusion.Connection(ControllerFixture.Address);
        int timeout = fusion.GetTimeout();
        // 499 is refused, and the timeout read before stays in place.
        Assert.False(fusion.SetTimeout(499));
        Assert.Equal(timeout, fusion.GetTimeout());
    }

    [Fact]
    public void Mistakes_UnknownSaleIdGivesNoSale()
    {
        FusionInterop fusion = m_fixture.Connect();
        // hoseNr starts at -1 and value at "none", so the checks show that a failed lookup leaves
        // the refs untouched.
        int saleId = 999, hoseNr = -1, gradeNr = 0, priceLevel = 0;
        string volume = "", amount = "", ppu = "", type = "", date = "", time = "", paymentType = "", paymentInfo = "";
        double preset = 0;
        // GetSale returns 0 for a sale id the controller does not know.
        Assert.Equal(0, fusion.GetSale(ref saleId, ref hoseNr, ref gradeNr, ref volume, ref amount, ref ppu, ref priceLevel, ref type,
                                       ref date, ref time, ref preset, ref paymentType, ref paymentInfo));
        Assert.Equal(-1, hoseNr);
        string value = "none";
        Assert.False(fusion.GetPaymentInfoAttribute(999, "TAG", ref value));
        Assert.Equal("none", value);
    }

    [Fact]
    public void Mistakes_NothingListensAtTheAddress()
    {
        m_fixture.Disconnect();
        FusionInterop fusion = new FusionInterop();
        // Nothing listens at this address, so ConnectionStatus is false, yet Close still returns
        // true.
        fusion.Connection("127.0.0.9");
        Assert.False(fusion.ConnectionStatus());
        Assert.True(fusion.Close());
        ControllerFixture.Close(null);
    }

    [Fact]
    public void Mistakes_ControllerGivesNoReply()
    {
        m_fixture.Disconnect();
        string data = Path.Combine(Directory.GetCurrentDirectory(), "silent.txt");
        // Only these two requests have a rule, and the controller's Serve writes replies only for
        // matching rules, so every other request goes unanswered.
        File.WriteAllLines(data, new[] {
            "REQ_FCRT_GET_GRAL_CONFIG > RES_FCRT_GET_GRAL_CONFIG|TWTY=STANDALONE",
            "REQ_FCRT_PUMPS_CONFIG > RES_FCRT_PUMPS_CONFIG|PUMPS=1" });
        StandIn silent = new StandIn(data, "127.0.0.5");
        FusionInterop fusion = new FusionInterop();
        try
        {
            fusion.Connection("127.0.0.5");
            fusion.SetTimeout(500);
            Fusion direct = new Fusion();
            direct.Connection("127.0.0.5");
            // No status for the one pump: it counts as unknown.
            string status = string.Empty;
            Assert.Equal(1, direct.ForecourtStatus(ref status));
            Assert.Equal("4", status);
            string name = "none";
            Assert.False(fusion.GetGrade(1, ref name));
            int product = 0;
            string text = "none";
            // One string variable takes every string ref, so the single 'none' check below shows
            // that neither call wrote any of them.
            Assert.Equal(0, fusion.ATGInfo(1, ref product, ref text, ref text, ref text, ref text, ref text, ref text, ref text, ref text,
                                           ref text, ref text, ref text));
            ValueType deliveryId = 0;
            Assert.False(fusion.GetLastTankDelivery(1, ref deliveryId, ref text, ref text, ref text, ref text, ref text, ref text, ref text,
                                                    ref text, ref text, ref text, ref text, ref text, ref text, ref text, ref text, ref text,
                                                    ref text, ref text, ref text, ref text));
            Assert.Equal("none", text);
        }
        finally
        {
            ControllerFixture.Close(fusion);
            silent.Dispose();
        }
    }

    /// <summary>
    /// Joins the named parameters of a message with '|' in the order given; for example, VA and TY
    /// of pump 11's preset give '20.00|MONEY'. An empty value leaves nothing between its bars, so a
    /// trailing '|' marks an empty last field.
    /// </summary>
    private static string Fields(FusionMsg p_msg, params string[] p_keys)
    {
        List<string> values = new List<string>();
        foreach (string key in p_keys)
        {
            values.Add(p_msg.GetParameter(key));
        }
        return string.Join("|", values);
    }

    /// <summary>
    /// Writes a controller data file in the current directory, one reply rule per line in the
    /// 'REQUEST &gt; REPLY|KEY=VALUE' form that LoadRules reads. TWTY is set to the role and TWIP
    /// to the partner's address, plus one grade, one single-hose pump and config id 1. Returns the
    /// full path.
    /// </summary>
    private static string WriteTwinData(string p_strFile, string p_strType, string p_strPartner)
    {
        string path = Path.Combine(Directory.GetCurrentDirectory(), p_strFile);
        File.WriteAllLines(path, new[] {
            "REQ_FCRT_GET_GRAL_CONFIG > RES_FCRT_GET_GRAL_CONFIG|TWTY=" + p_strType + "|TWIP=" + p_strPartner,
            "REQ_FCRT_GRADES_CONFIG > RES_FCRT_GRADES_CONFIG|GRADES=1|G001GNR=1|G001DES=Regular|G001GID=R95|G001COL=Green",
            "REQ_FCRT_PUMPS_CONFIG > RES_FCRT_PUMPS_CONFIG|PUMPS=1|CID=1|P001VISIBLE=Y|P001PHYID=1|P001LOOPID=L1|P001HOSES=1|P001PRCLV=1|P001H1GRADE=1|P001H1PRICE=1.459|P001H1PHID=11|P001H1TNKS=1",
            "REQ_LAST_CONFIG_ID > RES_LAST_CONFIG_ID|CID=1" });
        return path;
    }
}
