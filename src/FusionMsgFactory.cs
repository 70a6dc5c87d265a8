/*
 * Builds outgoing FusionMsg request, event and subscription objects for pumps, prices, tanks,
 * readers, terminals, sales, payments, shifts and acceptance-network calls. Each public method
 * creates a new FusionMsg, sets an event type, a message type or both, and for the AN requests a
 * destination too. It then adds named parameters and returns the message. The factory keeps no
 * state, so its methods can be called in any order. Device-scoped names end in the device number
 * padded to three digits, while subscription names append a caller-supplied string as is.
 */
using System;
using System.Collections;

class FusionMsgFactory
{

    /// <summary>
    /// Turns a '|'-separated list into a Hashtable with keys PTE_001, PTE_002 and so on, in input
    /// order. Pieces that are empty or only whitespace are skipped, and kept pieces are stored
    /// untrimmed. A PTEC entry holds the kept count as a boxed int. Example: "A| |B" gives
    /// PTE_001="A", PTE_002="B", PTEC=2. Hashtable enumeration does not follow insertion order, so
    /// consumers can rely on the keys but not on their order.
    /// </summary>
    private Hashtable extractPteData(string pteData)
    {
        Hashtable retVal = new Hashtable();
        // A null input throws NullReferenceException here. A blank or whitespace-only input
        // returns an empty table with no PTEC key, so the caller's addParameters receives nothing.
        if (pteData.Trim() != string.Empty)
        {
            int count = 0;
            string[] data = pteData.Split('|');

            for (int i=0; i<data.Length; i++)
            {
                string pte = data[i];
                if (pte.Trim() != string.Empty)
                {
                    count++;
                    // count advances only for kept pieces, so the numbering has no gaps even when
                    // blanks sit between entries. The 000 format pads to three digits, and past
                    // 999 the keys just grow to four digits, as in PTE_1000.
                    retVal.Add(string.Format("PTE_{0:000}", count), pte);
                }
            }
            // This check leaves PTEC out when every piece was blank. Only PTE_ keys exist at this
            // point, so Count equals count.
            if (retVal.Count > 0)
                retVal.Add("PTEC", retVal.Count);
        }
        return retVal;
    }

    /// <summary>
    /// Sets only the ECHO message type, with no event type and no parameters, unlike every request
    /// builder below.
    /// </summary>
    public FusionMsg getEcho()
    {
        FusionMsg RetVal = new FusionMsg();

        RetVal.setMessageType("ECHO");

        return RetVal;

    }

    /// <summary>
    /// Every int-based device builder formats the id with {0:000}. For example, 7 gives
    /// REQ_PUMP_GET_PRICE_LEVEL_ID_007 and 12 gives _012. 1234 keeps all four digits, and -5
    /// becomes -005.
    /// </summary>
    public FusionMsg getPriceLevel(int p_idPump)
    {
        FusionMsg RetVal = new FusionMsg();

        RetVal.setEventType("REQ_PUMP_GET_PRICE_LEVEL_ID_" + string.Format("{0:000}", p_idPump));

        return RetVal;
    }

    /// <summary>
    /// Sends the hose as HO text after the pump-scoped totals event type. The one-argument overload
    /// below sends the same event type without HO.
    /// </summary>
    public FusionMsg getPumpTotals(int idPump, int hose)
    {
       FusionMsg RetVal = new FusionMsg();

       RetVal.setEventType("REQ_PUMP_GET_TOTALS_ID_" + string.Format("{0:000}", idPump));
       RetVal.addParameter("HO", Convert.ToString(hose));

       return RetVal;

    }

    public FusionMsg getPumpTotals(int p_idPump)
    {
        FusionMsg retVal = new FusionMsg();
        
        retVal.setEventType("REQ_PUMP_GET_TOTALS_ID_" + string.Format("{0:000}", p_idPump));

        return retVal;
    }

    public FusionMsg getPumpAuth(int p_idPump)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_AUTH_ID_" + string.Format("{0:000}", p_idPump));

