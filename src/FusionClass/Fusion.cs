/*
 * Wraps a remote connection as a COM-visible object. Each method builds a request with
 * FusionMsgFactory and hands it to FusionConnection. Some requests go through send and wait for no
 * reply; others go through FusionSendReceive, whose reply is copied into ref arguments or helper
 * objects. Connection must be called before any other member that uses the connection. Many calls
 * also go through subscribe, which sends each kind of event subscription once and records it in
 * subscriptionList until ConnectionStatus finds the link down. GetConfig rebuilds the forecourt
 * configuration on demand, except where the config field caches it.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace FusionClass
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("Fusion")]
    public partial class Fusion
    {
        private int m_itest;
        /// <summary>
        /// Only Connection creates this object. Every method except ConnectionStatus and Close uses
        /// it without a null check, so calling them before Connection throws
        /// NullReferenceException.
        /// </summary>
        private FusionConnection m_pFusionConnection;
        private bool m_bSaveLog;
        private FusionMsgFactory m_factory;
        /// <summary>
        /// GetLastSale(FusionSale) and GetPaf1Sale fill this cache on first use. Once set, nothing
        /// in this class refreshes or clears it, while other methods call GetConfig afresh each
        /// time.
        /// </summary>
        private FusionForecourt config = null;
        /// <summary>
        /// Subscription kinds already sent on the current connection. subscribe checks it so each
        /// kind is sent once, and ConnectionStatus empties it when the connection is down so the
        /// next call subscribes again.
        /// </summary>
        private List<SubscriptionType> subscriptionList;

        /// <summary>
        /// Kinds of event subscription that subscribe knows how to send; each member maps to one
        /// case of its switch.
        /// </summary>
        private enum SubscriptionType
        {
            PumpStatus,
            PumpSale,
            PumpPriceLv,
            PumpPrice,
            PumpTotalizer,
            VIR,
            Shift
        }

        /// <summary>
        /// Only the message factory and the empty subscription list are set up here; no connection
        /// exists until Connection is called.
        /// </summary>
        public Fusion()
        {
            subscriptionList = new List<SubscriptionType>();
            m_factory = new FusionMsgFactory();
        }


        /// <summary>
        /// Replaces the connection object without closing the previous one or clearing
        /// subscriptionList. Kinds recorded for an earlier connection are therefore not sent again
        /// on the new one, unless ConnectionStatus has already emptied the list.
        /// </summary>
        public void Connection(string ip)
        {
            this.m_pFusionConnection = new FusionConnection(ip);
        }

        /// <summary>
        /// Values below 500 are refused: 499 returns false and leaves the connection's timeout
        /// unchanged, while 500 is passed on and returns true.
        /// </summary>
        public bool SetTimeout(int miliSecs)
        {
            if (miliSecs >= 500)
            {
                m_pFusionConnection.setTimeout(miliSecs);
                return true;
            }
            else
                return false;
        }

        public int GetTimeout()
        {
            return m_pFusionConnection.getTimeout();
        }

        /// <summary>
        /// Like the other pump commands below, the request goes out through send without waiting
        /// for a reply. The 1 returned only means the call reached its end; afterwards the pump
        /// status subscription is made if it has not been made yet.
        /// </summary>
        public int PumpAuthorization(int p_iPump, int p_iHose, ref string p_strMessage)
        {
            m_pFusionConnection.send(m_factory.getPumpAuth(p_iPump));
            // p_strMessage is always cleared here; nothing from the remote side is put into it.
            p_strMessage = string.Empty;
            
            subscribe(SubscriptionType.PumpStatus);
            return 1;
        }

        /// <summary>
        /// Unlike ShiftClose, the reply to the close request is discarded. The shift subscription
        /// is made after every request, not only after a failure.
        /// </summary>
        public int ClosePeriodRequest(string p_strPeriod)
        {
            m_pFusionConnection.FusionSendReceive(m_factory.getShiftClose(p_strPeriod));

            subscribe(SubscriptionType.Shift);

            return 1;
        }

        public int PumpDeAuthorization(int p_iPump)
        {
            m_pFusionConnection.send(m_factory.getPumpDeAuth(p_iPump));
            subscribe(SubscriptionType.PumpStatus);

            return 1;
        }

         public int PumpPause(int p_iPump)
        {
           m_pFusionConnection.send(m_factory.getPumpPause(p_iPump));
           subscribe(SubscriptionType.PumpStatus);
        
           return 1;
        }
        
        public int PumpReauthorize(int p_iPump)
        {
           m_pFusionConnection.send(m_factory.getPumpReauth(p_iPump));
           subscribe(SubscriptionType.PumpStatus);
        
           return 1;
        }

        public int PumpOpen(int p_iPump)
        {
            m_pFusionConnection.send(m_factory.getPumpOpen(p_iPump));
            subscribe(SubscriptionType.PumpStatus);

            return 1;
        }

        public int PumpClose(int p_iPump)
        {
            m_pFusionConnection.send(m_factory.getPumpClose(p_iPump));
            subscribe(SubscriptionType.PumpStatus);

            return 1;
        }

        /// <summary>
        /// Terminal commands and PumpClearPreset send without subscribing to anything and always
        /// return 1.
        /// </summary>
        public int TerminalOpen(int p_iTerminal)
        {
            m_pFusionConnection.send(m_factory.getTerminalOpen(p_iTerminal));
            return 1;
        }
        
        public int TerminalClose(int p_iTerminal)
        {
           m_pFusionConnection.send(m_factory.getTerminalClose(p_iTerminal));
            return 1;
        }
        
        public int PumpClearPreset(int p_iPump)
        {
            m_pFusionConnection.send(m_factory.getPumpClearPreset(p_iPump));
            return 1;
        }

        /// <summary>
        /// Both PumpCustomPreset overloads take the hose as text and hand it to getPumpHosePreset
        /// unchanged; the shorter one passes an empty string as payment information.
        /// </summary>
        public int PumpCustomPreset(int p_iPump, string p_strPresetType, string p_strValue, string p_iHose, int p_iTransactionID, string p_PaymentInformation)
        {
            m_pFusionConnection.send(m_factory.getPumpHosePreset(p_iPump, p_strPresetType, p_strValue, p_iHose, p_iTransactionID, p_PaymentInformation));
            return 1;
        }

        public int PumpCustomPreset(int p_iPump, string p_strPresetType, string p_strValue, string p_iHose, int p_lTransactionID)
        {
            m_pFusionConnection.send(m_factory.getPumpHosePreset(p_iPump, p_strPresetType, p_strValue, p_iHose, p_lTransactionID, ""));
            return 1;
        }

        /// <summary>
        /// The integer hose is turned into text by concatenation, so hose 2 becomes "2". This
        /// overload therefore sends the same request as PumpCustomPreset with hose "2".
        /// </summary>
        public int PumpPreset(int p_iPump, string p_strPresetType, string p_strValue, int p_iHose, int p_iTransactionID, string p_PaymentInformation)
        {
            m_pFusionConnection.send(m_factory.getPumpHosePreset(p_iPump, p_strPresetType, p_strValue, "" + p_iHose, p_iTransactionID, p_PaymentInformation));
            return 1;
        }

        public int PumpPreset(int p_iPump, string p_strPresetType, string p_strValue, int p_iHose, int p_lTransactionID)
        {
            string payment = "";
            m_pFusionConnection.send(m_factory.getPumpHosePreset(p_iPump, p_strPresetType, p_strValue, "" + p_iHose, p_lTransactionID, payment));
            return 1;
        }

        /// <summary>
        /// Grade presets use getPumpGradePreset. The overload without payment information calls the
        /// factory's five-argument form instead of passing an empty string.
        /// </summary>
        public int PumpPresetGrade(int p_iPump, string p_strPresetType, string p_strValue, int p_iGrade, int p_lTransactionID, string p_strPaymentInformation)
        {
            m_pFusionConnection.send(m_factory.getPumpGradePreset(p_iPump, p_strPresetType, p_strValue, p_iGrade, p_lTransactionID, p_strPaymentInformation));
            return 1;
        }

        public int PumpPresetGrade(int p_iPump, string p_strPresetType, string p_strValue, int p_iGrade, int p_lTransactionID)
        {
            m_pFusionConnection.send(m_factory.getPumpGradePreset(p_iPump, p_strPresetType, p_strValue, p_iGrade, p_lTransactionID));
            return 1;
        }

        /// <summary>
        /// p_szValue is passed to the factory as a raw pointer. Because the method is unsafe, the
        /// caller must keep the pointed-to memory in place for the call, and the project must allow
        /// unsafe code.
        /// </summary>
        unsafe public int PumpPresetU(int p_iPump, int p_iPresetType, sbyte* p_szValue, int p_iHose, int p_lTransactionID)
        {
            m_pFusionConnection.send(m_factory.getPumpPresetPay(p_iPump, p_szValue, p_iPresetType, p_iHose, p_lTransactionID));
            return 1;
        }

        unsafe public int PumpPresetGradeU(int p_iPump, int p_iPresetType, sbyte* p_szValue, int p_iGrade, int p_lTransactionID)
        {
            m_pFusionConnection.send(m_factory.getPumpPresetGradePay(p_iPump, p_iPresetType, p_szValue, p_iGrade, p_lTransactionID));
            return 1;
        }
        
        /// <summary>
        /// A reply is copied into p_pFusionSale. Only a missing reply gives 0, and in that case no
        /// sale subscription is made.
        /// </summary>
        public int GetLastSale(int p_iPump, FusionSale p_pFusionSale)
        {
            FusionMsg response = null;

            response = m_pFusionConnection.FusionSendReceive(m_factory.getPumpGetLastSale(p_iPump));

            if (response != null)
            {
                p_pFusionSale.SetSale(response.Serialize());
                // An empty volume triggers a detail request. For example, a last-sale reply with
                // sale ID 57 but no final volume leads to a second request for sale 57, which
                // overwrites the same object. With sale ID 0, GetSale returns 0 at once and the
                // partial data stays, yet 1 is still returned.
                if (p_pFusionSale.GetFinalVolume() == string.Empty || p_pFusionSale.GetInitialVolume() == string.Empty)
                {
                    int saleId = p_pFusionSale.GetSaleID();
                    GetSale(saleId, p_pFusionSale);
                }
            }
            else
                return 0;
                

            subscribe(SubscriptionType.PumpSale);

            return 1;
        }

        /// <summary>
        /// Returns the newest sale across all pumps. The result is -1 if the configuration cannot
        /// be read, -2 as soon as any pump's GetLastSale fails, and otherwise 1.
        /// </summary>
        public int GetLastSale(FusionSale p_pFusionSale)
        {
            if (config == null)
                config = GetConfig();
            if (config == null)
                return -1;
            
            FusionSale sale;
            FusionSale tmp = new FusionSale();
            sale = new FusionSale();

            // Pumps are numbered 1 to m_iPumps, and one tmp object is reused for every pump. A
            // pump's sale replaces the current choice only when its ID is strictly greater, so
            // with IDs 40, 57 and 57 on pumps 1 to 3 the sale from pump 2 is kept.
            for (int pump = 1; pump <= config.m_iPumps; pump++)
            {
                if (GetLastSale(pump, tmp) != 1)
                    return -2;
                if (tmp != null && tmp.GetSaleID() > sale.GetSaleID())
                {
                    sale.SetSale(tmp);
                }
            }

            // If any of the six date, time or volume fields of the chosen sale is null or empty,
            // the sale is fetched again by its ID. A sale ID of 0 makes GetSale return without
            // changing anything.
            if (string.IsNullOrEmpty(sale.GetFinalVolume()) || string.IsNullOrEmpty(sale.GetInitialVolume()) || string.IsNullOrEmpty(sale.GetInitDateOfTransaction()) ||
                string.IsNullOrEmpty(sale.GetInitTimeOfTransaction()) || string.IsNullOrEmpty(sale.GetTimeOfTransaction()) || string.IsNullOrEmpty(sale.GetDateOfTransaction()))
            {
                int saleId = sale.GetSaleID();
                GetSale(saleId, sale);
            }

            p_pFusionSale.SetSale(sale);
            subscribe(SubscriptionType.PumpSale);

            return 1;
        }

        /// <summary>
        /// Sale ID 0 returns 0 without contacting the remote side. Otherwise the reply replaces the
        /// contents of p_pFusionSale, and the sale subscription follows only on success.
        /// </summary>
        public int GetSale(int p_lSaleID, FusionSale p_pFusionSale)
        {
            if (p_lSaleID == 0)
                return 0;

            FusionMsg response = m_pFusionConnection.FusionSendReceive(m_factory.getSaleDetail(p_lSaleID));

            if (response != null)
            {

                p_pFusionSale.SetSale(response.Serialize());
            }
            else
                return 0;

            subscribe(SubscriptionType.PumpSale);
            return 1;
        }

        /// <summary>
        /// Any reply counts as success and returns 1, whatever its ST value, so the caller reads
        /// the outcome from st_status and st_errorMessage. With no reply, 0 is returned and both
        /// ref strings keep their incoming values.
        /// </summary>
        public int UnPaySale(int p_lSaleID, int pumpNR, ref string st_errorMessage, ref string st_status)
        {
            FusionMsg response = null;
            response = m_pFusionConnection.FusionSendReceive(m_factory.getUnPaySale(p_lSaleID));
            if (response != null)
            {
                int tst = response.GetIntParameter("PM");
                st_errorMessage = response.GetParameter("MSG");
                st_status = response.GetParameter("ST");
            }
            else
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Generic-error and not-subscribed replies return 0 just like a missing reply, and both
        /// totals keep their incoming values.
        /// </summary>
        public int GetTotalizers(int p_iPump, int p_iHose, ref string p_strTotalVolume, ref string p_strTotalMoney)
        {
            FusionMsg response = null;
            response = m_pFusionConnection.FusionSendReceive(m_factory.getPumpTotals(p_iPump, p_iHose));
            if (response != null && response.getEventType() != "RES_GENERIC_ERROR" && response.getEventType() != "RES_EVENT_NOT_SUBSCRIBED")
            {
                // set return values
                if (response.getEventType().StartsWith("RES_PUMP_GET_TOTALS_ID"))
                {
                    // A reply whose type starts with RES_PUMP_GET_TOTALS_ID carries per-hose keys.
                    // For hose 2, the format "{0:0}" gives "2", so the values come from H2TV and
                    // H2TM. Other accepted replies use the flat VT and MT keys.
                    p_strTotalVolume = response.GetParameter("H" + string.Format("{0:0}", p_iHose) + "TV");
                    p_strTotalMoney = response.GetParameter("H" + string.Format("{0:0}", p_iHose) + "TM");
                }
                else
                {
                    p_strTotalVolume = response.GetParameter("VT");
                    p_strTotalMoney = response.GetParameter("MT");
                } 

                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Reads the pump count from the pumps configuration, then asks each pump for its status in
        /// turn, one round trip per pump after the first.
        /// </summary>
        public int ForecourtStatus(ref string p_strStatus)
        {
            string status = null;

            FusionMsg response = null;
            response = m_pFusionConnection.FusionSendReceive(m_factory.getFCRTPumpsConfig());
            if (response != null && response.Serialize() != "")
            {
                // PUMPS goes through Convert.ToInt16, so a non-numeric value throws. If it is 0
                // the loop never runs, status stays null, and p_strStatus is set to null while 1
                // is still returned.
                int pumps = System.Convert.ToInt16(response.GetParameter("PUMPS"));
                for (int index = 1; index <= pumps; index++)
                {
                    response = m_pFusionConnection.FusionSendReceive(m_factory.getPumpStatus(index));
                    // Every status maps to one digit per pump, in pump order. IDLE and AUTHORIZED
                    // map to 1, ERROR to 0, STARTING and FUELLING to 9, CALLING to 5, and anything
                    // else to 4, a pump that does not answer among them. For example, three pumps
                    // idle, calling and fuelling give "159".
                    string pumpStatus = (response != null) ? response.GetParameter("ST") : string.Empty;
                    if (pumpStatus == "IDLE")
                        status += "1";
                    else if (pumpStatus == "AUTHORIZED")
                        status += "1";
                    else if (pumpStatus == "ERROR")
                        status += "0";
                    else if (pumpStatus == "STARTING")
                        status += "9";
                    else if (pumpStatus == "CALLING")
                        status += "5";
                    else if (pumpStatus == "FUELLING")
                        status += "9";
                    else
                        status += "4";
                }
                p_strStatus = status;
                return 1;
            }
            else
                return 0;
        }


        /// <summary>
        /// Returns 1 for any reply and copies ST and SU as they are, even if empty. Only a missing
        /// reply gives 0, and then no subscription is made.
        /// </summary>
        public int PumpStatus(int p_iPump, ref string p_strStatus, ref string p_strSubStatus)
        {
            FusionMsg response;
            response = m_pFusionConnection.FusionSendReceive(m_factory.getPumpStatus(p_iPump));
            if (response == null)
            {
                return 0;
            }
            p_strStatus = response.GetParameter("ST");
            p_strSubStatus = response.GetParameter("SU");
            
            subscribe(SubscriptionType.PumpStatus);
            return 1;
        }

        /// <summary>
        /// Same request and return rules as PumpStatus; it also copies the HO and GR parameters.
        /// </summary>
        public int PumpStatusDetail(int p_iPump, ref string p_strStatus, ref string p_strSubStatus, ref string p_hose, ref string p_grade)
        {
            FusionMsg response;
            response = m_pFusionConnection.FusionSendReceive(m_factory.getPumpStatus(p_iPump));
            if (response == null)
            {
                return 0;
            }
            p_strStatus = response.GetParameter("ST");
            p_strSubStatus = response.GetParameter("SU");
            p_hose = response.GetParameter("HO");
            p_grade = response.GetParameter("GR");

            subscribe(SubscriptionType.PumpStatus);
            return 1;
        }

        /// <summary>
        /// Fills status, hose and grade number from the reply's PR_HO and PR_GR. It then reads the
        /// configuration to derive whichever of hose or grade is missing and to look up grade
        /// colours and names. Hoses and grades can be comma-separated lists, and the colour and
        /// name lists follow the same order. A 0 return can come after some ref values were already
        /// set.
        /// </summary>
        public int PumpStatusWithGrade(int p_iPump, ref string p_strStatus, ref string p_strSubStatus, ref string p_hose, ref string p_gradeNum, ref string p_gradeColor, ref string p_gradeName)
        {
            FusionMsg response;
            response = m_pFusionConnection.FusionSendReceive(m_factory.getPumpStatus(p_iPump));
            if (response == null)
            {
                return 0;
            }
            p_strStatus = response.GetParameter("ST");
            p_strSubStatus = response.GetParameter("SU");
            p_hose = response.GetParameter("PR_HO");
            p_gradeNum = response.GetParameter("PR_GR");

            // GetConfig costs two more round trips on every call. If it fails, the reply's status,
            // hose and grade are kept and 1 is returned.
            FusionForecourt fcrt = GetConfig();
            if (fcrt == null)// this should not happen under normal conditions
            {
                return 1;
            }

            if (String.IsNullOrEmpty(p_gradeNum))
            {
                if (!String.IsNullOrEmpty(p_hose))
                {
                    // With no grade in the reply, each listed hose is mapped to its configured
                    // grade and the numbers are joined with commas. For example, hoses "1,3" on a
                    // pump where hose 1 carries grade 2 and hose 3 carries grade 5 give "2,5".
                    // Hose numbers index o_Hose directly, so a number outside its bounds throws,
                    // and a hose with no entry returns 0.
                    ArrayList arrayHoses = this.splitMessage(p_hose);
                    foreach (string hose in arrayHoses)
                    {
                        if (fcrt.o_Pump[p_iPump].o_Hose[Convert.ToInt32(hose)] == null)
                        {
                            return 0;
                        }
                        else
                        {
                            int gradeNr = fcrt.o_Pump[p_iPump].o_Hose[Convert.ToInt32(hose)].m_iGradeNr;
                            p_gradeNum += gradeNr.ToString();
                            // The cast to object makes this a reference comparison, so the comma
                            // depends on which stored object is last, not on its text. Two entries
                            // with equal text, as in "1,1", are still told apart.
                            if ((object)hose != arrayHoses[arrayHoses.Count - 1])
                            {
                                p_gradeNum += ",";
                            }
                        }

                    }
                }
                else
                    return 1;
            }
            // Each grade number is looked up in the configuration, and the first unknown grade
            // returns 0 with colours and names filled only up to that point. Colours and names are
            // appended to whatever the caller passed in, not assigned.
            ArrayList arrayGrades = this.splitMessage(p_gradeNum);
            foreach (string grade in arrayGrades)
            {
                FusionGrade theGrade = fcrt.GetGradeDetail(Convert.ToInt32(grade));
                if (theGrade == null)
                {
                 return 0;   
                }
                p_gradeColor += theGrade.m_gradeColor;
                p_gradeName += theGrade.m_gradeDescription;
                if ((object)grade != arrayGrades[arrayGrades.Count - 1])
                {
                    p_gradeColor += ",";
                    p_gradeName += ",";
                }
            }
            // A known hose ends the call here; the search below runs only when the reply named a
            // grade but no hose.
            if (!String.IsNullOrEmpty(p_hose))
            {
                return 1;
            }
            // The hose is still unknown, so the configuration is searched for a hose carrying
            // exactly p_gradeNum. If a second hose matches, p_hose is emptied because the hose is
            // ambiguous. The value stored is the hose's number, its index in o_Hose.
            for (int i = 0; i < fcrt.o_Pump[p_iPump].o_Hose.Length; i++)
            {
              FusionHose oneHose = fcrt.o_Pump[p_iPump].o_Hose[i];
              if (oneHose == null)
              {
                  continue;
              }
              // The comparison is on text, so it can match only when p_gradeNum holds a single
              // grade number. A list such as "2,5" finds no hose, and p_hose stays empty.
              if (oneHose.m_iGradeNr.ToString() == p_gradeNum)
              {
                  if (String.IsNullOrEmpty(p_hose))
                  {
                      p_hose = i.ToString();
                  }
                  else
                  {
                      p_hose = String.Empty;
                      break;
                  }
              }
            }

            return 1;
            
        }

        /// <summary>
        /// An empty AM returns 0, but p_strAmount has already been overwritten with the empty
        /// value. GR and HO are converted with Convert.ToInt16, so non-numeric text in them throws
        /// instead of returning 0.
        /// </summary>
        public int GetDeliveryProgress(int p_iPump, ref string p_strAmount, ref string p_strVolume, ref string p_strPPU, ref int p_iGrade, ref int p_iHose)
        {
            FusionMsg response = null;
            response = m_pFusionConnection.FusionSendReceive(m_factory.getPumpDeliveryProgress(p_iPump));
            if (response != null)
            {
                p_strAmount = response.GetParameter("AM");
                if (p_strAmount == string.Empty)
                    return 0;
                p_strVolume = response.GetParameter("VO");
                p_strPPU = response.GetParameter("PU");
                p_iGrade = System.Convert.ToInt16(response.GetParameter("GR"));
                p_iHose = System.Convert.ToInt16(response.GetParameter("HO"));
            }
            else
            {
                return 0;
            }
            
            return 1;
        }

        public int GetDeliveryProgressWithGrade(int p_iPump, ref string p_strAmount, ref string p_strVolume, ref string p_strPPU, ref int p_iHose, ref int p_iGradeNum, ref string p_iGradeName, ref string p_iGradeColor)
        {
            // The grade number from the progress reply lands in p_iGradeNum through
            // GetDeliveryProgress's p_iGrade argument.
            if (GetDeliveryProgress(p_iPump, ref p_strAmount, ref p_strVolume, ref p_strPPU, ref p_iGradeNum, ref p_iHose) == 0)
            {
                return 0;
            }

            FusionForecourt fcrt = GetConfig();
            // Grade 0 or a failed configuration read returns 0, even though amount, volume, price
            // and hose were already filled in.
            if (fcrt != null && p_iGradeNum != 0)
            {
                FusionGrade theGrade = fcrt.GetGradeDetail(p_iGradeNum);
                if (theGrade == null)
                {
                    return 0;
                }
                p_iGradeColor = theGrade.m_gradeColor;
                p_iGradeName = theGrade.m_gradeDescription;
                return 1;
            }
            else
                return 0;
        
        }

        /// <summary>
        /// The service mode comes from the SM parameter of the pump information reply;
        /// generic-error and not-subscribed replies count as failure.
        /// </summary>
        public int GetServiceMode(int p_iPump, ref string p_strOperationMode)
        {
            FusionMsg response = null;
            
            response = m_pFusionConnection.FusionSendReceive(m_factory.getPumpGetInfo(p_iPump));
            if (response != null && response.getEventType() != "RES_GENERIC_ERROR" && response.getEventType() != "RES_EVENT_NOT_SUBSCRIBED")
            {
                p_strOperationMode = response.GetParameter("SM");
                return 1;
            }


            return 0;
        }

        /// <summary>
        /// Builds a new FusionForecourt from two requests in a fixed order: grades configuration
        /// first, pumps configuration second. Either missing reply gives null. The price
        /// subscription is made only after both succeed. The result is not stored here, so each
        /// caller that does not cache it pays both round trips again.
        /// </summary>
        public FusionForecourt GetConfig()
        {
            FusionMsg response;
           FusionForecourt fcrt = null;
           fcrt = new FusionForecourt();

            response = m_pFusionConnection.FusionSendReceive(m_factory.getFCRTGradesConfig());
            if (response != null)
            {
                fcrt.SetGrades(response.Serialize(), ref fcrt);
                response = m_pFusionConnection.FusionSendReceive(m_factory.getFCRTPumpsConfig());
                if (response != null)
                {
                    fcrt.SetConfig(response.Serialize(), ref fcrt);
                    subscribe(SubscriptionType.PumpPrice);

                    return fcrt;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// p_sale must already exist; a null p_sale or a failed GetSale returns 0. The grade comes
        /// from the cached configuration, and -1 means that configuration could not be read.
        /// </summary>
        public int GetPaf1Sale(int p_lSaleID, ref FusionSale p_sale, ref FusionGrade p_grade, ref string attendantdID)
        {
            if (p_sale == null || GetSale(p_lSaleID, p_sale) != 1)
            {
                return 0;
            }
            if (config == null)
                config = GetConfig();
            if (config == null)
                return -1;

            FusionGrade theGrade = config.GetGradeDetail(p_sale.GetGradeNr());
            p_grade = theGrade;
            if (theGrade == null)
            {
                return 0;
            }

            if (p_sale.GetPaymentInfo() != null)
            {
                // Payment information is split on '~' into entries, and each entry on '='. The
                // first entry whose key starts with TAG supplies the attendant ID, so
                // "A=1~TAG=77~TAG2=88" gives "77". Such an entry must contain '=', or indexing [1]
                // throws. If no entry matches, attendantdID keeps its incoming value.
                string[] paymentOptions= p_sale.GetPaymentInfo().Split('~');
                for (int i = 0; i < paymentOptions.Length; i++)
                {
                    string currentPayOption = paymentOptions[i];
                    if (currentPayOption.Split('=')[0].StartsWith("TAG"))
                    {
                       
                        attendantdID = currentPayOption.Split('=')[1];
                        break;
                    }
                }
                
            }
            else
            {
                attendantdID = string.Empty;
            }

            return 1;
        }

        /// <summary>
        /// Reads PAY_IN from the sale detail reply, splits it into '~'-separated key=value entries
        /// and copies the six known keys into the matching ref strings. Keys must match exactly,
        /// and unknown entries are skipped. Outputs with no entry keep their incoming values, so 1
        /// is returned even when none is found. Sale ID 0 returns 0 without a request.
        /// </summary>
        public int GetMultipleAuthData(int p_lSaleID, ref string p_maattendant, ref string p_mavehicle, ref string p_madriver, ref string p_maplate, ref string p_madriverid, ref string p_maodometer)
        {
            
            if (p_lSaleID == 0)
                return 0;

            

            FusionMsg response = m_pFusionConnection.FusionSendReceive(m_factory.getSaleDetail(p_lSaleID));

            if (response == null)
            {
                return 0;
            }
            
            string paymentIntfo = response.GetParameter("PAY_IN");
            string[] infoWitchWillBeReturned = paymentIntfo.Split('~');
            for (int i = 0; i < infoWitchWillBeReturned.Length; i++)
            {
                string param = infoWitchWillBeReturned[i];
                string[] paramKeyValue = param.Split('=');
                // A matching key without '=' makes paramKeyValue[1] throw; continue skips the
                // remaining key tests once one has matched.
                if (paramKeyValue[0] == "MAATTENDANT")
                {
                    p_maattendant = paramKeyValue[1];
                    continue;
                }
                if (paramKeyValue[0] == "MAVEHICLE")
                {
                    p_mavehicle = paramKeyValue[1];
                    continue;
                }
                if (paramKeyValue[0] == "MADRIVER")
                {
                    p_madriver = paramKeyValue[1];
                    continue;
                }
                if (paramKeyValue[0] == "MAPLATE")
                {
                    p_maplate = paramKeyValue[1];
                    continue;
                }
                if (paramKeyValue[0] == "MADRIVERID")
                {
                    p_madriverid = paramKeyValue[1];
                    continue;
                }
                if (paramKeyValue[0] == "MAODOMETER")
                {
                    p_maodometer = paramKeyValue[1];
                    continue;
                }
            }

            return 1; 
        }

        /// <summary>
        /// The subscription is made before the request. A missing reply or a non-numeric LV throws
        /// inside the try and becomes level 0, with the stack trace written to the console, so 0
        /// stands for both level 0 and failure.
        /// </summary>
        public int GetPriceLevel(int p_iPump)
        {
            subscribe(SubscriptionType.PumpPriceLv);
            int level = 0;
            FusionMsg response = m_pFusionConnection.FusionSendReceive(m_factory.getPriceLevel(p_iPump));
            try
            {
                level = System.Convert.ToInt16(response.GetParameter("LV"));
            }
            catch (Exception e)
            {
                level = 0;
                System.Console.WriteLine(e.StackTrace);
            }

            return level;

        }

        /// <summary>
        /// The price comes from the configuration, not from a price request. GetPump reads a fresh
        /// configuration, GetHose picks the hose, and its m_strPPU is returned. An unknown pump or
        /// hose, or an empty price, returns 0 with p_Price unchanged.
        /// </summary>
        public int GetPrice(int p_iPump, int p_iHose, ref string p_Price)
        {
            FusionHose theHose;

            FusionPump thePump = null;

            subscribe(SubscriptionType.PumpPrice);

            if (!GetPump(ref p_iPump, ref thePump))
            {
                return 0;
            }

            theHose = thePump.GetHose(p_iHose);

            if (theHose == null)
            {
                return 0;
            }


            if (!String.IsNullOrEmpty(theHose.m_strPPU))
            {
                p_Price = theHose.m_strPPU;
                return 1;
            }
            else
            {
                return 0; 
            }
        }
        
        /// <summary>
        /// Both price setters send without waiting for a reply and always return 1; SetPrice also
        /// clears p_strMessage.
        /// </summary>
        public int SetPriceLevel(int p_iPump, int p_iLevel)
        {
            m_pFusionConnection.send(m_factory.getPumpSetPriceLevel(p_iPump,p_iLevel));
            return 1;
        }

        public int SetPrice(int p_iGrade, int p_iLevel, string p_strPrice, ref string p_strMessage, ref int p_iPid)
        {
            m_pFusionConnection.send(m_factory.getPricesSetNewPriceChange(p_iGrade, p_iLevel, p_strPrice));
            p_strMessage = string.Empty;
            return 1;
                        
        }

        /// <summary>
        /// Only a reply with ST equal to ERROR counts as failure, and its ERC and MSG are copied
        /// out. Any other status, including an empty one, returns true. A missing reply returns
        /// false without touching the error strings.
        /// </summary>
        public  bool ClearSale(ref int p_lSaleID, string p_strClearType, string p_strClearAttribute, ref string p_strErrorMessage, ref string ErrorCode)
        {
            FusionMsg response = null;

            response = m_pFusionConnection.FusionSendReceive(m_factory.getPaymentClearSale(p_lSaleID, p_strClearType, p_strClearAttribute));

            if (response == null)
            {
                return false;
            }

            if (response.GetParameter("ST") == "ERROR")
            {
                ErrorCode = response.GetParameter("ERC");
                p_strErrorMessage = response.GetParameter("MSG");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// No connection object gives false and leaves the list alone. A connection object that
        /// reports it is not connected clears subscriptionList, so the next call that subscribes
        /// sends its subscriptions again.
        /// </summary>
        public bool ConnectionStatus()
        {
            if (m_pFusionConnection == null)
                return false;
            
            if (m_pFusionConnection.isConnected())
            {
                return true;
            }

            subscriptionList.Clear();
            
            return false;
            
        }
        
        /// <summary>
        /// The VIR subscription is sent before the start-read request; StopReadVIR does not
        /// subscribe.
        /// </summary>
        public int StartReadVIR(int p_iVIR)
        {
            subscribe(SubscriptionType.VIR);
            m_pFusionConnection.send(m_factory.getVIRStartRead(p_iVIR));
            return 1;
        }
        
        public int StopReadVIR(int p_iVIR)
        {
            m_pFusionConnection.send(m_factory.getVIRStopRead(p_iVIR));
            return 1;
        }
        
        /// <summary>
        /// Returns the reply's ST text, or an empty string when no reply came. ID and ODD are
        /// copied only when ST is VI_PRESENT; otherwise the ref strings keep their incoming values.
        /// </summary>
        public string VIRStatusRequest(int p_iVIR, ref string p_strVIRID, ref string p_strVIRODD)
        {
            FusionMsg response = null;
            
            subscribe(SubscriptionType.VIR);
            response = m_pFusionConnection.FusionSendReceive(m_factory.getVIRStatus(p_iVIR));
            if (response == null)
            {
                return string.Empty;
            }

            string status = response.GetParameter("ST");

            if (status == "VI_PRESENT")
            {
                p_strVIRID = response.GetParameter("DID");
                p_strVIRODD = response.GetParameter("ODD");
            }
            
            return status;
        }

        /// <summary>
        /// Same as the three-argument form, without the ODD value.
        /// </summary>
        public string VIRStatusRequest(int p_iVIR, ref string p_strVIRID)
        {
            FusionMsg response = null;
            subscribe(SubscriptionType.VIR);
            response = m_pFusionConnection.FusionSendReceive(m_factory.getVIRStatus(p_iVIR));
            if (response == null)
            {
                return string.Empty;
            }
            string status = response.GetParameter("ST");
            if (status == "VI_PRESENT")
            {
                p_strVIRID = response.GetParameter("DID");
            }
            return status;
        }

        /// <summary>
        /// Any reply is passed whole to SetTankInfo and returns 1; only a missing reply gives 0.
        /// </summary>
        public int GetTankInfo(int p_iTank, FusionTankInfo p_pTankInfo)
        {
            FusionMsg response;

            response = m_pFusionConnection.FusionSendReceive(m_factory.getTankInfo(p_iTank));
            if (response == null)
            {
                return 0;
            }
            p_pTankInfo.SetTankInfo(response.Serialize());

            return 1;
        }

        /// <summary>
        /// Uses sendWithTimeout instead of a request and reply, and maps its bool result to 1 or 0.
        /// </summary>
        public int Echo()
        {
            if (m_pFusionConnection.sendWithTimeout(m_factory.getEcho()))
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Always returns true. It disconnects only when a connection object exists, and leaves
        /// that object and subscriptionList in place.
        /// </summary>
        public bool Close()
        {
            if (m_pFusionConnection != null)
                m_pFusionConnection.Disconnect();
            return true;
        }

        /// <summary>
        /// Sends a period close of the given type. For any reply, st and message are filled, and
        /// periodType too when PT qualifies. ST equal to OK, compared after ToUpper, returns true
        /// with the period ID in pid. Any other status returns false, fills errorCode and makes the
        /// shift subscription.
        /// </summary>
        public bool ShiftClose(string type, ref string st, ref string message, ref string errorCode, ref string pid, ref string periodType)
        {
            FusionMsg response = null;

            response = m_pFusionConnection.FusionSendReceive(m_factory.getShiftClose(type));

            if (response == null)
            {
                return false;
            }

            string status = response.GetParameter("ST");
            
            st = status;
            string returnedPeriodType = response.GetParameter("PT");
            // periodType is set only when PT is exactly one character long: "S" is taken, while
            // "SH" or an empty value leave periodType unchanged.
            if (returnedPeriodType != null && returnedPeriodType.Length == 1)
                periodType = returnedPeriodType.Substring(0, 1);
            message = response.GetParameter("MSG");
            if (status.ToUpper() == "OK")
            {
                pid = response.GetParameter("PID");
                return true;
            }
            else
            {
                errorCode = response.GetParameter("ERC");
                subscribe(SubscriptionType.Shift);
                return false;
            }
        }

        /// <summary>
        /// The result is appended to shiftInfo, not assigned, so shiftInfo must not be null; null
        /// returns false after the request was already made. Each of the 14 keys adds "KEY=value|",
        /// such as "SID=12|", so the string is never empty afterwards and true is returned whenever
        /// a reply arrived.
        /// </summary>
        public bool PeriodStatusRequest(ref string shiftInfo)
        {
            subscribe(SubscriptionType.Shift);
            FusionMsg response = m_pFusionConnection.FusionSendReceive(m_factory.getShiftPeriodStatus());

            if (response == null || shiftInfo == null)
            {
              return false;
            }

            string[] parameters = { "SID", "SSD", "SST", "STI", "DID", "DSD", "DST", "DTI", "MSD", "MST", "MTI", "YSD", "YST", "YTI" };

            for (int i = 0; i < parameters.Length; i++)
            {
                string strParam =  parameters[i] + "=";
                strParam += response.GetParameter(parameters[i]) + "|";
                shiftInfo += strParam;
            }

            return shiftInfo.Length > 0;
        }

        /// <summary>
        /// Follows the same pattern as PeriodStatusRequest for one period chosen by ID and type,
        /// with ten keys that include the reply's own PT, ST and MSG.
        /// </summary>
        public bool PeriodStatusRequestByID(ref string shiftInfo, int shiftID, string pt)
        {
            subscribe(SubscriptionType.Shift);
            FusionMsg response = m_pFusionConnection.FusionSendReceive(m_factory.getPeriodStatusRequestByID(shiftID, pt));

            if (response == null || shiftInfo == null)
            {
              return false;
            }

            string[] parameters = { "SID", "SSD", "SST", "STI", "STF", "SFD", "SFT", "PT", "ST", "MSG" };

            for (int i = 0; i < parameters.Length; i++)
            {
                string strParam =  parameters[i] + "=";
                strParam += response.GetParameter(parameters[i]) + "|";
                shiftInfo += strParam;
            }

            return shiftInfo.Length > 0;
        }

        /// <summary>
        /// Unlike the period status methods, this one replaces periodInfo, starting with
        /// "ST=&lt;status&gt;|". periodInfo must still be non-null on entry. True is returned for
        /// any reply, even an error, in which case MSG is appended.
        /// </summary>
        public bool PeriodSalesByGrade(string pt, string periodID, string pte, ref string periodInfo)
        {
           subscribe(SubscriptionType.Shift);
            FusionMsg response = m_pFusionConnection.FusionSendReceive(m_factory.getShiftPeriodSalesByGrade(pt, periodID, pte));
           
            if (response != null && periodInfo != null)
            {
                
                periodInfo = "ST=" + response.GetParameter("ST") + "|";
                if (response.GetParameter("ST") == "OK")
                {
                    periodInfo = periodInfo + "PT=" + response.GetParameter("PT") + "|";
                    periodInfo = periodInfo + "PID=" + response.GetParameter("PID") + "|";
                    periodInfo = periodInfo + "QT=" + response.GetParameter("QT") + "|";
                    
                    // QT gives the number of grades, and each grade i adds three keys in order.
                    // For example, QT=2 yields G1NR, G1MN, G1VO, G2NR, G2MN and G2VO. A
                    // non-numeric QT makes Convert.ToInt16 throw.
                    int gradeCount = System.Convert.ToInt16(response.GetParameter("QT"));

                    for (int i = 1; i <= gradeCount; i++)
                    {
                        String gradeParameter = "G" + i + "NR";
                        String gradeName = "G" + i + "MN";
                        String gradeSales = "G" + i + "VO";
                        
                        periodInfo = periodInfo + gradeParameter + "=" + response.GetParameter(gradeParameter) + "|";
                        periodInfo = periodInfo + gradeName + "=" + response.GetParameter(gradeName) + "|";
                        periodInfo = periodInfo + gradeSales + "=" + response.GetParameter(gradeSales) + "|";
                    }
                        
                }
                else
                    periodInfo = periodInfo + response.GetParameter("MSG") +
                                "|";

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Each three-argument period sales overload here calls its four-argument form with
        /// string.Empty as the third argument.
        /// </summary>
        public bool PeriodSalesByGrade(string pt, string periodID, ref string periodInfo)
        {
            return this.PeriodSalesByGrade(pt, periodID, string.Empty, ref periodInfo);
        }

        public bool PeriodSalesbySaleType(string pt, string periodID, ref string periodInfo)
        {
            return this.PeriodSalesbySaleType(pt, periodID, string.Empty, ref periodInfo);
        }
        
        public bool PeriodSalesByGradeSalesByHoseAndType(string pt, string periodID, ref string periodInfo)
        {
            return this.PeriodSalesByGradeSalesByHoseAndType(pt, periodID, string.Empty, ref periodInfo);
        }

        public bool PeriodSalesByPaymentType(string pt, string periodID, ref string periodInfo)
        {
            return this.PeriodSalesByPaymentType(pt, periodID, string.Empty, ref periodInfo);
        }

        /// <summary>
        /// Reads a fresh configuration on each call and reports its pump count.
        /// </summary>
        public bool GetPumpsCount(ref int pumps)
        {
            FusionForecourt fcrt = null;
            fcrt = this.GetConfig();
            if (fcrt == null)
            {
                return false;
            }
            pumps = fcrt.m_iPumps;
            return true;
        }

        /// <summary>
        /// Valid pump numbers run from 1 to o_Pump.Length - 1, so slot 0 is never returned; with an
        /// array of length 9, pumps 1 to 8 are accepted. p_pumpNR is not changed, and false also
        /// comes back when the slot holds null.
        /// </summary>
        public bool GetPump(ref int p_pumpNR, ref FusionPump pump)
        {
            FusionForecourt fcrt = this.GetConfig();
            if (fcrt == null)
            {
                return false;
            }

            if ((p_pumpNR <= 0) || (p_pumpNR >= fcrt.o_Pump.Length))
            {
                return false;
            }
            pump = fcrt.o_Pump[p_pumpNR];
            return pump != null;

        }
        /// <summary>
        /// The sale is marked with an empty second argument and tank 0. Any reply returns true,
        /// with the result in p_strStatus and p_strMsg. A non-empty PM replaces p_iPump with the
        /// pump named in the reply, converted with Convert.ToInt32.
        /// </summary>
        public bool SetSaleAsPumpTest(int p_lSaleID, ref int p_iPump, ref string p_strStatus, ref string p_strMsg)
        {
            FusionMsg response = m_pFusionConnection.FusionSendReceive(m_factory.getSetPumpTest(p_lSaleID, string.Empty, p_iPump, 0));
            if (response == null)
            {
                return false;
            }

            if (response.GetParameter("PM") != string.Empty)
                p_iPump = System.Convert.ToInt32(response.GetParameter("PM"));

            p_strStatus = response.GetParameter("ST");
            p_strMsg = response.GetParameter("MSG");
       
            return true;
        }
        /// <summary>
        /// Same as SetSaleAsPumpTest but passes p_iTankId, which the reply does not update.
        /// </summary>
        public bool SetSaleAsPumpTestWithReturnToTank(int p_lSaleID, ref int p_iPump, ref string p_strStatus, ref string p_strMsg, ref int p_iTankId)
        {
            FusionMsg response = m_pFusionConnection.FusionSendReceive(m_factory.getSetPumpTest(p_lSaleID, string.Empty, p_iPump, p_iTankId));
            if (response == null)
            {
                return false;
            }

            if (response.GetParameter("PM") != string.Empty)
                p_iPump = System.Convert.ToInt32(response.GetParameter("PM"));

            p_strStatus = response.GetParameter("ST");
            p_strMsg = response.GetParameter("MSG");

            return true;
        }

        /// <summary>
        /// Clears the pump-test mark, with the same reply handling as SetSaleAsPumpTest.
        /// </summary>
        public bool ClearPumpTest(int p_lSaleID, ref int p_iPump, ref string p_strStatus, ref string p_strMsg)
        {
            FusionMsg response = m_pFusionConnection.FusionSendReceive(m_factory.getClearPumpTest(p_lSaleID, "", p_iPump));
            if (response == null)
            {
                return false;
            }
            if (response.GetParameter("PM") != string.Empty)
                p_iPump = System.Convert.ToInt32(response.GetParameter("PM"));
            p_strStatus = response.GetParameter("ST");
            p_strMsg = response.GetParameter("MSG");

            return true;
        }


        /// <summary>
        /// Any reply returns true. An empty or missing TWTY or TWIP is replaced with a fixed
        /// not-configured message, so callers must compare the text to tell it from a real value.
        /// </summary>
        public bool GetFusionTwinsType(ref string p_strFTType, ref string p_strFTIP)
        {
            FusionMsg generalFCRTConfig = m_pFusionConnection.FusionSendReceive(m_factory.getGeneralFCRTConfig());

            if (generalFCRTConfig == null)
            {
                return false;
            }
            string strFTType = generalFCRTConfig.GetParameter("TWTY");
            p_strFTType = strFTType;
            if (string.IsNullOrEmpty(strFTType))
            {
                p_strFTType = "Fusion Twins not configured";
            }
            string strFTIp = generalFCRTConfig.GetParameter("TWIP");
            p_strFTIP = strFTIp;
            if (String.IsNullOrEmpty(strFTIp))
            {
                p_strFTIP = "Fusion Twins not configured";
            }
            return true;
        }

        /// <summary>
        /// TCOUNT is parsed with int.Parse, so a missing or non-numeric count throws; zero or fewer
        /// deliveries return false. Each delivery is built from the same message by its 1-based
        /// index and appended to tankDeliveries, which is not cleared first.
        /// </summary>
        public bool GetTankDeliveryById(int deliveryId, ArrayList tankDeliveries)
        {
            FusionMsg tankDeliveriesMsg = m_pFusionConnection.FusionSendReceive(m_factory.getTankDeliveryById(deliveryId));
            if (tankDeliveriesMsg == null)
            {
                return false;
            }
            if (tankDeliveriesMsg.getEventType() == "RES_EVENT_NOT_SUBSCRIBED")
            {
                return false;
            }
            int deliveries = int.Parse(tankDeliveriesMsg.GetParameter("TCOUNT"));
            if(deliveries <= 0)
            {
                return false;
            }

            for(int i = 1; i <= deliveries; ++i)
            {
                FusionTankDelivery tankDelivery = new FusionTankDelivery();
                tankDelivery.SetTankDelivery(tankDeliveriesMsg, i);
                tankDeliveries.Add(tankDelivery);
            }
            return true;
        }

        /// <summary>
        /// Returns whatever SetTankDelivery reports for the whole serialized reply; a missing reply
        /// gives false.
        /// </summary>
        public bool GetLastTankDelivery(int tankId, FusionTankDelivery tankDelivery)
        {
            FusionMsg response = m_pFusionConnection.FusionSendReceive(m_factory.getLastTankDelivery(tankId));
            if (response == null)
            {
                return false;
            }
            return tankDelivery.SetTankDelivery(response.Serialize());
        }
        /// <summary>
        /// Any reply returns true, with the four values copied as they are.
        /// </summary>
        public bool GetFusionVersionInfo(ref string strMacAddress, ref string binVersion, ref string hardwareVersion, ref string strOS)
        {
            FusionMsg fusionVersionInfo = m_pFusionConnection.FusionSendReceive(m_factory.getFusionVersionInfo());

            if (fusionVersionInfo == null)
            {
                return false;
            }


            strMacAddress = fusionVersionInfo.GetParameter("MAC");
            binVersion = fusionVersionInfo.GetParameter("BIN");
            hardwareVersion = fusionVersionInfo.GetParameter("HWV");
            strOS = fusionVersionInfo.GetParameter("OS");

            return true;
        }

        /// <summary>
        /// Reads the sale into a new FusionSale and returns the attribute for strKey. strValue is
        /// set even when the attribute is empty, and an empty value returns false just like a
        /// failed sale read.
        /// </summary>
        public bool GetPaymentInfoAttribute(int lSaleId, string strKey, ref string strValue)
        {
            FusionSale sale = new FusionSale();
            if (GetSale(lSaleId, sale) == 0)
            {
                return false;
            }
            string paymentInfoAttribute = sale.GetPaymentInfoAttribute(strKey);
            strValue = paymentInfoAttribute;
            return !string.IsNullOrEmpty(paymentInfoAttribute);
        }

        /// <summary>
        /// Mirrors GetTankDeliveryById: PRODS is parsed with int.Parse, and products 1 to PRODS are
        /// built from the same reply and appended to fcrtProducts.
        /// </summary>
        public bool GetFCRTProducts(ArrayList fcrtProducts)
        {
            FusionMsg fcrtProductsMsg = m_pFusionConnection.FusionSendReceive(m_factory.getFCRTProductsConfig());
            if (fcrtProductsMsg == null)
            {
                return false;
            }
            if (fcrtProductsMsg.getEventType() == "RES_EVENT_NOT_SUBSCRIBED")
            {
                return false;
            }
            int productCount = int.Parse(fcrtProductsMsg.GetParameter("PRODS"));
            if (productCount <= 0)
            {
                return false;
            }

            for (int i = 1; i <= productCount; ++i)
            {
                FusionProduct fcrtProduct = new FusionProduct();
                fcrtProduct.SetFusionProduct(fcrtProductsMsg, i);
                fcrtProducts.Add(fcrtProduct);
            }
            return true;
        }

        /// <summary>
        /// An empty grade name from GetGradeByID is reported as false.
        /// </summary>
        public bool GetGrade(int p_GradeNR, ref string p_GradeName)
        {
            FusionForecourt fcrt = this.GetConfig();
            if (fcrt == null)
            {
                return false;
            }
            p_GradeName = fcrt.GetGradeByID(p_GradeNR);

            return p_GradeName != string.Empty;
        }

        /// <summary>
        /// Both outputs are cleared once the configuration has been read. An unknown grade
        /// therefore returns false with empty strings, while a failed configuration read returns
        /// false with them unchanged.
        /// </summary>
        public bool GetGradeColor(int p_GradeNR, ref string p_GradeName, ref string p_GradeColor)
        {
            
            FusionForecourt fcrt = this.GetConfig();
            
            if (fcrt == null)
            {
                return false;
            }

            FusionGrade theGrade = fcrt.GetGradeDetail(p_GradeNR);
            p_GradeName = string.Empty;
            p_GradeColor = string.Empty;
            if (theGrade != null)
            {
                p_GradeName = theGrade.m_gradeDescription;
                p_GradeColor = theGrade.m_gradeColor;
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// Keep-alive and tag validation succeed on any reply; its content is not examined.
        /// </summary>
        public bool KeepAliveAn()
        {
            FusionMsg response = null;

            response = m_pFusionConnection.FusionSendReceive(m_factory.getKeepAliveAn());

            return response != null;
        }
        /// <summary>
        /// Eleven text fields must be non-empty before anything is sent: AppType, ProMod,
        /// MsgVersion, DevType, SysModel, SysVer, AccType, EntryMethod, LocalDate, LocalTime and
        /// PrimaryTrack. The others, such as product data and amounts, may be empty. If a required
        /// field is empty, false is returned with no request and the ref outputs untouched.
        /// </summary>
        public bool AuthorizeAn(string p_strAppType, string p_strProMod, string p_strMsgVersion, int p_iTerminalID, string p_strDevType, string p_strSysModel, string p_strSysVer,
            string p_strAccType, string p_strEntryMethod, int p_iPumpNum, int p_lTransNumber, string p_strLocalDate, string p_strLocalTime, string p_strPrimaryTrack, string p_strProdCod,
            string p_strPPU, string p_strProdTax, string p_strProAmount, string p_strProdQty, string p_strProdData, string p_strTransAmount, string p_strUnitCode, string p_strCurrencyCode,
            string p_strBatchNum, string p_strShiftNum, string p_strPrimaryPin, string p_strSecTrack, string p_strCustomerData, ref string p_strAuthCode, ref string p_strInvoiceNum,
            ref string p_strRespCode, ref string p_strRespText
            )
        {
            if (!(string.IsNullOrEmpty(p_strAppType) || string.IsNullOrEmpty(p_strProMod) || string.IsNullOrEmpty(p_strMsgVersion) || string.IsNullOrEmpty(p_strProMod) || string.IsNullOrEmpty(p_strDevType) ||
                string.IsNullOrEmpty(p_strSysModel) || string.IsNullOrEmpty(p_strSysVer) || string.IsNullOrEmpty(p_strAccType) || string.IsNullOrEmpty(p_strEntryMethod) ||
                string.IsNullOrEmpty(p_strLocalDate) || string.IsNullOrEmpty(p_strLocalTime) || string.IsNullOrEmpty(p_strPrimaryTrack)
                ))
            {
                 
                FusionMsg response = m_pFusionConnection.FusionSendReceive( m_factory.getAuthorizeAn(p_strAppType,p_strProMod,p_strMsgVersion,p_iTerminalID,p_strDevType,p_strSysModel,p_strSysVer,
                   p_strAccType,p_strEntryMethod,p_iPumpNum,p_lTransNumber,p_strLocalDate,p_strLocalTime,p_strPrimaryTrack,p_strProdCod,p_strPPU,p_strProdTax ,p_strProAmount,
                   p_strProdQty,p_strProdData,p_strTransAmount,p_strUnitCode,p_strCurrencyCode,p_strBatchNum,p_strShiftNum,p_strPrimaryPin,p_strSecTrack,p_strCustomerData));

                if (response == null)
                    return false;
                // true means only that a reply arrived; whether the authorization was granted must
                // be read from p_strRespCode and p_strRespText.
                p_strAuthCode = response.GetParameter("ACOD");
                p_strInvoiceNum = response.GetParameter("INV");
                p_strRespCode = response.GetParameter("RESPC");
                p_strRespText = response.GetParameter("RESPT");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the same checks as AuthorizeAn plus a non-empty p_strAuthCode, which is sent
        /// along. The reply fills only the invoice number and the response code and text.
        /// </summary>
        public bool CompletionAn(string p_strAppType, string p_strProMod, string p_strMsgVersion, int p_iTerminalID, string p_strDevType, string p_strSysModel, string p_strSysVer,
            string p_strAccType, string p_strEntryMethod, int p_iPumpNum, int p_lTransNumber, string p_strLocalDate, string p_strLocalTime, string p_strPrimaryTrack, string p_strProdCod,
            string p_strPPU, string p_strProdTax, string p_strProAmount, string p_strProdQty, string p_strProdData, string p_strTransAmount, string p_strUnitCode, string p_strCurrencyCode,
            string p_strBatchNum, string p_strShiftNum, string p_strPrimaryPin, string p_strSecTrack, string p_strCustomerData, string p_strAuthCode, ref string p_strInvoiceNum,
            ref string p_strRespCode, ref string p_strRespText
            )
        {
            if (!(string.IsNullOrEmpty(p_strAppType) || string.IsNullOrEmpty(p_strProMod) || string.IsNullOrEmpty(p_strMsgVersion) || string.IsNullOrEmpty(p_strProMod) || string.IsNullOrEmpty(p_strDevType) ||
                string.IsNullOrEmpty(p_strSysModel) || string.IsNullOrEmpty(p_strSysVer) || string.IsNullOrEmpty(p_strAccType) || string.IsNullOrEmpty(p_strEntryMethod) ||
                string.IsNullOrEmpty(p_strLocalDate) || string.IsNullOrEmpty(p_strLocalTime) || string.IsNullOrEmpty(p_strPrimaryTrack) || string.IsNullOrEmpty(p_strAuthCode)
                ))
            {
                 
                FusionMsg response = m_pFusionConnection.FusionSendReceive( m_factory.getCompletionAn(p_strAppType,p_strProMod, p_strMsgVersion,p_iTerminalID,p_strDevType,p_strSysModel, p_strSysVer,
                   p_strAccType, p_strEntryMethod,p_iPumpNum,p_lTransNumber,p_strLocalDate,p_strLocalTime,p_strPrimaryTrack,p_strProdCod,p_strPPU, p_strProdTax,p_strProAmount,
                   p_strProdQty,p_strProdData,p_strTransAmount,p_strUnitCode,p_strCurrencyCode,p_strBatchNum,p_strShiftNum,p_strPrimaryPin,p_strSecTrack,p_strCustomerData,p_strAuthCode));

                if (response == null)
                    return false;
                
                p_strInvoiceNum = response.GetParameter("INV");
                p_strRespCode = response.GetParameter("RESPC");
                p_strRespText = response.GetParameter("RESPT");
                return true;
            }

            return false;
        }
        public bool TagValidationAn()
        {
            FusionMsg response = null;
            response = m_pFusionConnection.FusionSendReceive(m_factory.getTagValidationAn());

            return response != null;
        }

        /// <summary>
        /// Requires the same fields as AuthorizeAn except the primary track, and succeeds when any
        /// reply arrives.
        /// </summary>
        public bool CancelationAn(string p_strAppType, string p_strProMod, string p_strMsgVersion, int p_iTerminalID, string p_strDevType, string p_strSysModel, string p_strSysVer, string p_strAccType,
            string p_strEntryMethod, int p_iPumpNum, int p_lTransNumber, string p_strLocalDate, string p_strLocalTime)
        {
            if (!(string.IsNullOrEmpty(p_strAppType) || string.IsNullOrEmpty(p_strProMod) || string.IsNullOrEmpty(p_strMsgVersion) || string.IsNullOrEmpty(p_strProMod) || string.IsNullOrEmpty(p_strDevType) ||
                string.IsNullOrEmpty(p_strSysModel) || string.IsNullOrEmpty(p_strSysVer) || string.IsNullOrEmpty(p_strAccType) || string.IsNullOrEmpty(p_strEntryMethod) ||
                string.IsNullOrEmpty(p_strLocalDate) || string.IsNullOrEmpty(p_strLocalTime)
                ))
            {

                return (m_pFusionConnection.FusionSendReceive( m_factory.getCancelationAn(p_strAppType,p_strProMod, p_strMsgVersion,p_iTerminalID,p_strDevType,p_strSysModel, p_strSysVer,
                   p_strAccType, p_strEntryMethod,p_iPumpNum,p_lTransNumber,p_strLocalDate,p_strLocalTime)) != null);                    
            }

            return false;
        }

        /// <summary>
        /// Turns a comma-separated list into its entries, dropping empty ones and keeping the text
        /// before the first '@' in each. For example, "1@A,,3@B" gives "1" and "3", and "4" gives
        /// "4".
        /// </summary>
        private ArrayList splitMessage(String hosesOrGrades)
        {
            string[] hosesGradesString = hosesOrGrades.Split(',');
            ArrayList hosesGradesArray = new ArrayList();
            for (int i = 0; i < hosesGradesString.Length; i++)
            {
                string hoseGrade = hosesGradesString[i];
                if (!string.IsNullOrEmpty(hoseGrade))
                {
                    hosesGradesArray.Add(hoseGrade.Split('@')[0]);
                }
                
            }

            return hosesGradesArray;
            
        }

        /// <summary>
        /// The kind is recorded before its messages are sent, so a later call for the same kind
        /// sends nothing even if these sends failed. Replies to these messages are not read here.
        /// </summary>
        private void subscribe(SubscriptionType subscription)
        {
            if (subscriptionList.Contains(subscription))
            {
                return;
            }
            subscriptionList.Add(subscription);

            switch (subscription)
            {
                // Pump status: subscribe to status changes with "*", then ask for the status with
                // pump 0.
                case SubscriptionType.PumpStatus:
                    m_pFusionConnection.send(m_factory.getSubscribePumpStatusChange("*"));
                    m_pFusionConnection.send(m_factory.getPumpStatus(0)); // requests all pumps status
                    break;
                // Sales: request the last sale with pump 0, then subscribe to transactions and to
                // cleared payments.
                case SubscriptionType.PumpSale:
                    m_pFusionConnection.send(m_factory.getPumpGetLastSale(0));
                    m_pFusionConnection.send(m_factory.getSubscribePumpTransactions());
                    m_pFusionConnection.send(m_factory.getSubscribePaymentCleared());
                    break;
                case SubscriptionType.PumpPriceLv:
                    m_pFusionConnection.send(m_factory.getSubscribePumpPriceLevelChange("*"));
                    break;
                case SubscriptionType.PumpPrice:
                    m_pFusionConnection.send(m_factory.getSubscribePriceChange());
                    break;
                // Totalizers: subscribe with "*" and request totals with pump 0.
                case SubscriptionType.PumpTotalizer:
                    m_pFusionConnection.send(m_factory.getSubscribePumpTotalizers("*"));
                    m_pFusionConnection.send(m_factory.getPumpTotals(0));
                    break;
                // VIR: subscribe to reader status changes with "*" and request the status with
                // reader 0.
                case SubscriptionType.VIR:
                    m_pFusionConnection.send(m_factory.getSubscribeVIRReaderStatus("*"));
                    m_pFusionConnection.send(m_factory.getVIRStatus(0));
                    break;
                case SubscriptionType.Shift:
                    m_pFusionConnection.send(m_factory.getSubscribeShiftClose());
                    break;
                default:
                    break;
            }
            
        }
    }
}
