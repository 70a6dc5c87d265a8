/*
 * Exposes one FusionClass.Fusion instance to COM clients as a creatable object, so callers outside
 * .NET can drive pumps, read sales, tanks, prices and shift periods through it. The constructor
 * creates that instance, and every public method works on it. Most methods pass their arguments
 * and the result code straight through. A few build their results here: ForecourtStatus encodes
 * each pump's status as one digit; the FusionSale and FusionTankInfo readers copy fields into ref
 * parameters only when Fusion reports success; the tank delivery and product readers join per-item
 * values with ";". Close and Dispose(true) both close that shared instance.
 */
using System;
using System.Runtime.InteropServices;
using FusionClass;
using System.Collections;
namespace FusionClassInterop
{
    /// <summary>
    /// AutoDual makes the runtime generate a dual class interface from the public members, so
    /// clients can bind early through a vtable or late by name through IDispatch. ProgId lets a
    /// script create the object by the name "FusionInterop". Because that interface follows the
    /// member layout, adding or reordering public methods changes it for early-bound clients.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("FusionInterop")]
    public class FusionInterop : IDisposable
    {
        /// <summary>
        /// The single Fusion instance behind every public method. It is assigned only in the
        /// constructor and never replaced, so closing it through Close or Dispose affects all calls
        /// made on this object afterwards.
        /// </summary>
        FusionClass.Fusion fusion;

        /// <summary>
        /// COM activation through the ProgId needs this public parameterless constructor. It only
        /// creates the Fusion object and opens no connection; Connection or FusionConnect does
        /// that.
        /// </summary>
        public FusionInterop()
        {
            fusion = new Fusion();
        }

        private void ReleaseFusion()
        {
            fusion.Close();
        }


        /// <summary>
        /// Makes the same fusion.Connection call as Connection below, so either name connects the
        /// shared instance to the given address.
        /// </summary>
        public void FusionConnect(String p_strFusionIP)
        {
            fusion.Connection(p_strFusionIP);

        }

        /// <summary>
        /// The value reaches Fusion unchanged; its unit and its effect on later calls are decided
        /// inside Fusion.
        /// </summary>
        public void SetTimeout(Int32 timeout)
        {
            fusion.SetTimeout(timeout);
        }

        /** 
         *  Connectar con el Fusion
         */
        public void Connection(String p_strFusionIP)
        {
            // Connects the shared instance to the address in p_strFusionIP; nothing is returned,
            // so callers can use ConnectionStatus to learn whether the link is up.
            fusion.Connection(p_strFusionIP);
        }  /// Connection Function


        /// <summary>
        /// Returns the constant 1 without touching the Fusion instance. A result of 1 only shows
        /// that the COM object was created and can be called, not that the controller can be
        /// reached.
        /// </summary>
        public Int32 GetTest()
        {
            return 1;
        }  /// GetTest Function

        /**
         *  Servicios para el control del surtidor
         */
        public int PumpAuthorization(Int32 p_iPump, Int32 p_iHose, ref String p_strMessage)
        {
            // The pump and hose numbers go through unchanged, and Fusion may overwrite
            // p_strMessage through the ref with text for the caller; the integer result is
            // Fusion's own code.
            return fusion.PumpAuthorization(p_iPump, p_iHose, ref p_strMessage);
        }  /// PumpAuthorization Function

        /// <summary>
        /// Each of these single-pump commands forwards only the pump number and returns Fusion's
        /// integer code unchanged, with no range check on p_iPump here.
        /// </summary>
        public int PumpDeAuthorization(Int32 p_iPump)
        {
            return fusion.PumpDeAuthorization(p_iPump);
        }  /// PumpDeAuthorization Function

        public int PumpPause(Int32 p_iPump)
        {
            return fusion.PumpPause(p_iPump);
        }  /// PumpPause Function

        public int PumpReauthorize(Int32 p_iPump)
        {
            return fusion.PumpReauthorize(p_iPump);
        }  /// PumpReauthorize Function

        public int PumpOpen(Int32 p_iPump)
        {
            return fusion.PumpOpen(p_iPump);
        }  /// PumpOpen Function

        public int PumpClose(Int32 p_iPump)
        {
            return fusion.PumpClose(p_iPump);
        }  /// PumpClose Function

        public int PumpClearPreset(Int32 p_iPump)
        {
            return fusion.PumpClearPreset(p_iPump);
        }  /// PumpClearPreset Function

        /// <summary>
        /// The hose is passed as a String here, unlike PumpPreset where it is an Int32. This
        /// overload also carries payment information for the preset.
        /// </summary>
        public int PumpCustomPreset(Int32 p_iPump, String p_strPresetType, String p_strValue, String p_iHose, Int32 p_iTransactionID, String p_PaymentInformation)
        {
            return fusion.PumpCustomPreset(p_iPump, p_strPresetType, p_strValue, p_iHose, p_iTransactionID, p_PaymentInformation);
        }  /// PumpCustomPreset Function

        /// <summary>
        /// Same preset as above without payment information. COM has no overloading, so the type
        /// library exporter gives later overloads decorated names; COM clients do not see both as
        /// one PumpCustomPreset name.
        /// </summary>
        public int PumpCustomPreset(Int32 p_iPump, String p_strPresetType, String p_strValue, String p_iHose, Int32 p_iTransactionID)
        {
            return fusion.PumpCustomPreset(p_iPump, p_strPresetType, p_strValue, p_iHose, p_iTransactionID);
        }  /// PumpCustomPreset Function

        /// <summary>
        /// The preset type and value are strings that Fusion reads; this overload also carries
        /// payment information, while the one below omits it.
        /// </summary>
        public int PumpPreset(Int32 p_iPump, String p_strPresetType, String p_strValue, Int32 p_iHose, Int32 p_iTransactionID, String p_PaymentInformation)
        {


            return fusion.PumpPreset(p_iPump, p_strPresetType, p_strValue, p_iHose, p_iTransactionID, p_PaymentInformation);
        }  /// PumpPreset Function

        public int PumpPreset(Int32 p_iPump, String p_strPresetType, String p_strValue, Int32 p_iHose, Int32 p_iTransactionID)
        {


            return fusion.PumpPreset(p_iPump, p_strPresetType, p_strValue, p_iHose, p_iTransactionID);
        }  /// PumpPreset Function


        /// <summary>
        /// Both totals come back as strings filled by Fusion through the refs, so their number
        /// format is whatever Fusion supplies.
        /// </summary>
        public int GetTotalizers(Int32 p_iPump, Int32 p_iHose,
                    ref String p_strTotalVolume, ref String p_strTotalMoney)
        {
            return fusion.GetTotalizers(p_iPump, p_iHose,
                  ref p_strTotalVolume, ref p_strTotalMoney);
        }  /// GetTotalizers Function

        /// <summary>
        /// Builds one status character per pump, starting with pump 1, by asking Fusion for each
        /// pump's status in turn and mapping the status word to a digit.
        /// </summary>
        public int ForecourtStatus(ref String p_strStatus)
        {
            int l_iLoop; String l_strID, l_strTempStatus;
            String l_strPumpStatus;
            // l_strTempStatus starts as null. C# string concatenation treats null as empty, so the
            // first append yields a one-character string. With m_iPumps of 0 the loop never runs,
            // and p_strStatus becomes null while 1 is still returned.
            l_strID = null;
            l_strPumpStatus = null;
            l_strTempStatus = null;
            FusionForecourt l_oFusionForecourt;

            // The pump count comes from the forecourt configuration. Without a configuration, 0 is
            // returned before p_strStatus is written, so the caller's value stays as it was.
            l_oFusionForecourt = fusion.GetConfig();
            if (l_oFusionForecourt == null)
            {
                return 0;
            }


            // Pumps are numbered from 1 up to and including m_iPumps, so the result has exactly
            // m_iPumps characters and its first character belongs to pump 1.
            for (l_iLoop = 1; l_iLoop <= l_oFusionForecourt.m_iPumps; ++l_iLoop)
            {
                // PumpStatus's return code is ignored, and both ref strings are reused from one
                // pump to the next. If a call does not assign them, the previous pump's status is
                // encoded again.
                fusion.PumpStatus(l_iLoop, ref l_strPumpStatus,
                                 ref l_strID);

                // Status words are matched with the case-sensitive string ==. IDLE and AUTHORIZED
                // map to 1, ERROR to 0, STARTING and FUELLING to 9, CALLING to 5, and anything
                // else, null included, to 4. For example, three pumps reporting IDLE, CALLING and
                // FUELLING give "159".
                if (l_strPumpStatus == "IDLE")
                {
                    l_strTempStatus = l_strTempStatus + "1";
                }
                else if (l_strPumpStatus == "AUTHORIZED")
                {
                    l_strTempStatus = l_strTempStatus + "1";
                }
                else if (l_strPumpStatus == "ERROR")
                {
                    l_strTempStatus = l_strTempStatus + "0";
                }
                else if (l_strPumpStatus == "STARTING")
                {
                    l_strTempStatus = l_strTempStatus + "9";
                }
                else if (l_strPumpStatus == "CALLING")
                {
                    l_strTempStatus = l_strTempStatus + "5";
                }
                else if (l_strPumpStatus == "FUELLING")
                {
                    l_strTempStatus = l_strTempStatus + "9";
                }
                else
                {
                    l_strTempStatus = l_strTempStatus + "4";
                }


            }
            // The caller's string is replaced only after every pump has been polled, so it never
            // holds a partial result.
            p_strStatus = l_strTempStatus;
            return 1;
        }  /// ForecourtStatus Function

