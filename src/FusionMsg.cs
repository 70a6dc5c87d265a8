/*
 * Converts messages between an object form and a pipe-delimited text form, and sorts received
 * messages into topics. FusionMsg holds header fields and a name/value parameter table. Serialize
 * writes them as a length-prefixed line of '|'-separated fields ending in '^', and the string
 * constructor parses such a line back through Deserialize. FusionMsgParser reads a message's event
 * type and, for "RES_EVENT_NOT_SUBSCRIBED" replies, its REQ parameter. From these it picks a
 * Module value or takes a pump or tank number from the last three characters.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class FusionMsg
{
    private string m_strMessageType;
    private string m_strEventType;
    private string m_strOrigin;
    private string m_strDestination;
    private string m_strUserID;
    /// <summary>
    /// Maps parameter name to value. The addParameter overloads and Deserialize store strings,
    /// while addParameters copies the given values unchanged. Hashtable.Add throws
    /// ArgumentException on a key already present.
    /// </summary>
    private Hashtable m_mapParameters;

    /// <summary>
    /// Deserialize clears every default set here, so text without any '|' leaves the message type
    /// empty, not "POST". The parse result is discarded, and a null string throws
    /// NullReferenceException from IndexOf.
    /// </summary>
    public FusionMsg(string p_strMessage)
    {
        m_strMessageType = "POST";
        m_strEventType = string.Empty;
        m_strOrigin = string.Empty;
        m_strDestination = string.Empty;
        m_mapParameters = new Hashtable();
        m_strUserID = string.Empty;
        Deserialize(p_strMessage);
    }

    public FusionMsg()
    {
        m_strMessageType = "POST";
        m_strEventType = string.Empty;
        m_strOrigin = string.Empty;
        m_strDestination = string.Empty;
        m_mapParameters = new Hashtable();
        m_strUserID = string.Empty;
    }

    /// <summary>
    /// With the defaults and no parameters, the body "|5|2||POST||||" plus "|^" is 16 characters,
    /// so the result is "00013|5|2||POST|||||^". Any exception yields an empty string instead.
    /// </summary>
    public string Serialize(){
        string strMessage = null;
        string szSep;

        szSep = "|";

        try
        {

            // Field order here must match the indexes read in Deserialize: user, message type,
            // event, destination, origin.
            strMessage = "|5|2|" + m_strUserID + szSep + m_strMessageType + szSep + m_strEventType + szSep + m_strDestination + szSep + m_strOrigin + szSep;

            if (m_mapParameters != null)
            {
                // Parameters come out in Hashtable enumeration order, which need not match the
                // order they were added. Deserialize reads them from index 8 on, so their order
                // does not affect parsing.
                IDictionaryEnumerator enumerator = m_mapParameters.GetEnumerator();
                while (enumerator.MoveNext()){

                    strMessage = strMessage + enumerator.Key + "=" + enumerator.Value + "" + szSep;
                }
            }
            // Deserialize skips both the empty field before '^' and the '^' itself.
            strMessage = strMessage + "" + szSep + "^";
            // The prefix is the body length minus 3, zero-padded to at least five digits.
            // Deserialize only checks that it parses as an integer.
            strMessage = string.Format("{0:00000}", strMessage.Length - 3) + strMessage;
            return strMessage;
        }
        catch (System.Exception ex)
        {
            return string.Empty;
        }
        
    }

   /// <summary>
   /// A missing name gives an empty string, so callers cannot tell a missing parameter from an
   /// empty one.
   /// </summary>
   public string GetParameter(string p_strParameter)
    {
        if (m_mapParameters.ContainsKey(p_strParameter))
        {
          return Convert.ToString(m_mapParameters[p_strParameter]);
        }
        else
        {
          return string.Empty;
        }
    }

    /// <summary>
    /// The parameter as a whole number; a missing or empty one gives 0.
    /// </summary>
    internal int GetIntParameter(string p_strParameter)
    {
        string value = GetParameter(p_strParameter);
        if (value == string.Empty)
        {
            return 0;
        }
        // Text that is not a valid Int32 throws FormatException or OverflowException.
        return Convert.ToInt32(value);
    }


        public void setMessageType (string p_strMessageType)
        {
            m_strMessageType = p_strMessageType;
        }

        public void setEventType (string p_strEventType)
        {
            m_strEventType = p_strEventType;
        }

        public void setOrigin (string p_strOrigin)
        {
            m_strOrigin = p_strOrigin;
        }

        public void setDestination (string p_strDestination)
        {
            m_strDestination = p_strDestination;
        }

        public void setUserID(string p_strUserID)
        {
            m_strUserID = p_strUserID;
        }

        /// <summary>
        /// Unlike the constructors, this resets the message type to empty rather than "POST", so
        /// Serialize writes an empty type unless setMessageType is called again.
        /// </summary>
        public void cleanparameters ()
        {
            m_strMessageType            = string.Empty;
            m_strEventType            = string.Empty;
            m_strOrigin                = string.Empty;
            m_strDestination            = string.Empty;
            m_mapParameters.Clear();
            m_strUserID = string.Empty;
        }

            /// <summary>
            /// Adding a name already present throws ArgumentException; no overload replaces an
            /// existing value.
            /// </summary>
            public void addParameter(String p_szParamName, String p_strParamValue)
        {
            m_mapParameters.Add(p_szParamName, p_strParamValue);
        }

        public void addParameter(String p_szParamName, int p_iParamValue) {
          m_mapParameters.Add(p_szParamName, Convert.ToString(p_iParamValue));
        }

    /// <summary>
    /// Convert.ToString uses the current culture, so 1.5 may be stored as "1,5".
    /// </summary>
    public void addParameter(String p_szParamName, Double p_dParamValue)
    {
      m_mapParameters.Add(p_szParamName, Convert.ToString(p_dParamValue));
    }

        /// <summary>
        /// Keys must be strings or the cast throws InvalidCastException. A duplicate key throws and
        /// leaves the keys added before it in place.
        /// </summary>
        public void addParameters (Hashtable parameters)
      {
          IEnumerator ienumerator = parameters.Keys.GetEnumerator();
          try
          {
            while (ienumerator.MoveNext())
            {
              string s = (string) ienumerator.Current;
              m_mapParameters.Add(s, parameters[s]);
            }
          }
          finally
          {
              IDisposable disposable = ienumerator as IDisposable;
              if (disposable != null)
                  disposable.Dispose();
          }
        }

        /// <summary>
        /// Returns the live table, not a copy, so changes made by the caller alter what Serialize
        /// writes.
        /// </summary>
        public Hashtable getParameters ()
        {
            return m_mapParameters;
        }

        public string getMessageType ()
        {
            return m_strMessageType;
        }

        public string getEventType ()
        {
            return m_strEventType;
        }

        /// <summary>
        /// Fields are placed by position after splitting on '|'. Index 1 is ignored, 3 to 7 are the
        /// header, and 8 onward are parameters. Returns false only when the text has no '|'.
        /// </summary>
        private bool Deserialize(string p_strMessage)
        {
            m_strMessageType = string.Empty;
            m_strEventType = string.Empty;
            m_strOrigin = string.Empty;
            m_strDestination = string.Empty;
            m_strUserID = string.Empty;
            m_mapParameters.Clear();
            
            if (p_strMessage.IndexOf("|") == -1)
            {
                return false;
            }

            string[] arrayParameters = p_strMessage.Split(new Char[] {'|'});
           
            for (int i = 0; i < arrayParameters.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        // The result is discarded; the call only throws, FormatException or
                        // OverflowException, when the field is not an Int32, and that exception
                        // escapes the constructor.
                        Convert.ToInt32(arrayParameters[0]);
                    break;
                    case 1:
                        break;
                    case 2:
                        Convert.ToInt32(arrayParameters[2]);
                    break;
                    case 3:
                        m_strUserID = arrayParameters[3];
                    break;
                    case 4:
                        m_strMessageType = arrayParameters[4];
                    break;
                    case 5:
                        m_strEventType = arrayParameters[5];
                    break;
                    case 6:
                        m_strDestination = arrayParameters[6];
                    break;
                    case 7:
                        m_strOrigin = arrayParameters[7];
                    break;
                    default:
                string strTempParams = arrayParameters[i];
                // Drops the trailing empty field and the "^" that Serialize writes.
                if ((strTempParams == "^") || (strTempParams == (String.Empty)))
                        {
                        continue;
                        }
                        string[] aarTempParam =strTempParams.Split(new Char[] {'='});
                        // A value that itself contains '=' splits into more than two parts and
                        // goes to the branch below instead.
                        if (2 == aarTempParam.Length)
                        {
                            //. it is a normal parameter
                            if (false == aarTempParam[0].StartsWith("_"))
                            {
                                // Names starting with '_' are dropped only in this branch. Here
                                // '$' and '#' stay in the value, so "A=#x" gives "#x".
                                m_mapParameters.Add(aarTempParam[0],aarTempParam[1]);
                            }
                        }
                        // A field without '=' carries no parameter and is skipped.
                        else if (aarTempParam.Length > 2)
                        {
                          int strTempLen;

                          // When the value contains '=', the key is the text before the first '='.
                          // "=#" right after the key skips one extra character. For example,
                          // "A=#x=y$z" gives key "A" and value "x=yz", because every '$' is removed
                          // below.
                          if (strTempParams.StartsWith(aarTempParam[0] + "=#"))
                          {
                              strTempLen = aarTempParam[0].Length + 2; // add the len o the separators
                          }
                          else
                          {
                              strTempLen = aarTempParam[0].Length + 1; // add the len o the separators
                          }
                          string strParamValue = strTempParams.Substring(strTempLen);
                          string parameterValue = string.Empty;
                          string[] paramValues;
                          int z;
                          // Splitting on '$' and joining the pieces removes every '$' from the
                          // value.
                          paramValues = strParamValue.Split(new Char[]{'$'});
                          for (z = 0; z < paramValues.Length; z++ )
                          {
                              parameterValue = parameterValue + paramValues[z];
                          }

                          m_mapParameters.Add(aarTempParam[0], parameterValue);
                        }
                        break;
                }
            }

            return true;
        }
}

/// <summary>
/// Holds no state. Each method reads only the event type and the REQ parameter of the message
/// passed in.
/// </summary>
class FusionMsgParser{
    /// <summary>
    /// The topics CacheHandler files messages under, as the two getModuleBy* methods report them.
    /// </summary>
    public enum Module
    {
        PumpsStatus = 1,
        PumpsSales = 2,
        LastCompletedSales = 3,
        PumpsTotalizers = 4,
        PumpsPriceLevel = 5,
        PumpsPriceChange = 6,
        Echo = 7,
        VirReaderStatus = 8,
        PumpNewTransaction = 9,
        CompletedSalesDetails = 10,
        ForecourtConfiguration = 11,
        GradesConfiguration = 12,
        GeneralConfiguration = 13,
        PaymentSaleCleared = 14,
        TankDeliveries = 15,
        LastTankDeliveries = 16,
        FusionVersion = 17,
        NewPricesLoaded = 18,
        TankProductsConfiguration = 19
    }

    /// <summary>
    /// Prefixes are tested in the order written and the first match wins. For
    /// "RES_EVENT_NOT_SUBSCRIBED" replies, the REQ parameter prefix selects the module. No match
    /// returns 0, which is not a named Module member.
    /// </summary>
    public Module getModuleByResponseType(FusionMsg msg){

       string evType = msg.getEventType();
       if(evType.StartsWith("EVT_PUMP_STATUS_CHANGE") 
           || isEventNotSubscribed(msg, "REQ_PUMP_STATUS_ID_")) {
            return Module.PumpsStatus;
       } 
       if(evType.StartsWith("EVT_PUMP_NEW_TRANSACTION")) {
           return Module.PumpNewTransaction;
       }
              
       if(evType.StartsWith("RES_PUMP_GET_LAST_SALE_ID")){
           return Module.PumpsSales;
       }
            
       if(evType.StartsWith("RES_GET_SALE_DETAIL")) { 
           return Module.CompletedSalesDetails;
       }
       
       if(evType.StartsWith("EVT_PUMP_PRICE_LEVEL_ID_") 
           || isEventNotSubscribed(msg, "REQ_PUMP_GET_PRICE_LEVEL_ID")) {
           return Module.PumpsPriceLevel;
       }  
       if(evType.StartsWith("ECHO")) { 
           return Module.Echo;
       }

       if(evType.StartsWith("EVT_VIR_READER_STATUS_CHANGE_ID")
                || isEventNotSubscribed(msg, "REQ_VIR_STATUS_ID_")) {
           return Module.VirReaderStatus;
       }
       
       if(evType.StartsWith("RES_FCRT_PUMPS_CONFIG")) {
           return Module.ForecourtConfiguration;
       } 
       if(evType.StartsWith("RES_FCRT_GRADES_CONFIG")) {
           return Module.GradesConfiguration;
       }
       if(evType.StartsWith("RES_FCRT_GET_GRAL_CONFIG")) { 
           return Module.GeneralConfiguration;
       }
       
       if(evType.StartsWith("EVT_PAYMENT_SALE_CLEARED")) { 
           return Module.PaymentSaleCleared;
       }
       
       if(evType.StartsWith("RES_GET_TANK_DELIVERY")
                || isEventNotSubscribed(msg, "REQ_GET_TANK_DELIVERY")) {
           return Module.TankDeliveries;
       }
       
       if(evType.StartsWith("RES_LAST_TANK_DELIVERY_ID_")
                || isEventNotSubscribed(msg, "REQ_LAST_TANK_DELIVERY_ID_")) {
           return Module.LastTankDeliveries;
       }  
       if(evType.StartsWith("RES_GET_FUSION_VERSION")) { 
           return Module.FusionVersion;
       }
       if(evType.StartsWith("EVT_NEW_PRICES_LOADED")) { 
           return Module.NewPricesLoaded;
       }
       if(evType.StartsWith("RES_FCRT_PRODUCTS_CONFIG")) {
           return Module.TankProductsConfiguration;
       }

       return 0;

    }
    
     /// <summary>
     /// Maps an outgoing request by its event-type prefix. As in the response mapping, no match
     /// returns 0.
     /// </summary>
     public Module getModuleByRequestType(FusionMsg p_msg){

       string reqType = p_msg.getEventType();
       // "REQ_PUMP_STATUS" is tested first, so any request starting with it maps to PumpsStatus.
       if(reqType.StartsWith("REQ_PUMP_STATUS")) {
         return Module.PumpsStatus;
       }
       if(reqType.StartsWith("REQ_PUMP_GET_LAST_SALE_ID_")) {
           return Module.PumpsSales;
       }
       if(reqType.StartsWith("REQ_GET_SALE_DETAIL")) { 
           return Module.CompletedSalesDetails;
       }
       if(reqType.StartsWith("REQ_PUMP_GET_PRICE_LEVEL_ID_")) {
           return Module.PumpsPriceLevel;
       }
       if(reqType.StartsWith("REQ_VIR_STATUS_ID_")) {
           return Module.VirReaderStatus;
       }
       if(reqType.StartsWith("REQ_FCRT_PUMPS_CONFIG")) { 
           return Module.ForecourtConfiguration;
       }
       if(reqType.StartsWith("REQ_FCRT_GRADES_CONFIG")) {
           return Module.GradesConfiguration;
       } 
       if(reqType.StartsWith("REQ_FCRT_GET_GRAL_CONFIG")) {
           return Module.GeneralConfiguration;
       }  
       if(reqType.StartsWith("REQ_GET_TANK_DELIVERY")) {
           return Module.TankDeliveries;
       }
       if(reqType.StartsWith("REQ_LAST_TANK_DELIVERY_ID_")) {
           return Module.LastTankDeliveries;
       }  
       if(reqType.StartsWith("REQ_GET_FUSION_VERSION")) { 
           return Module.FusionVersion;
       }
       if(reqType.StartsWith("REQ_FCRT_PRODUCTS_CONFIG")) {
           return Module.TankProductsConfiguration;
       }
       return 0;
    }
    
    /// <summary>
    /// A missing REQ parameter reads as an empty string, so it matches no non-empty prefix.
    /// </summary>
    public bool isEventNotSubscribed(FusionMsg p_msg, String p_strOrigReq){
        
        if(p_msg.getEventType().StartsWith("RES_EVENT_NOT_SUBSCRIBED") && 
           p_msg.GetParameter("REQ").StartsWith(p_strOrigReq)){
            return true;
        }       
        return false;
    }
    
    public bool isEventNotSubscribed(FusionMsg p_msg){
        return p_msg.getEventType().StartsWith("RES_EVENT_NOT_SUBSCRIBED");
    }
    
    /// <summary>
    /// Reads the last three characters as the number, so an event type ending in "_003" gives 3.
    /// For not-subscribed replies, the REQ parameter is read instead. Fewer than three characters
    /// throws ArgumentOutOfRangeException, and non-digits throw FormatException.
    /// </summary>
    public int getPumpID(FusionMsg p_msg){
        String evName;
        
        if(p_msg.getEventType().StartsWith("RES_EVENT_NOT_SUBSCRIBED")){
            evName = p_msg.GetParameter("REQ");
        } else {    
            evName = p_msg.getEventType();
        }
            
        int ev_lenth = evName.Length;
        return int.Parse(evName.Substring(ev_lenth-3, 3));
    }    
    
    /// <summary>
    /// Uses the same rule as getPumpID: the number is the last three characters of the event type,
    /// or of REQ for not-subscribed replies.
    /// </summary>
    public int getTankID(FusionMsg p_msg){
        String evName;
        
         if(p_msg.getEventType().StartsWith("RES_EVENT_NOT_SUBSCRIBED")){
            evName = p_msg.GetParameter("REQ");
        } else {    
            evName = p_msg.getEventType();
        }
        
        int ev_lenth = evName.Length;
        return int.Parse(evName.Substring(ev_lenth-3, 3));
    }    
}