        return retVal;
    }

    public FusionMsg getPumpStatus(int idPump)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_STATUS_ID_" + string.Format("{0:000}", idPump));
        return retVal;
    }

    /// <summary>
    /// Builds a RES_EVENT_NOT_SUBSCRIBED message whose REQ parameter names the pump's get-last-sale
    /// request. It uses the same three-digit padding as getPumpGetLastSale, so both produce the
    /// same request name for a given pump.
    /// </summary>
    public FusionMsg getStatusError(int p_idPump)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("RES_EVENT_NOT_SUBSCRIBED");
        retVal.addParameter("REQ", "REQ_PUMP_GET_LAST_SALE_ID_" + string.Format("{0:000}", p_idPump));

        return retVal;
    }
    
    public FusionMsg getPumpGetInfo(int p_idPump)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_GET_INFO_ID_" + string.Format("{0:000}", p_idPump));

        return retVal;
    }
    
    public FusionMsg getPumpOpen(int p_idPump)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_OPEN_ID_" + string.Format("{0:000}", p_idPump));
        return retVal;
    }

    public FusionMsg getPumpClose(int p_idPump)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_CLOSE_ID_" + string.Format("{0:000}", p_idPump));
        return retVal;
    }
    
    public FusionMsg getPumpDeAuth(int p_idPump)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_DEAUTH_ID_" + string.Format("{0:000}", p_idPump));
        return retVal;
    }

    public FusionMsg getPumpPause(int p_idPump)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_PAUSE_ID_" + string.Format("{0:000}", p_idPump));
        return retVal;
    }
    
    public FusionMsg getPumpReauth(int p_idPump)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_REAUTH_ID_" + string.Format("{0:000}", p_idPump));
        return retVal;
    }
    
    public FusionMsg getPumpClearPreset(int p_idPump)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_CLEAR_PRESET_ID_" + string.Format("{0:000}", p_idPump));
        return retVal;
    }
    
    /// <summary>
    /// Builds a grade-based preset. VA is passed through as given and TY is always added, while GR,
    /// PAY_PID and PAY_IN are added only when their checks pass. Grade and TransactionID go in as
    /// ints, not as the Convert.ToString text used elsewhere.
    /// </summary>
    public FusionMsg getPumpGradePreset(int Pump, string PresetType, string Value, int Grade, int TransactionID, string PaymentInformation)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_PRESET_ID_" + string.Format("{0:000}", Pump));
        retVal.addParameter("VA", Value);
        // The comparison is exact and case-sensitive, so "volume", "Volume", null or any other
        // text all produce TY=MONEY.
        if (PresetType == "VOLUME")
            retVal.addParameter("TY", "VOLUME");
        else
            retVal.addParameter("TY", "MONEY");
        // Grade 0 leaves GR out. Any other value, including a negative one, is sent.
        if (Grade != 0)
            retVal.addParameter("GR", Grade);
        
        // Zero and negative transaction ids leave PAY_PID out.
        if (TransactionID > 0)        
            retVal.addParameter("PAY_PID", TransactionID);
        
        // Only the exact empty string leaves PAY_IN out.
        if (PaymentInformation != "")
        {
          retVal.addParameter("PAY_IN",PaymentInformation);
        }

        return retVal;
    }

    /// <summary>
    /// Builds the same message as the six-argument overload but stops before the PAY_IN step, so it
    /// never sends payment information.
    /// </summary>
    public FusionMsg getPumpGradePreset(int Pump, string PresetType, string Value, int Grade, int TransactionID)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_PRESET_ID_" + string.Format("{0:000}", Pump));
        retVal.addParameter("VA", Value);
        if (PresetType == "VOLUME")
            retVal.addParameter("TY", "VOLUME");
        else
            retVal.addParameter("TY", "MONEY");
        if (Grade != 0)
            retVal.addParameter("GR", Grade);

        if (TransactionID > 0)
            retVal.addParameter("PAY_PID", TransactionID);

        return retVal;
    }
    
    /// <summary>
    /// Hose-based counterpart of getPumpGradePreset. The hose arrives as a string and goes into HO,
    /// where the other method puts a grade into GR. The TY, PAY_PID and PAY_IN rules are the same.
    /// </summary>
    public FusionMsg getPumpHosePreset(int Pump, string PresetType, string Value, string Hose, int TransactionID, string PaymentInformation)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_PRESET_ID_" + string.Format("{0:000}", Pump));
        retVal.addParameter("VA", Value);
        if (PresetType == "VOLUME")
            retVal.addParameter("TY", "VOLUME");
        else
            retVal.addParameter("TY", "MONEY");
        // A null or empty hose leaves HO out, while a whitespace-only hose is still sent.
        if ( Hose != null && Hose.Length > 0 )
            retVal.addParameter("HO", Hose);
        if (TransactionID > 0)          
            retVal.addParameter("PAY_PID", TransactionID);
        if (PaymentInformation != "")
        {
          retVal.addParameter("PAY_IN",PaymentInformation);
        }
    
        return retVal;
    }

    public FusionMsg getFCRTGradesConfig()
    {
        FusionMsg retVal = new FusionMsg();
        
        retVal.setEventType("REQ_FCRT_GRADES_CONFIG");
        
        return retVal;
    }

    public FusionMsg getFCRTPumpsConfig()
    {
        FusionMsg retVal = new FusionMsg();
       
        retVal.setEventType("REQ_FCRT_PUMPS_CONFIG");
        
        return retVal;
    }

    /// <summary>
    /// Sends a single price entry: QTY is 1, and G01NR, G01LV and G01PR carry the grade, level and
    /// price. Price is passed as a string, so its number format is up to the caller.
    /// getPumpSetPrice builds an identical message.
    /// </summary>
    public FusionMsg getPricesSetNewPriceChange(int Grade, int Level, string Price)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PRICES_SET_NEW_PRICE_CHANGE");
        retVal.addParameter("QTY", "1");
        retVal.addParameter("G01NR", Convert.ToString(Grade));
        retVal.addParameter("G01LV", Convert.ToString(Level));
        retVal.addParameter("G01PR",  Price);
        return retVal;
    }
    
    public FusionMsg getTerminalOpen(int terminalID)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_TERMINAL_OPEN_ID_" + string.Format("{0:000}",terminalID));

        return retVal;
    }

    public FusionMsg getTerminalClose(int terminalID)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_TERMINAL_CLOSE_ID_" + string.Format("{0:000}", terminalID));

        return retVal;
    }

    public FusionMsg getVIRStartRead(int VIR)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_VIR_START_READ_ID_" + string.Format("{0:000}", VIR));
        return retVal;
    }

    public FusionMsg getVIRStopRead(int VIR)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_VIR_STOP_READ_ID_" + string.Format("{0:000}", VIR));
        return retVal;
    }
    
    public FusionMsg getVIRStatus(int VIR)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_VIR_STATUS_ID_" + string.Format("{0:000}", VIR));
        return retVal;
    }

    public FusionMsg getTankInfo(int tankID)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_TANK_INFO_ID_" + string.Format("{0:000}", tankID));
        return retVal;
    }


    /// <summary>
    /// saleID is converted to text for SA. ClearType and ClearAttribute are passed through as
    /// given, without checks.
    /// </summary>
    public FusionMsg getPaymentClearSale(int saleID, string ClearType, string ClearAttribute)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PAYMENT_CLEAR_SALE");
        retVal.addParameter("SA", Convert.ToString(saleID));
        retVal.addParameter("TY", ClearType);
        retVal.addParameter("AT", ClearAttribute);
        
        return retVal;
    }
    
    public FusionMsg getPumpGetLastSale(int PumpNr)
    {
        FusionMsg retVal = new FusionMsg();
        
        retVal.setEventType("REQ_PUMP_GET_LAST_SALE_ID_" + string.Format("{0:000}", PumpNr));

        return retVal;
    }
    
    /// <summary>
    /// SID is sent as text here, while the first error overload below adds it as an int.
    /// </summary>
    public FusionMsg getSaleDetail(int saleID)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_GET_SALE_DETAIL");
        retVal.addParameter("SID", Convert.ToString(saleID));
        
        return retVal;
    }

    /// <summary>
    /// Keeps the sale-detail request event type but adds RC=ERROR, a fixed not-found MSG and the
    /// sale id. The parameterless overload builds the same message without SID.
    /// </summary>
    public FusionMsg getSaleDetailError(int saleID)
    {
        FusionMsg retVal = new FusionMsg();
        retVal.setEventType("REQ_GET_SALE_DETAIL");
        retVal.addParameter("RC", "ERROR");
        retVal.addParameter("MSG", "SSF_TRANS_ERROR_SALE_DETAIL_NOT_FOUND");
        retVal.addParameter("SID", saleID);
        return retVal;
    }

    public FusionMsg getSaleDetailError()
    {
        FusionMsg retVal = new FusionMsg();
        retVal.setEventType("REQ_GET_SALE_DETAIL");
        retVal.addParameter("RC", "ERROR");
        retVal.addParameter("MSG", "SSF_TRANS_ERROR_SALE_DETAIL_NOT_FOUND");
        return retVal;
    }

    /// <summary>
    /// The sale id goes in as SA text, the same key getPaymentClearSale uses for it.
    /// </summary>
    public FusionMsg getUnPaySale(int p_lSaleID)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PAYMENT_UNPAY_SALE");
        retVal.addParameter("SA", Convert.ToString(p_lSaleID));

        return retVal;
    }
    
    public FusionMsg getPumpDeliveryProgress(int Pump )
    {
        FusionMsg retVal = new FusionMsg();
        
        retVal.setEventType("REQ_PUMP_DELIVERY_PROGRESS_ID_" + string.Format("{0:000}", Pump));

        return retVal;
    }

    /// <summary>
    /// The level is sent as LV text after the pump-padded event type.
    /// </summary>
    public FusionMsg getPumpSetPriceLevel(int pump, int level)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_SET_PRICE_LEVEL_ID_" + string.Format("{0:000}", pump));
        retVal.addParameter("LV", Convert.ToString(level));
        return retVal;

    }

    /// <summary>
    /// Builds the same REQ_PRICES_SET_NEW_PRICE_CHANGE message as getPricesSetNewPriceChange. It
    /// takes no pump number, so nothing in the message is pump-specific.
    /// </summary>
    public FusionMsg getPumpSetPrice(int Grade, int Level, string Price)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PRICES_SET_NEW_PRICE_CHANGE");
        retVal.addParameter("QTY", "1");
        retVal.addParameter("G01NR", Convert.ToString(Grade));
        retVal.addParameter("G01LV", Convert.ToString(Level));
        retVal.addParameter("G01PR", Price);
        return retVal;

    }
    
    /// <summary>
    /// Hose preset variant for callers that pass native data. Value points to a zero-terminated
    /// ANSI string, and PresetType is a number where only 1 selects VOLUME. The pointer is read at
    /// once and not kept. Hose 0 leaves HO out, and HO and PAY_PID are added as ints.
    /// </summary>
    public unsafe FusionMsg getPumpPresetPay(int Pump, sbyte* Value, int PresetType, int Hose, int TransactionID)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_PRESET_ID_" + string.Format("{0:000}", Pump));
        // Copies bytes up to the first zero into a managed string. A null pointer gives null,
        // which is then passed as VA.
        string value = System.Runtime.InteropServices.Marshal.PtrToStringAnsi((IntPtr)Value);
        
        retVal.addParameter("VA", value);
        
        // 1 selects VOLUME, and 0, 2 or any other number selects MONEY.
        if (PresetType == 1)
            retVal.addParameter("TY", "VOLUME");
        else
            retVal.addParameter("TY", "MONEY");
        
        if (Hose != 0)
            retVal.addParameter("HO", Hose);
        
        if (TransactionID > 0)          
            retVal.addParameter("PAY_PID", TransactionID);
        
        return retVal;
    }


    /// <summary>
    /// Grade counterpart of getPumpPresetPay. PresetType comes before Value here but after it in
    /// getPumpPresetPay, so callers must follow each signature's own order. Grade 0 leaves GR out
    /// and TransactionID must be positive to send PAY_PID.
    /// </summary>
    public unsafe FusionMsg getPumpPresetGradePay(int Pump, int PresetType, sbyte* Value, int Grade, int TransactionID)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PUMP_PRESET_ID_" + string.Format("{0:000}", Pump));
        string value = System.Runtime.InteropServices.Marshal.PtrToStringAnsi((IntPtr)Value);
        
        retVal.addParameter("VA", value);
        
        if (PresetType == 1)
            retVal.addParameter("TY", "VOLUME");
        else
            retVal.addParameter("TY", "MONEY");
        
        if (Grade != 0)
            retVal.addParameter("GR", Grade);
               
        if (TransactionID > 0)          
            retVal.addParameter("PAY_PID", TransactionID);
        
        return retVal;
    }

    
    /// <summary>
    /// Subscription builders pair the SUBSCRIBE message type with an event name in the event type
    /// and add no parameters.
    /// </summary>
    public FusionMsg getSubscribePumpTransactions()
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setMessageType("SUBSCRIBE");         
        retVal.setEventType("EVT_PUMP_NEW_TRANSACTION");     
  
        return retVal;
    }
    
    public FusionMsg getSubscribePaymentCleared()
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setMessageType("SUBSCRIBE");
        retVal.setEventType("EVT_PAYMENT_SALE_CLEARED");

        return retVal;
    }
    
    /// <summary>
    /// Pairs the UNSUBSCRIBE message type with the last-sale request name. query is appended
    /// verbatim, so the caller supplies any padding, for example "001" rather than "1".
    /// </summary>
    public FusionMsg getUnsubscribePumpGetLastSale(string query)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setMessageType("UNSUBSCRIBE");
        retVal.setEventType("REQ_PUMP_GET_LAST_SALE_ID_" + query);

        return retVal;
    }

    /// <summary>
    /// Unlike the int-based builders, query is concatenated with no formatting. Passing "7" yields
    /// EVT_PUMP_STATUS_CHANGE_ID_7, not _007, and the following subscription builders behave the
    /// same way.
    /// </summary>
    public FusionMsg getSubscribePumpStatusChange(string query)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setMessageType("SUBSCRIBE");
        retVal.setEventType("EVT_PUMP_STATUS_CHANGE_ID_" + query);

        return retVal;
    }
    
    public FusionMsg getSubscribePumpTotalizers(string query)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setMessageType("SUBSCRIBE");
        retVal.setEventType("EVT_PUMP_TOTALIZER_UPDATE_ID_" + query);

        return retVal;
    }

    public FusionMsg getSubscribePumpPriceLevelChange(string query)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setMessageType("SUBSCRIBE");
        retVal.setEventType("EVT_PUMP_PRICE_LEVEL_ID_" + query);

        return retVal;
    }

    public FusionMsg getSubscribeVIRReaderStatus(string query)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setMessageType("SUBSCRIBE");
        retVal.setEventType("EVT_VIR_READER_STATUS_CHANGE_ID_" + query);

        return retVal;
    }

    /// <summary>
    /// Builds a pump totalizer-update event for one pump and hose rather than a request. ATCVT is
    /// always added with an empty value.
    /// </summary>
    public FusionMsg getPumpGetTotalsEvent(int idPump, int hose, string hTM, string hTV)
    {
        FusionMsg RetVal = new FusionMsg();

        RetVal.setEventType("EVT_PUMP_TOTALIZER_UPDATE_ID_" + string.Format("{0:000}", idPump));
        RetVal.addParameter("HO", Convert.ToString(hose));
        // The arguments are declared as (hTM, hTV), but VT takes hTV and MT takes hTM. Each value
        // goes to the key matching its last letter, so callers must keep the declared order.
        RetVal.addParameter("VT", hTV);
        RetVal.addParameter("MT", hTM);
        RetVal.addParameter("ATCVT", string.Empty);

        return RetVal;

    }

    /// <summary>
    /// The period type goes into PT as given. No period id is sent, unlike the sales-by requests
    /// below.
    /// </summary>
    public FusionMsg getShiftClose(String type)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_SHIFT_CLOSE_PERIOD");
        retVal.addParameter("PT", type);

        return retVal;
    }
    
    #region CloseShift
    
    /// <summary>
    /// Sends only the event type, with no period type or id. getPeriodStatusRequestByID is the
    /// variant that selects a period.
    /// </summary>
    public FusionMsg getShiftPeriodStatus()
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_SHIFT_PERIOD_STATUS");

        return retVal;
    }
    
    /// <summary>
    /// The shift id is added as a number, while PT is added as a string.
    /// </summary>
    public FusionMsg getPeriodStatusRequestByID( int shiftID ,string pt)
    {
        FusionMsg retVal = new FusionMsg();
        
        retVal.setEventType("REQ_SHIFT_PERIOD_STATUS_BY_ID");
        retVal.addParameter( "SID", shiftID );
	    retVal.addParameter("PT", pt);

        return retVal;
    }

    /// <summary>
    /// The shift-period sales requests send PT and PID as given, then merge in the numbered entries
    /// extractPteData derives from pte. A blank pte adds no entries and no PTEC, while a null pte
    /// throws inside extractPteData.
    /// </summary>
    public FusionMsg getShiftPeriodSalesByGrade(String type, String periodID, String pte)
    {
        FusionMsg retVal = new FusionMsg();
        
        retVal.setEventType("REQ_SHIFT_PERIOD_SALES_BY_GRADE");
        retVal.addParameter("PT", type);
        retVal.addParameter("PID", periodID);
        retVal.addParameters(this.extractPteData(pte));

        return retVal;
    }
    
    public FusionMsg getShiftPeriodSalesByType(String type, String periodID, String pte)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_SHIFT_PERIOD_SALES_BY_TYPE");
        retVal.addParameter("PT", type);
        retVal.addParameter("PID", periodID);
        retVal.addParameters(this.extractPteData(pte));

        return retVal;
    }

    public FusionMsg PeriodSalesByPaymentSaleTypes(String type, String periodID, String pte)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_SHIFT_PERIOD_SALES_BY_PAYMENT_SALE_TYPES");
        retVal.addParameter("PT", type);
        retVal.addParameter("PID", periodID);
        retVal.addParameters(this.extractPteData(pte));

        return retVal;
    }
    public FusionMsg getShiftPeriodSalesByHoseType(String type, String periodID, String pte)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_SHIFT_PERIOD_SALES_BY_HOSE_TYPE");
        retVal.addParameter("PT", type);
        retVal.addParameter("PID", periodID);
        retVal.addParameters(this.extractPteData(pte));

        return retVal;
    }
    public FusionMsg getShiftPeriodSalesByPaymentType(String type, String periodID, String pte)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_SHIFT_PERIOD_SALES_BY_PAYMENT_TYPE");
        retVal.addParameter("PT", type);
        retVal.addParameter("PID", periodID);
        // This request also sends the whole pte string as PTE, alongside the PTE_nnn and PTEC
        // entries the other sales-by requests send.
        retVal.addParameter( "PTE", pte );
        retVal.addParameters(this.extractPteData(pte));

        return retVal;
    }
    #endregion
    
    public FusionMsg getSubscribeShiftClose()
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setMessageType("SUBSCRIBE");
        retVal.setEventType("EVT_SHIFT_PERIOD_CLOSE");

        return retVal;
    }
        
    public FusionMsg getSubscribePriceChange()
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setMessageType("SUBSCRIBE");
        retVal.setEventType("EVT_NEW_PRICES_LOADED");

        return retVal;
    }

    /// <summary>
    /// The sale id and pump go in as text. AT is skipped when null or empty, and TANK is sent only
    /// for a positive tank id, so 0 or a negative id leaves it out.
    /// </summary>
    public FusionMsg getSetPumpTest(int saleID, string saleAttr, int pump, int tankId)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_PAYMENT_PUMP_TEST");
        retVal.addParameter("SA", Convert.ToString(saleID));
        if(!string.IsNullOrEmpty(saleAttr))
            retVal.addParameter("AT", saleAttr);
        retVal.addParameter("PM", Convert.ToString(pump));
        if (tankId > 0)
            retVal.addParameter("TANK", Convert.ToString(tankId));
        return retVal;
    }

    /// <summary>
    /// Uses the same SA, AT and PM rules as getSetPumpTest, without a tank parameter.
    /// </summary>
    public FusionMsg getClearPumpTest(int saleID, string saleAttr, int pump)
    {
        FusionMsg retVal = new FusionMsg();
        retVal.setEventType("REQ_PAYMENT_CLEAR_PUMP_TEST");
        retVal.addParameter("SA", Convert.ToString(saleID));
        if(!string.IsNullOrEmpty(saleAttr))
            retVal.addParameter("AT", saleAttr);
        retVal.addParameter("PM", Convert.ToString(pump));
        return retVal;
    }

    public FusionMsg getGeneralFCRTConfig()
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_FCRT_GET_GRAL_CONFIG");
        return retVal;
    }
    
    public FusionMsg getLastConfig()
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_LAST_CONFIG_ID");
        return retVal;
    }
    
     
    public FusionMsg getLastTankDelivery( int tankId)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_LAST_TANK_DELIVERY_ID_"  + string.Format("{0:000}", tankId));
        return retVal;
    }
    
    /// <summary>
    /// The delivery id is sent as DID text. getLastTankDelivery instead puts a padded tank id in
    /// the event name.
    /// </summary>
    public FusionMsg getTankDeliveryById(int deliveryId)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_GET_TANK_DELIVERY");
        retVal.addParameter("DID", Convert.ToString(deliveryId));   
        return retVal;
    }
    
    public FusionMsg getFusionVersionInfo()
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_GET_FUSION_VERSION");

        return retVal;
    }

    public FusionMsg getFCRTProductsConfig()
    {

        FusionMsg retVal = new FusionMsg();

        retVal.setEventType("REQ_FCRT_PRODUCTS_CONFIG");

        return retVal;
    }

    /// <summary>
    /// Unlike the other builders, the AN methods set a fixed destination before the event type. The
    /// keep-alive and tag-validation requests add no parameters.
    /// </summary>
    public FusionMsg getKeepAliveAn()
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setDestination("ationet");
        retVal.setEventType("REQ_KEEPALIVE_AN");

        return retVal;
    }

    /// <summary>
    /// Each argument becomes one parameter in a fixed key order. The three ints are converted with
    /// Convert.ToString, and the strings are passed through unchecked. getCompletionAn repeats this
    /// key list and adds ACOD, and getCancelationAn uses its first thirteen keys, so any key change
    /// must be mirrored in all three.
    /// </summary>
    public FusionMsg getAuthorizeAn(String p_strAppType,
                                    String p_strProMod,
                                    String p_strMsgVersion,
                                    int p_iTerminalID,
                                    String p_strDevType,
                                    String p_strSysModel,
                                    String p_strSysVer,
                                    String p_strAccType,
                                    String p_strEntryMethod,
                                    int p_iPumpNum,
                                    int p_lTransNumber,
                                    String p_strLocalDate,
                                    String p_strLocalTime,
                                    String p_strPrimaryTrack,
                                    String p_strProdCod,
                                    String p_strPPU,
                                    String p_strProdTax,
                                    String p_strProAmount,
                                    String p_strProdQty,
                                    String p_strProdData,
                                    String p_strTransAmount,
                                    String p_strUnitCode,
                                    String p_strCurrencyCode,
                                    String p_strBatchNum,
                                    String p_strShiftNum,
                                    String p_strPrimaryPin,
                                    String p_strSecTrack,
                                    String p_strCustomerData)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setDestination("ationet");
        retVal.setEventType("REQ_AUTH_AN"); //request authorization to the Acceptance Network

        retVal.addParameter("AT", p_strAppType);
        retVal.addParameter("PM", p_strProMod);
        retVal.addParameter("MF", p_strMsgVersion);
        retVal.addParameter("TI", Convert.ToString(p_iTerminalID));
        retVal.addParameter("DT", p_strDevType);
        retVal.addParameter("SM", p_strSysModel);
        retVal.addParameter("SV", p_strSysVer);
        retVal.addParameter("ATY", p_strAccType);
        retVal.addParameter("EM", p_strEntryMethod);
        retVal.addParameter("PUN", Convert.ToString(p_iPumpNum));
        retVal.addParameter("TSN", Convert.ToString(p_lTransNumber));
        retVal.addParameter("LDT", p_strLocalDate);
        retVal.addParameter("LTI", p_strLocalTime);
        retVal.addParameter("PT", p_strPrimaryTrack);
        retVal.addParameter("PC", p_strProdCod);
        retVal.addParameter("PUP", p_strPPU);
        retVal.addParameter("PTAX", p_strProdTax);
        retVal.addParameter("PAM", p_strProAmount);
        retVal.addParameter("PQTY", p_strProdQty);
        retVal.addParameter("PDAT", p_strProdData);
        retVal.addParameter("TAM", p_strTransAmount);
        retVal.addParameter("UC", p_strUnitCode);
        retVal.addParameter("CC", p_strCurrencyCode);
        retVal.addParameter("BN", p_strBatchNum);
        retVal.addParameter("SN", p_strShiftNum);
        retVal.addParameter("PPIN", p_strPrimaryPin);
        retVal.addParameter("ST", p_strSecTrack);
        retVal.addParameter("CD", p_strCustomerData);

        return retVal;
    }

    public FusionMsg getCompletionAn(String p_strAppType,
                                     String p_strProMod,
                                     String p_strMsgVersion,
                                     int p_iTerminalID,
                                     String p_strDevType,
                                     String p_strSysModel,
                                     String p_strSysVer,
                                     String p_strAccType,
                                     String p_strEntryMethod,
                                     int p_iPumpNum,
                                     int p_lTransNumber,
                                     String p_strLocalDate,
                                     String p_strLocalTime,
                                     String p_strPrimaryTrack,
                                     String p_strProdCod,
                                     String p_strPPU,
                                     String p_strProdTax,
                                     String p_strProAmount,
                                     String p_strProdQty,
                                     String p_strProdData,
                                     String p_strTransAmount,
                                     String p_strUnitCode,
                                     String p_strCurrencyCode,
                                     String p_strBatchNum,
                                     String p_strShiftNum,
                                     String p_strPrimaryPin,
                                     String p_strSecTrack,
                                     String p_strCustomerData,
                                     String p_strAuthCode)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setDestination("ationet");
        retVal.setEventType("REQ_COMPL_AN"); //request completion to the Acceptance Network

        retVal.addParameter("AT", p_strAppType);
        retVal.addParameter("PM", p_strProMod);
        retVal.addParameter("MF", p_strMsgVersion);
        retVal.addParameter("TI", Convert.ToString(p_iTerminalID));
        retVal.addParameter("DT", p_strDevType);
        retVal.addParameter("SM", p_strSysModel);
        retVal.addParameter("SV", p_strSysVer);
        retVal.addParameter("ATY", p_strAccType);
        retVal.addParameter("EM", p_strEntryMethod);
        retVal.addParameter("PUN", Convert.ToString(p_iPumpNum));
        retVal.addParameter("TSN", Convert.ToString(p_lTransNumber));
        retVal.addParameter("LDT", p_strLocalDate);
        retVal.addParameter("LTI", p_strLocalTime);
        retVal.addParameter("PT", p_strPrimaryTrack);
        retVal.addParameter("PC", p_strProdCod);
        retVal.addParameter("PUP", p_strPPU);
        retVal.addParameter("PTAX", p_strProdTax);
        retVal.addParameter("PAM", p_strProAmount);
        retVal.addParameter("PQTY", p_strProdQty);
        retVal.addParameter("PDAT", p_strProdData);
        retVal.addParameter("TAM", p_strTransAmount);
        retVal.addParameter("UC", p_strUnitCode);
        retVal.addParameter("CC", p_strCurrencyCode);
        retVal.addParameter("BN", p_strBatchNum);
        retVal.addParameter("SN", p_strShiftNum);
        retVal.addParameter("PPIN", p_strPrimaryPin);
        retVal.addParameter("ST", p_strSecTrack);
        retVal.addParameter("CD", p_strCustomerData);
        // The authorization code is the only key this message adds beyond the authorization
        // request's list.
        retVal.addParameter("ACOD", p_strAuthCode);

        return retVal;
    }

    public FusionMsg getTagValidationAn()
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setDestination("ationet");
        retVal.setEventType("REQ_TAG_VALIDATION_AN");

        return retVal;
    }

    /// <summary>
    /// Carries only the first thirteen fields of the authorization list, ending at the local date
    /// and time. It has no product, amount, track, PIN or customer data.
    /// </summary>
    public FusionMsg getCancelationAn(String p_strAppType,
                                      String p_strProMod,
                                      String p_strMsgVersion,
                                      int p_iTerminalID,
                                      String p_strDevType,
                                      String p_strSysModel,
                                      String p_strSysVer,
                                      String p_strAccType,
                                      String p_strEntryMethod,
                                      int p_iPumpNum,
                                      int p_lTransNumber,
                                      String p_strLocalDate,
                                      String p_strLocalTime)
    {
        FusionMsg retVal = new FusionMsg();

        retVal.setDestination("ationet");
        retVal.setEventType("REQ_CANCEL_AN");

        retVal.addParameter("AT", p_strAppType);
        retVal.addParameter("PM", p_strProMod);
        retVal.addParameter("MF", p_strMsgVersion);
        retVal.addParameter("TI", Convert.ToString(p_iTerminalID));
        retVal.addParameter("DT", p_strDevType);
        retVal.addParameter("SM", p_strSysModel);
        retVal.addParameter("SV", p_strSysVer);
        retVal.addParameter("ATY", p_strAccType);
        retVal.addParameter("EM", p_strEntryMethod);
        retVal.addParameter("PUN", Convert.ToString(p_iPumpNum));
        retVal.addParameter("TSN", Convert.ToString(p_lTransNumber));
        retVal.addParameter("LDT", p_strLocalDate);
        retVal.addParameter("LTI", p_strLocalTime);

        return retVal;
    }
}