        public int GetDeliveryProgress(Int32 p_iPump, ref String p_strAmount,
                                ref String p_strVolume, ref String p_strPPU,
                                ref Int32 p_iGrade, ref Int32 p_iHose)
        {
            // Amount, volume and price per unit come back as strings, and grade and hose as
            // integers. All five are filled by Fusion through the refs.
            return fusion.GetDeliveryProgress(p_iPump, ref p_strAmount,
                  ref p_strVolume, ref p_strPPU, ref p_iGrade, ref p_iHose);
        }  /// GetDeliveryProgress Function

        public int GetDeliveryProgressWithGrade(Int32 p_iPump, ref String p_strAmount,
                                ref String p_strVolume, ref String p_strPPU,
                                ref Int32 p_iHose,
                                ref Int32 p_iGradeNum,
                                ref String p_iGradeName,
                                ref String p_iGradeColor)
        {
            // The parameter order differs from GetDeliveryProgress: the hose comes before the
            // grade number, and the grade name and colour follow. A caller switching between the
            // two must reorder its arguments.
            return fusion.GetDeliveryProgressWithGrade(p_iPump, ref p_strAmount,
                  ref p_strVolume, ref p_strPPU, ref p_iHose,
                                ref p_iGradeNum,
                                ref p_iGradeName,
                                ref p_iGradeColor);
        }  /// GetDeliveryProgressWithGrade Function

        public int GetPriceLevel(Int32 p_iPump)
        {
            // Returns the price level that Fusion reports for the pump, as Fusion's integer.
            return fusion.GetPriceLevel(p_iPump);
        }  /// GetPriceLevel Function

        public int GetPrice(Int32 p_iPump, Int32 p_iHose, ref String p_Price)
        {
            // The price is read per pump and hose and returned as a string, while SetPrice below
            // is keyed by grade and level.
            return fusion.GetPrice(p_iPump, p_iHose, ref p_Price);
        }  /// GetPrice Function

        public int SetPrice(Int32 p_iGrade, Int32 p_iLevel,
                                 String p_strPrice, ref String p_strMessage, ref Int32 p_iPid)
        {
            // Sets the price of a grade at one price level rather than of a pump. Fusion may
            // return a message and a value in p_iPid through the refs.
            return fusion.SetPrice(p_iGrade, p_iLevel, p_strPrice, ref p_strMessage, ref p_iPid);
        }  /// SetPrice Function

        public int SetPriceLevel(Int32 p_iPump, Int32 p_iLevel)
        {
            // Assigns a price level to a pump; the prices of that level are set per grade through
            // SetPrice.
            return fusion.SetPriceLevel(p_iPump, p_iLevel);
        }  /// SetPriceLevel Function

        public int PumpStatus(int p_iPump, ref String p_strStatus, ref String p_strSubStatus)
        {
            // Status and sub-status come back as strings, which ForecourtStatus compares against
            // fixed words.
            return fusion.PumpStatus(p_iPump, ref p_strStatus, ref p_strSubStatus);
        }


        public int PumpStatusDetail(int p_iPump, ref String p_strStatus, ref String p_strSubStatus, ref String p_hose, ref String p_grade)
        {
            // Adds the hose and grade to the status pair, both as strings, unlike the integer hose
            // and grade in GetDeliveryProgress.
            return fusion.PumpStatusDetail(p_iPump, ref p_strStatus, ref p_strSubStatus, ref p_hose, ref p_grade);
        }

        public int PumpStatusWithGrade(int p_iPump, ref String p_strStatus, ref String p_strSubStatus, ref String p_hose, ref String p_gradeNum, ref String p_gradeColor, ref String p_gradeName)
        {
            // The grade colour comes before the grade name in this parameter list, the reverse of
            // GetDeliveryProgressWithGrade.
            return fusion.PumpStatusWithGrade(p_iPump, ref p_strStatus, ref p_strSubStatus, 
                            ref p_hose, 
                            ref p_gradeNum, 
                            ref p_gradeColor, 
                            ref p_gradeName);
        }

        public int GetServiceMode(Int32 p_iPump, ref String p_strOperationMode)
        {
            // Reads the pump's service or operation mode as a string filled by Fusion.
            return fusion.GetServiceMode(p_iPump, ref p_strOperationMode);
        }

        /**
         *  Consultas  de  las ventas realizadas por los canales
         */
        public int GetSale(ref Int32 l_SaleID,
                                            ref Int32 i_PumpNr,
                                            ref Int32 i_HoseNr,
                                            ref Int32 i_GradeNr,
                                            ref String d_Volume,
                                            ref String d_Amount,
                                            ref String d_PPU,
                                            ref Int32 i_PriceLevel,
                                            ref String st_TypeOfTransaction,
                                            ref String st_InitDateOfTransaction,
                                            ref String st_InitTimeOfTransaction,
                                            ref String st_DateOfTransaction,
                                            ref String st_TimeOfTransaction,
                                            ref Double d_PresetAmount,
                                            ref String st_PaymentType,
                                            ref String st_PaymentInfo,
                                            ref String p_strVolIni,
                                            ref String p_strVolFin,
                                            ref String st_ATCVO,
                                            ref String st_AVGTM,
                                            ref String st_ATCIVO,
                                            ref String st_ATCFVO)
        {

            // A fresh FusionSale is filled by Fusion for the requested sale ID. l_SaleID is ref
            // but only read here, and the caller's value is never changed.
            FusionSale l_oFusionSale = new FusionSale();
            Int32 l_Result;
            l_Result = fusion.GetSale(l_SaleID, l_oFusionSale);
            // Only a result of exactly 1 copies the sale into the outputs. Any other code returns
            // 0 and leaves every ref argument as the caller passed it, so stale values must not be
            // read after a 0.
            if (l_Result == 1)
            {

                i_PumpNr = l_oFusionSale.GetPumpNr();
                i_HoseNr = l_oFusionSale.GetHoseNr();
                i_GradeNr = l_oFusionSale.GetGradeNr();
                d_Volume = l_oFusionSale.GetVolume();
                d_Amount = l_oFusionSale.GetAmount();
                d_PPU = l_oFusionSale.GetPPU();
                i_PriceLevel = l_oFusionSale.GetPriceLevel();
                st_TypeOfTransaction = l_oFusionSale.GetTypeOfTransaction();
                st_InitDateOfTransaction = l_oFusionSale.GetInitDateOfTransaction();
                st_InitTimeOfTransaction = l_oFusionSale.GetInitTimeOfTransaction();
                st_DateOfTransaction = l_oFusionSale.GetDateOfTransaction();
                st_TimeOfTransaction = l_oFusionSale.GetTimeOfTransaction();
                // The preset amount is the one numeric Double in this otherwise mostly string
                // output set, so it keeps the numeric form Fusion stores.
                d_PresetAmount = l_oFusionSale.GetPresetAmount();
                st_PaymentType = l_oFusionSale.GetPaymentType();
                st_PaymentInfo = l_oFusionSale.GetPaymentInfo();
                p_strVolIni = l_oFusionSale.GetInitialVolume();
                p_strVolFin = l_oFusionSale.GetFinalVolume();
                st_ATCVO = l_oFusionSale.GetTempCompensatedVolume();
                st_AVGTM = l_oFusionSale.GetAVGTempFilling();
                st_ATCIVO = l_oFusionSale.GetTempCompensatedInitial();
                st_ATCFVO = l_oFusionSale.GetTempCompensatedFinal();

                return 1;
            }
            return 0;
        } /// GetSale Function


        /// <summary>
        /// Same as the overload above without the initial date and time of the transaction. Both
        /// take all-ref argument lists that differ only in length, and the shorter GetSale
        /// overloads below delegate to this one.
        /// </summary>
        public int GetSale(ref Int32 l_SaleID,
                                 ref Int32 i_PumpNr,
                                 ref Int32 i_HoseNr,
                                 ref Int32 i_GradeNr,
                                 ref String d_Volume,
                                 ref String d_Amount,
                                 ref String d_PPU,
                                 ref Int32 i_PriceLevel,
                                 ref String st_TypeOfTransaction,
                                 ref String st_DateOfTransaction,
                                 ref String st_TimeOfTransaction,
                                 ref Double d_PresetAmount,
                                 ref String st_PaymentType,
                                 ref String st_PaymentInfo,
                                ref String p_strVolIni,
                                ref String p_strVolFin,
                                ref String st_ATCVO,
                                ref String st_AVGTM,
                                ref String st_ATCIVO,
                                ref String st_ATCFVO)
        {

            FusionSale l_oFusionSale = new FusionSale();
            Int32 l_Result;
            // Same lookup and copy rule as the longer overload: a fresh FusionSale, and outputs
            // written only when Fusion returns exactly 1.
            l_Result = fusion.GetSale(l_SaleID, l_oFusionSale);
            if (l_Result == 1)
            {

                i_PumpNr = l_oFusionSale.GetPumpNr();
                i_HoseNr = l_oFusionSale.GetHoseNr();
                i_GradeNr = l_oFusionSale.GetGradeNr();
                d_Volume = l_oFusionSale.GetVolume();
                d_Amount = l_oFusionSale.GetAmount();
                d_PPU = l_oFusionSale.GetPPU();
                i_PriceLevel = l_oFusionSale.GetPriceLevel();
                st_TypeOfTransaction = l_oFusionSale.GetTypeOfTransaction();
                st_DateOfTransaction = l_oFusionSale.GetDateOfTransaction();
                st_TimeOfTransaction = l_oFusionSale.GetTimeOfTransaction();
                d_PresetAmount = l_oFusionSale.GetPresetAmount();
                st_PaymentType = l_oFusionSale.GetPaymentType();
                st_PaymentInfo = l_oFusionSale.GetPaymentInfo();
                p_strVolIni = l_oFusionSale.GetInitialVolume();
                p_strVolFin = l_oFusionSale.GetFinalVolume();
                st_ATCVO = l_oFusionSale.GetTempCompensatedVolume();
                st_AVGTM = l_oFusionSale.GetAVGTempFilling();
                st_ATCIVO = l_oFusionSale.GetTempCompensatedInitial();
                st_ATCFVO = l_oFusionSale.GetTempCompensatedFinal();

                return 1;
            }
            return 0;
        } /// GetSale Function

        /// <summary>
        /// Adds nothing of its own: it calls the twenty-argument overload and discards the four
        /// temperature-compensation outputs, which are written into one scratch string.
        /// </summary>
        public Int32 GetSale(ref Int32 p_lSaleID,
                                            ref Int32 p_iPumpNr,
                                            ref Int32 p_iHoseNr,
                                            ref Int32 p_iGradeNr,
                                            ref String p_strVolume,
                                            ref String p_strAmount,
                                            ref String p_strPPU,
                                            ref Int32 p_iPriceLevel,
                                            ref String p_strTypeOfTransaction,
                                            ref String p_strDateOfTransaction,
                                            ref String p_strTimeOfTransaction,
                                            ref Double p_strPresetAmount,
                                            ref String p_strPaymentType,
                                            ref String p_strPaymentInfo,
                                            ref String p_strVolIni,
                                            ref String p_strVolFin)
        {

            // The scratch string must be assigned before it can be passed by ref. All four
            // discarded outputs share it, so whichever is written last wins, and its value is
            // never returned.
            String l_tmpTxt;
            l_tmpTxt = String.Empty;
            return (GetSale(ref p_lSaleID,
                              ref p_iPumpNr,
                              ref p_iHoseNr,
                              ref p_iGradeNr,
                              ref p_strVolume,
                              ref p_strAmount,
                              ref p_strPPU,
                              ref p_iPriceLevel,
                              ref p_strTypeOfTransaction,
                              ref p_strDateOfTransaction,
                              ref p_strTimeOfTransaction,
                              ref p_strPresetAmount,
                              ref p_strPaymentType,
                              ref p_strPaymentInfo,
                              ref p_strVolIni,
                              ref p_strVolFin,
                              ref l_tmpTxt,
                              ref l_tmpTxt,
                              ref l_tmpTxt,
                              ref l_tmpTxt));
        } // GetSale Function

        /// <summary>
        /// Omits the pump number and the volume and temperature outputs. It calls the
        /// twenty-argument overload with a scratch integer in the pump slot and the scratch string
        /// in the six string slots after the payment info.
        /// </summary>
        public Int32 GetSale(ref Int32 p_lSaleID,
                                            ref Int32 p_iHoseNr,
                                            ref Int32 p_iGradeNr,
                                            ref String p_strVolume,
                                            ref String p_strAmount,
                                            ref String p_strPPU,
                                            ref Int32 p_iPriceLevel,
                                            ref String p_strTypeOfTransaction,
                                            ref String p_str_DateOfTransaction,
                                            ref String p_strTimeOfTransaction,
                                            ref Double p_dPresetAmount,
                                            ref String p_strPaymentType,
                                            ref String p_strPaymentInfo)
        {
            String l_tmpTxt;
            l_tmpTxt = String.Empty;
            Int32 l_tmpInt;
            // The pump number Fusion returns lands in l_tmpInt and is dropped, so this overload
            // cannot tell the caller which pump sold.
            l_tmpInt = 0;

            return (GetSale(ref p_lSaleID,
                            ref l_tmpInt,
                              ref p_iHoseNr,
                              ref p_iGradeNr,
                              ref p_strVolume,
                              ref p_strAmount,
                              ref p_strPPU,
                              ref p_iPriceLevel,
                              ref p_strTypeOfTransaction,
                              ref p_str_DateOfTransaction,
                              ref p_strTimeOfTransaction,
                              ref p_dPresetAmount,
                              ref p_strPaymentType,
                              ref p_strPaymentInfo,
                              ref l_tmpTxt,
                              ref l_tmpTxt,
                              ref l_tmpTxt,
                              ref l_tmpTxt,
                              ref l_tmpTxt,
                              ref l_tmpTxt));
        }// GetSale Function  


        /**
       *  Consultas  de  las ventas realizadas en offline
       */
        public Int32 GetLastSale(Int32 PumpNr,
                                          ref String l_SaleID,
                                          ref Int64 i_ShiftID,
                                          ref Int32 i_HoseNr,
                                          ref Int32 i_GradeNr,
                                          ref String d_Volume,
                                          ref String d_Amount,
                                          ref String d_PPU,
                                          ref Int32 i_PriceLevel,
                                          ref String st_InitialVolume,
                                          ref String st_FinalVolume,
                                          ref String st_TypeOfTransaction,
                                          ref String st_DateOfTransaction,
                                          ref String st_TimeOfTransaction,
                                          ref String st_PresetAmount,
                                          ref String st_PaymentType,
                                          ref String st_PaymentAlarm,
                                          ref String st_PaymentInfo,
                                          ref String st_ATCVO,
                                          ref String st_AVGTM,
                                          ref String st_ATCIVO,
                                          ref String st_ATCFVO)
        {

            // Reads the last sale of the pump given by value in PumpNr. The sale is filled by
            // Fusion's pump-specific GetLastSale into a fresh FusionSale.
            FusionSale l_oFusionSale = new FusionSale();
            Int32 l_Result;
            l_Result = fusion.GetLastSale(PumpNr, l_oFusionSale);
            // As with GetSale, only a result of exactly 1 writes the outputs, and any other result
            // returns 0 and leaves them untouched.
            if (l_Result == 1)
            {
                // Concatenating with String.Empty turns the sale ID into its ToString text, so an
                // ID of 1234 becomes "1234".
                l_SaleID = String.Empty + l_oFusionSale.GetSaleID();
                i_HoseNr = l_oFusionSale.GetHoseNr();
                i_GradeNr = l_oFusionSale.GetGradeNr();
                // The shift ID comes back as Int64, unlike the Int32 sale and pump numbers.
                i_ShiftID = l_oFusionSale.GetShiftID();
                d_Volume = l_oFusionSale.GetVolume();
                d_Amount = l_oFusionSale.GetAmount();
                d_PPU = l_oFusionSale.GetPPU();
                i_PriceLevel = l_oFusionSale.GetPriceLevel();
                st_InitialVolume = l_oFusionSale.GetInitialVolume();
                st_FinalVolume = l_oFusionSale.GetFinalVolume();
                st_TypeOfTransaction = l_oFusionSale.GetTypeOfTransaction();
                st_DateOfTransaction = l_oFusionSale.GetDateOfTransaction();
                st_TimeOfTransaction = l_oFusionSale.GetTimeOfTransaction();
                // The preset amount is a Double turned into text the same way, which uses the
                // current culture. Depending on the system, 10.5 may appear as "10.5" or "10,5".
                st_PresetAmount = String.Empty + l_oFusionSale.GetPresetAmount();
                st_PaymentType = l_oFusionSale.GetPaymentType();
                st_PaymentInfo = l_oFusionSale.GetPaymentInfo();
                // The payment alarm is an output of the GetLastSale readers only; the GetSale
                // overloads above do not return it.
                st_PaymentAlarm = l_oFusionSale.GetPaymentAlarm();
                st_ATCVO = l_oFusionSale.GetTempCompensatedVolume();
                st_AVGTM = l_oFusionSale.GetAVGTempFilling();
                st_ATCIVO = l_oFusionSale.GetTempCompensatedInitial();
                st_ATCFVO = l_oFusionSale.GetTempCompensatedFinal();

                return 1;
            }
            return 0;
        } /// GetLastSale Function

        public Int32 GetLastSale(Int32 p_iPumpNr,
                                    ref String p_strSaleID,
                                    ref Int32 p_iHoseNr,
                                    ref Int32 p_iGradeNr,
                                    ref String p_strVolume,
                                    ref String p_strAmount,
                                    ref String p_strPPU,
                                    ref Int32 p_iPriceLevel,
                                    ref String p_strTypeOfTransaction,
                                    ref String p_strDateOfTransaction,
                                    ref String p_strTimeOfTransaction,
                                    ref String p_strPresetAmount,
                                    ref String p_strPaymentType,
                                    ref String p_strPaymentInfo)
        {

            // Delegates to the full GetLastSale. Scratch variables absorb the shift ID, the
            // initial and final volumes, the payment alarm and the four temperature-compensation
            // values, so none of them reach the caller.
            String l_tmpTxt;
            l_tmpTxt = String.Empty;
            Int64 l_iShiftId;
            l_iShiftId = 0;
            // The pump number stays a plain value here because the full overload reads it only,
            // and the other arguments keep their order in the longer list.
            return (GetLastSale(p_iPumpNr,
                              ref p_strSaleID,
                              ref l_iShiftId,
                              ref p_iHoseNr,
                              ref p_iGradeNr,
                              ref p_strVolume,
                              ref p_strAmount,
                              ref p_strPPU,
                              ref p_iPriceLevel,
                              ref l_tmpTxt,
                              ref l_tmpTxt,
                              ref p_strTypeOfTransaction,
                              ref p_strDateOfTransaction,
                              ref p_strTimeOfTransaction,
                              ref p_strPresetAmount,
                              ref p_strPaymentType,
                              ref l_tmpTxt,
                              ref p_strPaymentInfo,
                              ref l_tmpTxt,
                              ref l_tmpTxt,
                              ref l_tmpTxt,
                              ref l_tmpTxt));
        } /// GetLastSale Function

        public int UnPaySale(Int32 p_lSaleID, Int32 pumpNR, ref String st_errorMessage, ref String st_status)
        {
            // The sale ID and pump number go through as values; Fusion reports an error message
            // and status through the two refs.
            return fusion.UnPaySale(p_lSaleID, pumpNR, ref st_errorMessage, ref st_status);
        }  /// UnPaySale Function


        /// <summary>
        /// The U1 marshaling sends the Boolean to COM callers as a one-byte value instead of the
        /// default VARIANT_BOOL. The same attribute appears on each Boolean method below.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean ClearSale(ref Int32 p_lSaleID,
                                            String p_strClearType,
                                            String p_strClearAttribute,
                                            ref String p_strErrorMessage, ref String ErrorCode)
        {
            // The sale ID is passed by ref, so Fusion may change the caller's value. The clear
            // type and clear attribute are strings interpreted by Fusion.
            return fusion.ClearSale(ref p_lSaleID, p_strClearType,
                                    p_strClearAttribute,
                                    ref p_strErrorMessage, ref ErrorCode);
        }

        /// <summary>
        /// Unlike GetLastSale, no pump is chosen: PumpNr is an output, filled from the sale that
        /// Fusion's pump-less GetLastSale returns.
        /// </summary>
        public Int32 GetLastSaleOnFusion(ref Int32 PumpNr,
                                    ref String l_SaleID,
                                    ref Int64 i_ShiftID,
                                    ref Int32 i_HoseNr,
                                    ref Int32 i_GradeNr,
                                    ref String d_Volume,
                                    ref String d_Amount,
                                    ref String d_PPU,
                                    ref Int32 i_PriceLevel,
                                    ref String st_InitialVolume,
                                    ref String st_FinalVolume,
                                    ref String st_TypeOfTransaction,
                                    ref String st_DateOfTransaction,
                                    ref String st_TimeOfTransaction,
                                    ref String st_PresetAmount,
                                    ref String st_PaymentType,
                                    ref String st_PaymentAlarm,
                                    ref String st_PaymentInfo,
                                    ref String st_ATCVO,
                                    ref String st_AVGTM,
                                    ref String st_ATCIVO,
                                    ref String st_ATCFVO)
        {

            FusionSale l_oFusionSale = new FusionSale();
            Int32 l_Result;
            l_Result = fusion.GetLastSale(l_oFusionSale);

            // The first sale object must come back with exactly 1. Without it, 0 is returned and
            // every output, PumpNr included, stays untouched.
            if (l_Result == 1)
            {
                PumpNr = l_oFusionSale.GetPumpNr();
                l_SaleID = String.Empty + l_oFusionSale.GetSaleID();
                i_HoseNr = l_oFusionSale.GetHoseNr();
                i_GradeNr = l_oFusionSale.GetGradeNr();
                i_ShiftID = l_oFusionSale.GetShiftID();
                d_Volume = l_oFusionSale.GetVolume();
                d_Amount = l_oFusionSale.GetAmount();
                d_PPU = l_oFusionSale.GetPPU();
                i_PriceLevel = l_oFusionSale.GetPriceLevel();

                // El objeto que se le puso arriba solo per los siguiente datos    
                FusionSale oSale = new FusionSale();

                // The second lookup by the same sale ID is judged by != 0, not == 1 as elsewhere,
                // so any nonzero result copies the initial and final volumes from oSale.
                if (fusion.GetSale(l_oFusionSale.GetSaleID(), oSale) != 0)
                {
                    st_InitialVolume = oSale.GetInitialVolume();
                    st_FinalVolume = oSale.GetFinalVolume();
                }
                else
                {
                    // If the second lookup returns 0, the two volumes are still written as empty
                    // strings, while the overall result stays 1.
                    st_InitialVolume = String.Empty;
                    st_FinalVolume = String.Empty;
                }//- No está la volumetria los volumenes no se pasan


                st_TypeOfTransaction = l_oFusionSale.GetTypeOfTransaction();
                st_DateOfTransaction = l_oFusionSale.GetDateOfTransaction();
                st_TimeOfTransaction = l_oFusionSale.GetTimeOfTransaction();
                // The preset amount is turned into culture-dependent text by concatenation, as in
                // GetLastSale.
                st_PresetAmount = String.Empty + l_oFusionSale.GetPresetAmount();
                st_PaymentType = l_oFusionSale.GetPaymentType();
                st_PaymentInfo = l_oFusionSale.GetPaymentInfo();
                st_PaymentAlarm = l_oFusionSale.GetPaymentAlarm();
                st_ATCVO = l_oFusionSale.GetTempCompensatedVolume();
                st_AVGTM = l_oFusionSale.GetAVGTempFilling();
                st_ATCIVO = l_oFusionSale.GetTempCompensatedInitial();
                st_ATCFVO = l_oFusionSale.GetTempCompensatedFinal();

                return 1;
            }
            return 0;
        } // GetLastSaleOnFusion Function

        /**
         *  Funciones propias del objeto
         */
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean Close()
        {
            // Closes the shared Fusion instance without replacing it, so the object stays usable
            // only as far as Fusion allows calls after Close.
            return fusion.Close();
        } /// Close Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean ConnectionStatus()
        {
            // Reports Fusion's own view of the connection, as a one-byte Boolean.
            return fusion.ConnectionStatus();
        } /// ConnectionStatus Function


        public int Echo()
        {
            // Returns 1 without contacting Fusion, like GetTest, so it cannot show whether the
            // controller can be reached.
            return 1;
        } /// Echo

        /**
         *  Controladores VIR
         */

        public Int32 StartReadVIR(Int32 p_iVIR)
        {
            // Starts reading on the given VIR number and returns Fusion's integer result
            // unchanged.
            return fusion.StartReadVIR(p_iVIR);
        } /// StartReadVIR Function

        public Int32 StopReadVIR(Int32 p_iVIR)
        {
            // Stops reading on the given VIR number, the counterpart of StartReadVIR.
            return fusion.StopReadVIR(p_iVIR);
        } /// StopReadVIR Function

        public string VIRStatusRequest(Int32 VIR, ref String p_strVIRID)
        {
            // Unlike most methods, the status comes back as the String return value, and the ID is
            // filled through the ref.
            return fusion.VIRStatusRequest(VIR, ref p_strVIRID);
        }   /// VIRStatusRequest Function

        public Int32 ATGInfo(Int32 p_iTank, ref Int32 p_iProdNr,
                                    ref String p_strTankVolumeCapacity,
                                    ref String p_strTankMeasureUnit,
                                    ref String p_strTankTemperatureUnit,
                                    ref String p_strTankFuelHeight,
                                    ref String p_strTankFuelVolume,
                                    ref String p_strTankFuelTemperature,
                                    ref String p_strTankWaterHeight,
                                    ref String p_strTankWaterVolume,
                                    ref String p_strTankAlarms,
                                    ref String p_strDateLastMeasure,
                                    ref String p_strTimeLastMeasure)
        {
            // A fresh FusionTankInfo is filled for the tank number. Only a result of exactly 1
            // copies its values, and any other result returns 0 with every output untouched.
            FusionTankInfo oFusionTankInfo = new FusionTankInfo();
            if (fusion.GetTankInfo(p_iTank, oFusionTankInfo) == 1)
            {
                // The product number is the only integer output; capacity, units, heights,
                // volumes, temperature, alarms and measure date and time are strings as Fusion
                // supplies them.
                p_iProdNr = oFusionTankInfo.GetProductNr();
                p_strTankVolumeCapacity = oFusionTankInfo.TankVolumeCapacity();
                p_strTankMeasureUnit = oFusionTankInfo.GetTankMeasureUnitType();
                p_strTankTemperatureUnit = oFusionTankInfo.GetTankTemperatureUnitType();

                p_strTankFuelHeight = oFusionTankInfo.GetFuelHeight();
                p_strTankFuelVolume = oFusionTankInfo.GetFuelVolume();
                p_strTankFuelTemperature = oFusionTankInfo.GetFuelTemperature();
                p_strTankWaterHeight = oFusionTankInfo.GetWaterHeight();
                p_strTankWaterVolume = oFusionTankInfo.GetWaterVolume();
                p_strTankAlarms = oFusionTankInfo.GetAlarms();
                p_strDateLastMeasure = oFusionTankInfo.GetDateLastMeasure();
                p_strTimeLastMeasure = oFusionTankInfo.GetTimeLastMeasure();
                return 1;
            }
            return 0;
        } /// ATGInfo Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean ShiftClose(String type, ref String st,
                            ref String message, ref String errorCode,
                            ref String pid, ref String periodType)
        {
            // All six string refs may be rewritten by Fusion; the Boolean tells whether the shift
            // close was accepted.
            return fusion.ShiftClose(type, ref st, ref message, ref errorCode, ref pid, ref periodType);
        }   /// ShiftClose Function

        // Requests
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodStatusRequest(ref String shiftInfo)
        {
            // Period information comes back as one string whose layout is defined by Fusion.
            return fusion.PeriodStatusRequest(ref shiftInfo);

        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodStatusRequestByID(ref String shiftInfo, int shiftID, String pt)
        {
            // Asks for the status of one period by its ID and type, in the same string form as
            // PeriodStatusRequest.
            return fusion.PeriodStatusRequestByID(ref shiftInfo, shiftID, pt);

        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodSalesByGrade(String pt, String periodID, String pte, ref String periodInfo)
        {
            // Each PeriodSales report has an overload with an extra pte string and one without,
            // and both forward to Fusion's matching overload unchanged.
            return fusion.PeriodSalesByGrade(pt, periodID, pte, ref periodInfo);

        }


        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodSalesByGrade(string pt, string periodID, ref string periodInfo)
        {
            // The same report without the pte argument, so Fusion decides that part itself.
            return fusion.PeriodSalesByGrade(pt, periodID, ref periodInfo);

        }


        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodSalesbySaleType(string pt, string periodID, string pte, ref string periodInfo)
        {
            // Sales of a period grouped by sale type, in the string form used by the other period
            // reports.
            return fusion.PeriodSalesbySaleType(pt, periodID, pte, ref periodInfo);

        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodSalesbySaleType(string pt, string periodID, ref string periodInfo)
        {
            // The same grouping without the pte argument.
            return fusion.PeriodSalesbySaleType(pt, periodID, ref periodInfo);

        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodSalesByGradeSalesByHoseAndType(string pt, string periodID, string pte, ref string periodInfo)
        {
            // Groups a period's sales by grade and by hose and type, returned in the same string
            // form.
            return fusion.PeriodSalesByGradeSalesByHoseAndType(pt, periodID, pte, ref periodInfo);

        }


        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodSalesByGradeSalesByHoseAndType(string pt, string periodID, ref string periodInfo)
        {
            // The same report without the pte argument.
            return fusion.PeriodSalesByGradeSalesByHoseAndType(pt, periodID, ref periodInfo);

        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodSalesByPaymentType(string pt, string periodID, string pte, ref string periodInfo)
        {
            // Groups a period's sales by payment type.
            return fusion.PeriodSalesByPaymentType(pt, periodID, pte, ref periodInfo);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodSalesByPaymentType(string pt, string periodID, ref string periodInfo)
        {
            // The same grouping without the pte argument.
            return fusion.PeriodSalesByPaymentType(pt, periodID, ref periodInfo);
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetPumpsCount(ref Int32 p_pumpNR)
        {
            // The pump count is written into p_pumpNR by Fusion; the Boolean tells whether that
            // succeeded.
            return fusion.GetPumpsCount(ref p_pumpNR);
        }  /// GetPumpsCount Function


        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetConfigurationID(ref Int32 configID)
        {
            // The configuration ID is read from the cached forecourt configuration. If none is
            // available, false is returned and configID stays as passed.
            FusionForecourt fusionForecourt;
            fusionForecourt = fusion.GetConfig();
            if (fusionForecourt == null)
            {
                return false;
            }
            configID = fusionForecourt.m_iConfigurationID;
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetPumpInfo(Int32 pumpID,
                                            ref Int32 p_Hoses,
                                            ref Int32 p_PriceLevel,
                                            ref Int32 p_PhysicalID,
                                            ref String p_strLoopID)
        {
            // The pump reference starts as null, and success is judged only by whether GetPump
            // sets it; GetPump's own return value is ignored. pumpID is a by-value parameter here,
            // so any change GetPump makes to it does not reach the caller.
            FusionPump fusionPump = null;
            fusion.GetPump(ref pumpID, ref fusionPump);
            if (fusionPump == null)
            {
                return false;
            }

            // Four plain fields of the pump are copied: hose count, price level, physical ID and
            // loop ID.
            p_Hoses = fusionPump.m_iHoses;
            p_PriceLevel = fusionPump.m_iPriceLevel;
            p_PhysicalID = fusionPump.m_iPhysicalID;
            p_strLoopID = fusionPump.m_strLoopID;

            return true;
        } /// GetPumpInfo Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetPumpHoses
                                        (ref Int32 p_pumpNR, ref Int32 p_Hoses)
        {
            // Unlike GetPumpInfo, the pump object is allocated first and success is judged by
            // GetPump's Boolean. p_pumpNR is ref, so the caller sees any change GetPump makes to
            // it.
            FusionPump fusionPump = null;
            fusionPump = new FusionPump();
            if (!fusion.GetPump(ref p_pumpNR, ref fusionPump))
            {

                return false;
            }

            // Only the hose count field is returned, not the hoses themselves.
            p_Hoses = fusionPump.m_iHoses;

            return true;
        } /// GetPumpHoses Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetGrade(Int32 p_GradeNR, ref String p_GradeName)
        {
            // The grade name is looked up in the forecourt configuration; with no configuration,
            // false is returned and p_GradeName is not written.
            FusionForecourt fusionForecourt;
            fusionForecourt = fusion.GetConfig();
            if (fusionForecourt == null)
            {
                return false;
            }
            // An unknown grade is reported through an empty name.
            p_GradeName = fusionForecourt.GetGradeByID(p_GradeNR);
            // The test is an equality with String.Empty, so only an empty name returns false. A
            // null name from GetGradeByID would pass and return true.
            if (p_GradeName == String.Empty)
            {

                return false;
            }
            return true;
        }  /// GetGrade Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetGradeColor(Int32 p_GradeNR, ref String p_GradeName,
                                          ref String p_GradeColor)
        {
            FusionForecourt fusionForecourt;

            // With no configuration, false is returned before the outputs are cleared, so they
            // keep the caller's values in that case only.
            fusionForecourt = fusion.GetConfig();
            if (fusionForecourt == null)
            {
                return false;
            }

            FusionGrade fusionGrade;
            fusionGrade = fusionForecourt.GetGradeDetail(p_GradeNR);

            // Both outputs are cleared before the check, so an unknown grade gives false with
            // empty strings, unlike GetGrade, which leaves the unknown name it got.
            p_GradeName = String.Empty;
            p_GradeColor = String.Empty;

            if (fusionGrade != null)
            {
                p_GradeName = fusionGrade.m_gradeDescription;
                p_GradeColor = fusionGrade.m_gradeColor;

                return true;
            }
            return false;
        }  /// GetGradeColor Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetHose(Int32 p_pump, Int32 p_hose, ref String p_ppu,
                                        ref String p_tanks, ref Int32 p_gradeNR)
        {
            // The pump is allocated first, and GetPump's result is ignored. The null check catches
            // only a GetPump that sets the reference to null; if GetPump leaves the new object in
            // place, its o_Hose is read instead.
            FusionPump fusionPump = null;
            fusionPump = new FusionPump();
            fusion.GetPump(ref p_pump, ref fusionPump);
            if (fusionPump == null)
            {
                return false;
            }
            FusionHose[] fusionHoses = fusionPump.o_Hose;

            if (fusionHoses == null)
            {

                return false;
            }
            // Every array slot is scanned, but the match is on the array index itself: the first
            // slot with i == p_hose that is not null is returned. For example, p_hose 2 reads
            // fusionHoses[2]. An out-of-range p_hose or a null slot gives false.
            Int32 count = fusionHoses.Length;

            for (Int32 i = 0; i < count; ++i)
            {
                FusionHose fusionHose = fusionHoses[i];
                if (fusionHose == null)
                {
                    continue;
                }
                else if (i == p_hose)
                {
                    // The price per unit and the tanks come back as strings, and the grade number
                    // as an integer, taken from the matched hose.
                    p_ppu = fusionHose.m_strPPU;
                    p_tanks = fusionHose.m_strTanks;
                    p_gradeNR = fusionHose.m_iGradeNr;
                    return true;

                }
            }

            return false;
        } /// GetHose Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetHoseByLogicalID(Int32 p_pump, Int32 p_hose, ref String p_ppu,
                                        ref String p_tanks, ref Int32 p_gradeNR)
        {

            // The same preallocation applies as in GetHose: only a reference set to null by
            // GetPump makes this return false early.
            FusionPump fusionPump = null;
            fusionPump = new FusionPump();
            fusion.GetPump(ref p_pump, ref fusionPump);
            if (fusionPump == null)
            {
                return false;
            }
            FusionHose[] fusionHoses = fusionPump.o_Hose;
            if (fusionHoses == null)
            {
                return false;
            }
            // This scans hoses 1 to m_iHoses, where SetConfig files them, not the array length, and
            // returns the first non-null hose whose m_iPhysicalID equals p_hose. If m_iHoses is
            // larger than the array, the indexing throws.
            Int32 count = fusionPump.m_iHoses;

            for (Int32 i = 1; i <= count; ++i)
            {

                // Slot 0 is never examined because the index starts at 1. For example, with
                // m_iHoses 3 and hoses in slots 1 to 3 carrying physical IDs 11, 12 and 13, p_hose
                // 12 returns the slot 2 hose.
                FusionHose fusionHose = fusionHoses[i];
                if (fusionHose == null)
                {
                    continue;
                }
                else if (p_hose == fusionHose.m_iPhysicalID)
                {
                    p_ppu = fusionHose.m_strPPU;
                    p_tanks = fusionHose.m_strTanks;
                    p_gradeNR = fusionHose.m_iGradeNr;
                    return true;
                }
            }

            return false;
        } /// GetHoseByLogicalID Function


        /** 
         * Set/Unset sale as pump test
         */

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean SetSaleAsPumpTest
                                 (Int32 p_lSaleID,
                                  ref Int32 p_iPump,
                                  ref String p_strStatus,
                                  ref String p_strMsg)
        {


            // The sale ID goes through by value; pump, status and message come back through the
            // refs.
            return fusion.SetSaleAsPumpTest(p_lSaleID,
                                        ref p_iPump, ref p_strStatus, ref p_strMsg);
        } /// SetSaleAsPumpTest Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean SetSaleAsPumpTestWithReturnToTank
                                 (Int32 p_lSaleID,
                                  ref Int32 p_iPump,
                                  ref String p_strStatus,
                                  ref String p_strMsg,
                                  ref Int32 p_iTankId)
        {


            // The same as SetSaleAsPumpTest with a tank ID, passed by ref so Fusion may also
            // report one back.
            return fusion.SetSaleAsPumpTestWithReturnToTank(p_lSaleID,
                                        ref p_iPump, ref p_strStatus, ref p_strMsg, ref p_iTankId);
        } /// SetSaleAsPumpTestWithReturnToTank Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean ClearPumpTest
                        (Int32 p_lSaleID,
                         ref Int32 p_iPump,
                         ref String p_strStatus,
                         ref String p_strMsg)
        {


            // Takes the same arguments as SetSaleAsPumpTest and returns pump, status and message
            // the same way.
            return fusion.ClearPumpTest(p_lSaleID,
                                       ref p_iPump, ref p_strStatus, ref p_strMsg);
        } /// ClearPumpTest Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetFusionTwinsType(ref String p_strFTType, ref String p_strFTIP)
        {
            // Type and IP are both outputs, filled by Fusion.
            return fusion.GetFusionTwinsType(ref p_strFTType, ref p_strFTIP);
        }/// GetFusionTwinsType




        // Metodos de Multiple Authorization
        public Int32 GetMultipleAuthData(Int32 p_lSaleID,
                                               ref String p_maattendant,
                                               ref String p_mavehicle,
                                               ref String p_madriver,
                                               ref String p_maplate,
                                               ref String p_madriverid,
                                               ref String p_maodometer)
        {
            // The six multiple-authorisation fields of the sale come back as strings; the integer
            // result is Fusion's code.
            return fusion.GetMultipleAuthData(p_lSaleID, ref p_maattendant,
                                     ref p_mavehicle, ref p_madriver, ref p_maplate,
                                     ref p_madriverid, ref p_maodometer);
        } /// GetMultipleAuthData Function


        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetTankDeliveryById(Int32 deliveryId, ref String tankId,
                ref Int32 tankCount, ref String finalProdHeigth, ref String finalProdVol,
                ref String finalWaterHeigth, ref String finalWaterLevel, ref String finalTemperature,
                ref String finalProdVolTC, ref String delVol, ref String delVolTC, ref String initProdTemperature,
                ref String initProdHeigth, ref String initProdVol, ref String initWaterHeigth,
                ref String initWaterVol, ref String initProdVolTC, ref String endDate, ref String endTime,
                ref String startDate, ref String startTime, ref String source, ref String status)
        {
            FusionTankDelivery fusionTankDelivery;
            FusionTankDelivery fusionTankDeliveryForTank;
            IEnumerator fusionTankDeliveriesEnumerator;
            // Fusion fills this list with FusionTankDelivery entries for the delivery, one per
            // tank as the joining below reads them.
            ArrayList fusionTankDeliveries = new ArrayList();
            Boolean result;
            if (fusion.GetTankDeliveryById(deliveryId, fusionTankDeliveries))
            {
                // The first entry supplies the delivery-wide fields. When Fusion reports success
                // it must put at least one entry in the list, since an empty list makes this index
                // throw.
                fusionTankDelivery = (FusionTankDelivery)fusionTankDeliveries[0];
                // The per-tank outputs are reset so the join below starts from empty, whatever the
                // caller passed in.
                tankId = String.Empty;
                finalProdHeigth = String.Empty;
                finalProdVol = String.Empty;
                finalWaterHeigth = String.Empty;
                finalWaterLevel = String.Empty;
                finalTemperature = String.Empty;
                finalProdVolTC = String.Empty;
                delVol = String.Empty;
                delVolTC = String.Empty;
                initProdTemperature = String.Empty;
                initProdHeigth = String.Empty;
                initProdVol = String.Empty;
                initWaterHeigth = String.Empty;
                initWaterVol = String.Empty;
                initProdVolTC = String.Empty;

                endDate = fusionTankDelivery.GetEndDate();
                endTime = fusionTankDelivery.GetEndTime();
                startDate = fusionTankDelivery.GetStartDate();
                startTime = fusionTankDelivery.GetStartTime();
                source = fusionTankDelivery.GetSource();
                status = fusionTankDelivery.GetStatus();
                // The tank count is read from the first entry rather than counted from the list.
                tankCount = fusionTankDelivery.GetTankCount();

                // The enumeration starts again at the first entry, so that entry gives both the
                // delivery-wide fields and the first value of each joined list.
                fusionTankDeliveriesEnumerator = fusionTankDeliveries.GetEnumerator();
                while (fusionTankDeliveriesEnumerator.MoveNext())
                {
                    fusionTankDeliveryForTank = (FusionTankDelivery)(fusionTankDeliveriesEnumerator.Current);
                    // An empty tankId marks the first entry. Later entries are appended with ";"
                    // in list order, so tanks 1 and 3 with delivery volumes "100" and "250" give
                    // tankId "1;3" and delVol "100;250", with each position matching across all
                    // outputs.
                    if (tankId == String.Empty)
                    {
                        tankId = fusionTankDeliveryForTank.GetTankId().ToString();
                        finalProdHeigth = fusionTankDeliveryForTank.GetFinalProductHeight();
                        finalProdVol = fusionTankDeliveryForTank.GetFinalProductVolume();
                        finalWaterHeigth = fusionTankDeliveryForTank.GetFinalWaterHeight();
                        finalWaterLevel = fusionTankDeliveryForTank.GetFinalWaterLevel();
                        finalTemperature = fusionTankDeliveryForTank.GetFinalTemperature();
                        finalProdVolTC = fusionTankDeliveryForTank.GetFinalProductVolumeTC();
                        delVol = fusionTankDeliveryForTank.GetDeliveryVolume();
                        delVolTC = fusionTankDeliveryForTank.GetDeliveryVolumeTC();
                        initProdTemperature = fusionTankDeliveryForTank.GetInitialProductTemperature();
                        initProdHeigth = fusionTankDeliveryForTank.GetInitialProductHeight();
                        initProdVol = fusionTankDeliveryForTank.GetInitialProductVolume();
                        initWaterHeigth = fusionTankDeliveryForTank.GetInitalWaterHeight();
                        initWaterVol = fusionTankDeliveryForTank.GetInitialWaterLevel();
                        initProdVolTC = fusionTankDeliveryForTank.GetInitialProductVolumeTC();
                    }
                    else
                    {
                        tankId = tankId + ";" + fusionTankDeliveryForTank.GetTankId();
                        finalProdHeigth = finalProdHeigth + ";" + fusionTankDeliveryForTank.GetFinalProductHeight();
                        finalProdVol = finalProdVol + ";" + fusionTankDeliveryForTank.GetFinalProductVolume();
                        finalWaterHeigth = finalWaterHeigth + ";" + fusionTankDeliveryForTank.GetFinalWaterHeight();
                        finalWaterLevel = finalWaterLevel + ";" + fusionTankDeliveryForTank.GetFinalWaterLevel();
                        finalTemperature = finalTemperature + ";" + fusionTankDeliveryForTank.GetFinalTemperature();
                        finalProdVolTC = finalProdVolTC + ";" + fusionTankDeliveryForTank.GetFinalProductVolumeTC();
                        delVol = delVol + ";" + fusionTankDeliveryForTank.GetDeliveryVolume();
                        delVolTC = delVolTC + ";" + fusionTankDeliveryForTank.GetDeliveryVolumeTC();
                        initProdTemperature = initProdTemperature + ";" + fusionTankDeliveryForTank.GetInitialProductTemperature();
                        initProdHeigth = initProdHeigth + ";" + fusionTankDeliveryForTank.GetInitialProductHeight();
                        initProdVol = initProdVol + ";" + fusionTankDeliveryForTank.GetInitialProductVolume();
                        initWaterHeigth = initWaterHeigth + ";" + fusionTankDeliveryForTank.GetInitalWaterHeight();
                        initWaterVol = initWaterVol + ";" + fusionTankDeliveryForTank.GetInitialWaterLevel();
                        initProdVolTC = initProdVolTC + ";" + fusionTankDeliveryForTank.GetInitialProductVolumeTC();
                    }
                }
                result = true;
            }
            else
            {
                // On failure every output keeps the caller's value, since none were reset.
                result = false;
            }

            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetLastTankDelivery(Int32 tankId, ref System.ValueType deliveryId,
                        ref String finalProdHeigth, ref String finalProdVol,
                  ref String finalWaterHeigth, ref String finalWaterLevel, ref String finalTemperature,
                  ref String finalProdVolTC, ref String delVol, ref String delVolTC, ref String initProdTemperature,
                  ref String initProdHeigth, ref String initProdVol, ref String initWaterHeigth,
                  ref String initWaterVol, ref String initProdVolTC, ref String endDate, ref String endTime,
                  ref String startDate, ref String startTime, ref String source, ref String status)
        {
            FusionTankDelivery fusionTankDelivery = new FusionTankDelivery();
            // GetLastTankDelivery's own return value is ignored. Success is judged by a non-empty
            // status on the delivery object, so a null status would make Length throw.
            fusion.GetLastTankDelivery(tankId, fusionTankDelivery);
            if (fusionTankDelivery.GetStatus().Length > 0)
            {
                fusionTankDelivery.GetTankId();
                // The delivery ID is received as a boxed value of whatever value type
                // GetDeliveryId returns.
                deliveryId = fusionTankDelivery.GetDeliveryId();
                finalProdHeigth = fusionTankDelivery.GetFinalProductHeight();
                finalProdVol = fusionTankDelivery.GetFinalProductVolume();
                finalWaterHeigth = fusionTankDelivery.GetFinalWaterHeight();
                finalWaterLevel = fusionTankDelivery.GetFinalWaterLevel();
                finalTemperature = fusionTankDelivery.GetFinalTemperature();
                finalProdVolTC = fusionTankDelivery.GetFinalProductVolumeTC();
                delVol = fusionTankDelivery.GetDeliveryVolume();
                delVolTC = fusionTankDelivery.GetDeliveryVolumeTC();
                initProdTemperature = fusionTankDelivery.GetInitialProductTemperature();
                initProdHeigth = fusionTankDelivery.GetInitialProductHeight();
                initProdVol = fusionTankDelivery.GetInitialProductVolume();
                initWaterHeigth = fusionTankDelivery.GetInitalWaterHeight();
                initWaterVol = fusionTankDelivery.GetInitialWaterLevel();
                initProdVolTC = fusionTankDelivery.GetInitialProductVolumeTC();
                // Dates, times, source and status are copied as strings, as in
                // GetTankDeliveryById, but for one tank, so nothing is joined.
                endDate = fusionTankDelivery.GetEndDate();
                endTime = fusionTankDelivery.GetEndTime();
                startDate = fusionTankDelivery.GetStartDate();
                startTime = fusionTankDelivery.GetStartTime();
                source = fusionTankDelivery.GetSource();
                status = fusionTankDelivery.GetStatus();
                return true;
            }
            else
            {
                return false;
            }
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetFusionVersionInfo(ref String strMacAddress,
                                    ref String binVersion,
                                        ref String hardwareVersion, ref String strOS)
        {
            // MAC address, binary version, hardware version and OS all come back as strings filled
            // by Fusion.
            return fusion.GetFusionVersionInfo(ref strMacAddress,
                        ref binVersion, ref hardwareVersion, ref strOS);

        }  /// GetFusionVersionInfo Function

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetPaymentInfoAttribute(Int32 lSaleId, String strKey,
                                                    ref String strValue)
        {
            // Looks up one payment information attribute of a sale by its key; the value comes
            // back through the ref.
            return fusion.GetPaymentInfoAttribute(lSaleId, strKey, ref strValue);
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean GetFCRTProducts(ref Int32 iProdCount, ref String strProdId,
                 ref String prodNr, ref String prodDesc, ref String prodType)
        {
            FusionProduct fusionProduct;
            ArrayList fusionProdList = new ArrayList();
            IEnumerator prodListEnu;
            // Unlike GetTankDeliveryById, the outputs are not reset first. The emptiness tests
            // read the caller's incoming strings, so callers must pass empty strings to get a
            // clean list.
            if (fusion.GetFCRTProducts(fusionProdList))
            {
                // The count comes from the list Fusion filled, not from the joined strings.
                iProdCount = fusionProdList.Count;

                prodListEnu = fusionProdList.GetEnumerator();
                while (prodListEnu.MoveNext())
                {
                    fusionProduct = (FusionProduct)(prodListEnu.Current);
                    // A non-empty incoming value has the products appended after ";". A null
                    // incoming value is not equal to String.Empty, so it takes the append branch
                    // and the list starts with ";", such as ";1;2".
                    if (strProdId == String.Empty)
                    {
                        strProdId = fusionProduct.m_iProductId;
                    }
                    else
                    {
                        strProdId = strProdId + ";" + fusionProduct.m_iProductId;
                    }

                    if (prodNr == String.Empty)
                    {
                        // Product numbers are turned into text, so products 1 and 2 with empty
                        // inputs give "1;2". Description and type are joined the same way,
                        // position by position.
                        prodNr = fusionProduct.m_iProductNr.ToString();
                    }
                    else
                    {
                        prodNr = prodNr + ";" + fusionProduct.m_iProductNr;
                    }

                    if (prodDesc == String.Empty)
                    {
                        prodDesc = fusionProduct.m_strProdDesc;
                    }
                    else
                    {
                        prodDesc = prodDesc + ";" + fusionProduct.m_strProdDesc;
                    }

                    if (prodType == String.Empty)
                    {
                        prodType = fusionProduct.m_strProdType;
                    }
                    else
                    {
                        prodType = prodType + ";" + fusionProduct.m_strProdType;
                    }

                }


                // True is returned even when the list is empty. The count is then 0, and the
                // strings stay as the caller passed them.
                return true;
            }
            else
            {
                return false;
            }
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean PeriodSalesByPaymentSaleTypes(string pt, string periodID, string pte, ref string periodInfo)
        {
            // Groups a period's sales by payment and sale type, with the pte argument, in the same
            // string form as the other period reports.
            return fusion.PeriodSalesByPaymentSaleTypes(pt, periodID, pte, ref periodInfo);
        }


        // AN Functions

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean KeepAliveAn()
        {
            // Takes no arguments and returns only Fusion's Boolean.
            return fusion.KeepAliveAn();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean AuthorizeAn(String p_strAppType, String p_strProMod, String p_strMsgVersion, Int32 p_iTerminalID,
                                    String p_strDevType, String p_strSysModel, String p_strSysVer,
                                    String p_strAccType, String p_strEntryMethod, Int32 p_iPumpNum, Int32 p_lTransNumber,
                                    String p_strLocalDate, String p_strLocalTime, String p_strPrimaryTrack, String p_strProdCod,
                                    String p_strPPU, String p_strProdTax, String p_strProAmount, String p_strProdQty,
                                    String p_strProdData, String p_strTransAmount, String p_strUnitCode, String p_strCurrencyCode,
                                    String p_strBatchNum, String p_strShiftNum, String p_strPrimaryPin, String p_strSecTrack,
                                    String p_strCustomerData,
                                    ref String p_strAuthCode, ref String p_strInvoiceNum, ref String p_strRespCode, ref String p_strRespText)
        {
            // All inputs pass through unchanged in order. Fusion returns the authorisation code,
            // invoice number, response code and response text through the four refs.
            return fusion.AuthorizeAn(p_strAppType, p_strProMod, p_strMsgVersion, p_iTerminalID,
                                    p_strDevType, p_strSysModel, p_strSysVer,
                                    p_strAccType, p_strEntryMethod, p_iPumpNum, p_lTransNumber,
                                    p_strLocalDate, p_strLocalTime, p_strPrimaryTrack, p_strProdCod,
                                    p_strPPU, p_strProdTax, p_strProAmount, p_strProdQty,
                                    p_strProdData, p_strTransAmount, p_strUnitCode, p_strCurrencyCode,
                                    p_strBatchNum, p_strShiftNum, p_strPrimaryPin, p_strSecTrack, p_strCustomerData,
                                    ref p_strAuthCode, ref p_strInvoiceNum, ref p_strRespCode, ref p_strRespText);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean CompletionAn(String p_strAppType, String p_strProMod, String p_strMsgVersion, Int32 p_iTerminalID,
                                    String p_strDevType, String p_strSysModel, String p_strSysVer,
                                    String p_strAccType, String p_strEntryMethod, Int32 p_iPumpNum, Int32 p_lTransNumber,
                                    String p_strLocalDate, String p_strLocalTime, String p_strPrimaryTrack, String p_strProdCod,
                                    String p_strPPU, String p_strProdTax, String p_strProAmount, String p_strProdQty,
                                    String p_strProdData, String p_strTransAmount, String p_strUnitCode, String p_strCurrencyCode,
                                    String p_strBatchNum, String p_strShiftNum, String p_strPrimaryPin, String p_strSecTrack,
                                    String p_strCustomerData, String p_strAuthCode,
                                    ref String p_strInvoiceNum, ref String p_strRespCode, ref String p_strRespText)
        {
            // Takes the same inputs as AuthorizeAn plus p_strAuthCode as an input, the value
            // AuthorizeAn hands back by ref. Only the invoice number and response code and text
            // come back.
            return fusion.CompletionAn(p_strAppType, p_strProMod, p_strMsgVersion, p_iTerminalID, p_strDevType, p_strSysModel,
                                p_strSysVer, p_strAccType, p_strEntryMethod, p_iPumpNum, p_lTransNumber, p_strLocalDate,
                                p_strLocalTime, p_strPrimaryTrack, p_strProdCod, p_strPPU, p_strProdTax, p_strProAmount,
                                p_strProdQty, p_strProdData, p_strTransAmount, p_strUnitCode, p_strCurrencyCode, p_strBatchNum,
                                p_strShiftNum, p_strPrimaryPin, p_strSecTrack, p_strCustomerData, p_strAuthCode, ref p_strInvoiceNum,
                                ref p_strRespCode, ref p_strRespText);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean TagValidationAn()
        {
            // Takes no arguments; the Boolean is Fusion's result.
            return fusion.TagValidationAn();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean CancelationAn(String p_strAppType, String p_strProMod, String p_strMsgVersion, Int32 p_iTerminalID,
                                    String p_strDevType, String p_strSysModel, String p_strSysVer,
                                    String p_strAccType, String p_strEntryMethod, Int32 p_iPumpNum, Int32 p_lTransNumber,
                                    String p_strLocalDate, String p_strLocalTime)
        {
            // Takes the leading inputs of AuthorizeAn, up to the local date and time, and returns
            // only a Boolean, with no response fields.
            return fusion.CancelationAn(p_strAppType, p_strProMod, p_strMsgVersion, p_iTerminalID, p_strDevType, p_strSysModel,
                                p_strSysVer, p_strAccType, p_strEntryMethod, p_iPumpNum, p_lTransNumber, p_strLocalDate,
                                p_strLocalTime);
        }

        /**
         *  Protected Dispose method
         *
         *  Executed in two distinct scenarios.
         *
         *  @param disposing @arg @c true if the method has been executed directly or indirectly by a user's code
         *
         *  @param disposing @arg @c false if the method has been called by the runtime from inside the destructor
         *                  and thus representing the finalization code

         *  Managed objects in executed only if the method has been directly or indirectly called by a users code
         */
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing)
            {
                // The Boolean from Close is discarded here, so a failed close is not reported to
                // the caller of Dispose.
                fusion.Close();
            }
        }

        /**
         *  Parameterless Dispose method
         *
         *  Calls the protected @a Dispose method passing "true" in the disposing parameter and then orders the GC to skip finalization on the current object.
         */
        public void Dispose()
        {
            // The field still points at the closed instance after Dispose, so methods called later
            // reach a closed Fusion object.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    } /// FusionInterop
}
