/*
 * Holds COM-visible snapshots of the controller's replies: a sale, a tank's status and one tank's
 * share of a delivery, plus plain pump, hose and grade records. The sale, tank and delivery
 * classes each parse a serialized reply into a FusionMsg, copy its named parameters into private
 * fields, and keep no link to the message afterwards. Callers then read those fields through
 * getter methods. Apart from the int fields and the preset amount, values stay the text the reply
 * carried, so units and decimal formats are whatever the controller sent. Pump, hose and grade
 * objects only expose public fields and do no parsing of their own.
 */
using System;

namespace FusionClass
{
    /// <summary>
    /// Registered for COM under its ProgId. With AutoDual, the generated dual interface follows the
    /// order of the public members, so adding, removing or reordering public methods changes the
    /// layout that early-bound COM clients were built against.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ProgId("FusionSale")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class FusionSale
    {
        private int m_iPumpNr;
        private int m_lSaleID;
        private int m_lShiftID;
        private int m_iHoseNr;
        private int m_iGradeNr;
        /// <summary>
        /// Volume, amount and price stay the reply's text, with no parsing, rounding or culture
        /// conversion here.
        /// </summary>
        private string m_strVolume;
        private string m_strAmount;
        private string m_strPPU;
        private string m_strInitialVolume;
        private string m_strFinalVolume;
        private int m_iPriceLevel;
        private string m_strTypeOfTransaction;
        private string m_strInitDateOfTransaction;
        private string m_strInitTimeOfTransaction;
        private string m_strDateOfTransaction;
        private string m_strTimeOfTransaction;
        /// <summary>
        /// The only field parsed from text into a number, in SetSale(string).
        /// </summary>
        private double m_dPresetAmount;
        private string m_strPaymentType;
        /// <summary>
        /// Holds '~'-separated KEY=VALUE items, which GetPaymentInfoAttribute searches.
        /// </summary>
        private string m_strPaymentInfo;
        private string m_strPaymentAlarm;
        private string m_strATCVO;
        private string m_strAVGTM;
        private string m_strATCIVO;
        private string m_strATCFVO;

        /// <summary>
        /// Sets each field to 0 or an empty string except m_strInitDateOfTransaction and
        /// m_strInitTimeOfTransaction. Those two stay null, and so do their getters' results, until
        /// a SetSale fills them.
        /// </summary>
        public FusionSale()
        {
            m_iPumpNr = 0;
            m_lSaleID = 0;
            m_lShiftID = 0;
            m_iHoseNr = 0;
            m_iGradeNr = 0;
            m_strVolume = string.Empty;
            m_strAmount = string.Empty;
            m_strPPU = string.Empty;
            m_iPriceLevel = 0;
            m_strInitialVolume = string.Empty;
            m_strFinalVolume = string.Empty;
            m_strTypeOfTransaction = string.Empty;
            m_strDateOfTransaction = string.Empty;
            m_strTimeOfTransaction = string.Empty;
            m_dPresetAmount = 0;
            m_strPaymentType = string.Empty;
            m_strPaymentInfo = string.Empty;
            m_strPaymentAlarm = string.Empty;
            m_strATCVO = string.Empty;
            m_strAVGTM = string.Empty;
            m_strATCIVO = string.Empty;
            m_strATCFVO = string.Empty;
        }

        /// <summary>
        /// Copies all twenty-four fields of another sale, including the shift id and the start date
        /// and time. A null sale throws NullReferenceException on the first read, before any field
        /// of this object has changed.
        /// </summary>
        public void SetSale(FusionSale sale)
        {
            m_iPumpNr = sale.m_iPumpNr;
            m_lSaleID = sale.m_lSaleID;
            m_iHoseNr = sale.m_iHoseNr;
            m_iGradeNr = sale.m_iGradeNr;
            m_strVolume = sale.m_strVolume;
            m_strAmount = sale.m_strAmount;
            m_strPPU = sale.m_strPPU;
            m_iPriceLevel = sale.m_iPriceLevel;
            m_strInitialVolume = sale.m_strInitialVolume;
            m_strFinalVolume = sale.m_strFinalVolume;
            m_strTypeOfTransaction = sale.m_strTypeOfTransaction;
            m_strInitDateOfTransaction = sale.m_strInitDateOfTransaction;
            m_strInitTimeOfTransaction = sale.m_strInitTimeOfTransaction;
            m_strDateOfTransaction = sale.m_strDateOfTransaction;
            m_strTimeOfTransaction = sale.m_strTimeOfTransaction;
            m_dPresetAmount = sale.m_dPresetAmount;
            m_strPaymentType = sale.m_strPaymentType;
            m_strPaymentInfo = sale.m_strPaymentInfo;
            m_lShiftID = sale.m_lShiftID;
            m_strPaymentAlarm = sale.m_strPaymentAlarm;
            m_strATCVO = sale.m_strATCVO;
            m_strAVGTM = sale.m_strAVGTM;
            m_strATCIVO = sale.m_strATCIVO;
            m_strATCFVO = sale.m_strATCFVO;
        }

        public int GetPumpNr()
        {
            return m_iPumpNr;
        }

        public int GetSaleID()
        {
            return m_lSaleID;
        }

        public int GetShiftID()
        {
            return m_lShiftID;
        }

        public int GetHoseNr()
        {
            return m_iHoseNr;
        }

        public int GetGradeNr()
        {
            return m_iGradeNr;
        }

        public string GetVolume()
        {
            return m_strVolume;
        }

        public string GetAmount()
        {
            return m_strAmount;
        }

        public string GetPPU()
        {
            return m_strPPU;
        }

        public string GetInitialVolume()
        {
            return m_strInitialVolume;
        }

        public string GetFinalVolume()
        {
            return m_strFinalVolume;
        }

        public int GetPriceLevel()
        {
            return m_iPriceLevel;
        }

        public string GetTypeOfTransaction()
        {
            return m_strTypeOfTransaction;
        }

        public string GetInitDateOfTransaction()
        {
            return m_strInitDateOfTransaction;
        }

        /// <summary>
        /// The end date and time come from the EDT and ETM parameters; the Init variants come from
        /// SDT and STM.
        /// </summary>
        public string GetDateOfTransaction()
        {
            return m_strDateOfTransaction;
        }

        public string GetInitTimeOfTransaction()
        {
            return m_strInitTimeOfTransaction;
        }
 
        public string GetTimeOfTransaction()
        {
            return m_strTimeOfTransaction;
        }

        public double GetPresetAmount()
        {
            return m_dPresetAmount;
        }

        public string GetPaymentType()
        {
            return m_strPaymentType;
        }

        public string GetPaymentInfo()
        {
            return m_strPaymentInfo;
        }

        public string GetPaymentAlarm()
        {
            return m_strPaymentAlarm;
        }

        /// <summary>
        /// These four getters return the ATCVO, AVGTM, ATCIVO and ATCFVO parameters unchanged, as
        /// text.
        /// </summary>
        public string GetTempCompensatedVolume()
        {
            return m_strATCVO;
        }

        public string GetAVGTempFilling()
        {
            return m_strAVGTM;
        }

        public string GetTempCompensatedInitial()
        {
            return m_strATCIVO;
        }

        public string GetTempCompensatedFinal()
        {
            return m_strATCFVO;
        }

        /// <summary>
        /// Splits the payment info on '~' and returns the value of the first item whose key equals
        /// st_Key, ignoring case. A null, empty or absent key gives an empty string. Example: with
        /// "A=1~b=2", key "B" matches "b=2" and gives "2".
        /// </summary>
        public string GetPaymentInfoAttribute(string st_Key)
        {
            // An empty payment info splits into one empty item, which matches no key, so the
            // result is empty.
            var lv_aPayInfo = m_strPaymentInfo.Split('~');

            if (string.IsNullOrEmpty(st_Key))
            {
                return string.Empty;
            }

            for (int i=0; i<lv_aPayInfo.Length; i++)
            {
                var lv_strAttr = lv_aPayInfo[i];

                if (lv_strAttr.Split('=')[0].ToUpper() == st_Key.ToUpper())
                {
                    // Only the text between the first and second '=' is returned: for "A=1=2", key
                    // "A" gives "1".
                    return lv_strAttr.Split('=')[1];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Fills every field from a serialized last-sale or sale-detail reply; a parameter the
        /// reply lacks leaves its field empty or 0, so nothing of an earlier sale is kept.
        /// </summary>
        public void SetSale(string p_strFusionMsg)
        {
            FusionMsg c_FusionMsg = new FusionMsg(p_strFusionMsg);

            // GetIntParameter supplies the ids, numbers and price level as ints; the other values
            // below keep the reply's text.
            m_iPumpNr = c_FusionMsg.GetIntParameter("PM");
            m_lSaleID = c_FusionMsg.GetIntParameter("SA");
            m_lShiftID = c_FusionMsg.GetIntParameter("SHF");
            m_iHoseNr = c_FusionMsg.GetIntParameter("HO");
            m_iGradeNr = c_FusionMsg.GetIntParameter("GR");
            m_strVolume = c_FusionMsg.GetParameter("VO");
            m_strAmount = c_FusionMsg.GetParameter("AM");
            m_strPPU = c_FusionMsg.GetParameter("PU");
            m_strInitialVolume = c_FusionMsg.GetParameter("IVO");
            m_strFinalVolume = c_FusionMsg.GetParameter("FVO");
            m_iPriceLevel = c_FusionMsg.GetIntParameter("LV");
            m_strTypeOfTransaction = c_FusionMsg.GetParameter("TTY");
            m_strInitDateOfTransaction = c_FusionMsg.GetParameter("SDT");
            m_strInitTimeOfTransaction = c_FusionMsg.GetParameter("STM");
            m_strDateOfTransaction = c_FusionMsg.GetParameter("EDT");
            m_strTimeOfTransaction = c_FusionMsg.GetParameter("ETM");
            m_dPresetAmount = 0;
            if (c_FusionMsg.GetParameter("PRA") != string.Empty)
            {
                m_dPresetAmount = System.Convert.ToDouble(c_FusionMsg.GetParameter("PRA"), System.Globalization.CultureInfo.InvariantCulture);
            }
            m_strPaymentType = c_FusionMsg.GetParameter("PAY_TY");
            m_strPaymentInfo = c_FusionMsg.GetParameter("PAY_IN");
            m_strPaymentAlarm = c_FusionMsg.GetParameter("PAY_AL");
            m_strATCVO = c_FusionMsg.GetParameter("ATCVO");
            m_strAVGTM = c_FusionMsg.GetParameter("AVGTM");
            m_strATCIVO = c_FusionMsg.GetParameter("ATCIVO");
            m_strATCFVO = c_FusionMsg.GetParameter("ATCFVO");
        }
    }

    /// <summary>
    /// One tank's last measurement. The constructor gives 0 and empty strings, and SetTankInfo
    /// replaces every field.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("FusionTankInfo")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class FusionTankInfo
    {
        private int m_iTankNr;
        private int m_iProdNr;
        private string m_strTankVolumeCapacity;
        private string m_strTankMeasureUnit;
        private string m_strTankTemperatureUnit;
        private string m_strTankFuelHeight;
        private string m_strTankFuelVolume;
        private string m_strTankFuelTemperature;
        private string m_strTankWaterHeight;
        private string m_strTankWaterVolume;
        private string m_strTankAlarms;
        private string m_strDateLastMeasure;
        private string m_strTimeLastMeasure;

        public FusionTankInfo()
        {
            m_iTankNr = 0;
            m_iProdNr = 0;
            m_strTankVolumeCapacity = string.Empty;
            m_strTankMeasureUnit = string.Empty;
            m_strTankTemperatureUnit = string.Empty;
            m_strTankFuelHeight = string.Empty;
            m_strTankFuelVolume = string.Empty;
            m_strTankFuelTemperature = string.Empty;
            m_strTankWaterHeight = string.Empty;
            m_strTankWaterVolume = string.Empty;
            m_strTankAlarms = string.Empty;
            m_strDateLastMeasure = string.Empty;
            m_strTimeLastMeasure = string.Empty;
        }

        public int GetTankNr()
        {
            return m_iTankNr;
        }

        public int GetProductNr()
        {
            return m_iProdNr;
        }

        /// <summary>
        /// TankVolumeCapacity and GetTankMeasureCapacity both return the CAP value; the measure
        /// unit (MU) is read through GetTankMeasureUnitType.
        /// </summary>
        public string TankVolumeCapacity()
        {
            return m_strTankVolumeCapacity;
        }

        public string GetTankMeasureCapacity()
        {
            return m_strTankVolumeCapacity;
        }

        public string GetTankTemperatureUnitType()
        {
            return m_strTankTemperatureUnit;
        }

        public string GetTankMeasureUnitType()
        {
            return m_strTankMeasureUnit;
        }

        public string GetFuelHeight()
        {
            return m_strTankFuelHeight;
        }

        public string GetFuelVolume()
        {
            return m_strTankFuelVolume;
        }

        public string GetFuelTemperature()
        {
            return m_strTankFuelTemperature;
        }

        public string GetWaterHeight()
        {
            return m_strTankWaterHeight;
        }

        public string GetWaterVolume()
        {
            return m_strTankWaterVolume;
        }

        public string GetAlarms()
        {
            return m_strTankAlarms;
        }

        public string GetDateLastMeasure()
        {
            return m_strDateLastMeasure;
        }

        public string GetTimeLastMeasure()
        {
            return m_strTimeLastMeasure;
        }

        /// <summary>
        /// Fills the tank's fields from a serialized tank-info reply.
        /// </summary>
        public void SetTankInfo(string p_strFusionMsg)
        {
            FusionMsg c_FusionMsg = new FusionMsg(p_strFusionMsg);

            // Every field is assigned from the new reply, so reusing an object keeps nothing of
            // the tank read before.
            m_iTankNr = c_FusionMsg.GetIntParameter("TK");
            m_iProdNr = c_FusionMsg.GetIntParameter("PNR");
            m_strTankVolumeCapacity = c_FusionMsg.GetParameter("CAP");
            m_strTankMeasureUnit = c_FusionMsg.GetParameter("MU");
            m_strTankTemperatureUnit = c_FusionMsg.GetParameter("TU");
            m_strTankFuelHeight = c_FusionMsg.GetParameter("FH");
            m_strTankFuelVolume = c_FusionMsg.GetParameter("FV");
            m_strTankFuelTemperature = c_FusionMsg.GetParameter("FT");
            m_strTankWaterHeight = c_FusionMsg.GetParameter("WH");
            m_strTankWaterVolume = c_FusionMsg.GetParameter("WV");
            m_strTankAlarms = c_FusionMsg.GetParameter("AL");
            m_strDateLastMeasure = c_FusionMsg.GetParameter("LMD");
            m_strTimeLastMeasure = c_FusionMsg.GetParameter("LMT");
        }
    }

    /// <summary>
    /// One tank's view of a delivery: the delivery-wide values (id, tank count, start and end,
    /// source, status) plus that tank's initial, final and delivered readings.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("FusionTankDelivery")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class FusionTankDelivery
    {
        private int iTankId;
        private int lDeliveryId;
        /// <summary>
        /// Read from TCOUNT. The constructor does not set it, so it is 0 until a SetTankDelivery
        /// call.
        /// </summary>
        private int tankCount;
        private string strFinalProdHeigth;
        private string strFinalProdVol;
        private string strFinalWaterHeigth;
        private string strFinalWaterLevel;
        private string strFinalTemperature;
        private string strFinalProdVolTC;
        private string strDelVol;
        private string strDelVolTC;
        private string strInitProdHeigth;
        private string strInitProdVol;
        private string strInitProdTemperature;
        private string strInitWaterHeigth;
        private string strInitWaterLv;
        private string strInitProdVolTC;
        private string strEndDate;
        private string strEndTime;
        private string strStartDate;
        private string strStartTime;
        private string strSource;
        private string strStatus;
        public FusionTankDelivery()
        {
            iTankId = 0;
            lDeliveryId = 0;
            strFinalProdHeigth = string.Empty;
            strFinalProdVol = string.Empty;
            strFinalWaterHeigth = string.Empty;
            strFinalWaterLevel = string.Empty;
            strFinalTemperature = string.Empty;
            strFinalProdVolTC = string.Empty;
            strDelVol = string.Empty;
            strDelVolTC = string.Empty;
            strInitProdTemperature = string.Empty;
            strInitProdHeigth = string.Empty;
            strInitProdVol = string.Empty;
            strInitWaterHeigth = string.Empty;
            strInitWaterLv = string.Empty;
            strInitProdVolTC = string.Empty;
            strEndDate = string.Empty;
            strEndTime = string.Empty;
            strStartDate = string.Empty;
            strStartTime = string.Empty;
            strSource = string.Empty;
            strStatus = string.Empty;
        }


        public int GetTankId()
        {
            return iTankId;
        }

        public int GetDeliveryId()
        {
            return lDeliveryId;
        }

        public int GetTankCount()
        {
            return tankCount;
        }

        public string GetFinalProductHeight()
        {
            return strFinalProdHeigth;
        }

        public string GetFinalProductVolume()
        {
            return strFinalProdVol;
        }

        public string GetFinalWaterHeight()
        {
            return strFinalWaterHeigth;
        }

        public string GetFinalWaterLevel()
        {
            return strFinalWaterLevel;
        }

        public string GetFinalTemperature()
        {
            return strFinalTemperature;
        }

        public string GetFinalProductVolumeTC()
        {
            return strFinalProdVolTC;
        }

        public string GetDeliveryVolume()
        {
            return strDelVol;
        }

        public string GetDeliveryVolumeTC()
        {
            return strDelVolTC;
        }

        public string GetInitialProductTemperature()
        {
            return strInitProdTemperature;
        }

        public string GetInitialProductHeight()
        {
            return strInitProdHeigth;
        }

        public string GetInitialProductVolume()
        {
            return strInitProdVol;
        }

        public string GetInitalWaterHeight()
        {
            return strInitWaterHeigth;
        }

        public string GetInitialWaterLevel()
        {
            return strInitWaterLv;
        }

        public string GetInitialProductVolumeTC()
        {
            return strInitProdVolTC;
        }

        public string GetEndDate()
        {
            return strEndDate;
        }

        public string GetEndTime()
        {
            return strEndTime;
        }

        public string GetStartDate()
        {
            return strStartDate;
        }

        public string GetStartTime()
        {
            return strStartTime;
        }

        public string GetSource()
        {
            return strSource;
        }

        public string GetStatus()
        {
            return strStatus;
        }

        /// <summary>
        /// Reads tank tankNr of a delivery reply, whose per-tank keys start with T001, T002 and
        /// so on, like the products of a products reply.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool SetTankDelivery(FusionMsg c_FusionMsg, int tankNr)
        {
            // Formats tankNr as at least three digits: 3 gives "T003", 12 gives "T012" and 1234
            // gives "T1234". The private overload then reads "T003TID", "T003FPH" and so on. The
            // result is true whatever the reply held.
            SetTankDelivery(c_FusionMsg, "T" + string.Format("{0:000}", tankNr));
            return true;
        }

        /// <summary>
        /// Reads one tank's last delivery, whose per-tank keys carry no prefix; true when the
        /// reply gives the delivery a status.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool SetTankDelivery(string p_strFusionMsg)
        {
            SetTankDelivery(new FusionMsg(p_strFusionMsg), string.Empty);
            return strStatus != string.Empty;
        }

        /// <summary>
        /// Delivery-wide keys are read without a prefix in both forms, so every tank object built
        /// from one multi-tank reply gets the same id, count, dates, source and status. Only the
        /// per-tank keys below carry tankPrefix.
        /// </summary>
        private void SetTankDelivery(FusionMsg c_FusionMsg, string tankPrefix)
        {
            lDeliveryId = c_FusionMsg.GetIntParameter("DID");
            tankCount = c_FusionMsg.GetIntParameter("TCOUNT");
            strEndDate = c_FusionMsg.GetParameter("EDT");
            strEndTime = c_FusionMsg.GetParameter("ETM");
            strStartDate = c_FusionMsg.GetParameter("SDT");
            strStartTime = c_FusionMsg.GetParameter("STM");
            strSource = c_FusionMsg.GetParameter("SRC");
            strStatus = c_FusionMsg.GetParameter("ST");

            iTankId = c_FusionMsg.GetIntParameter(tankPrefix + "TID");
            strFinalProdHeigth = c_FusionMsg.GetParameter(tankPrefix + "FPH");
            strFinalProdVol = c_FusionMsg.GetParameter(tankPrefix + "FPV");
            strFinalWaterHeigth = c_FusionMsg.GetParameter(tankPrefix + "FWH");
            strFinalWaterLevel = c_FusionMsg.GetParameter(tankPrefix + "FWL");
            strFinalTemperature = c_FusionMsg.GetParameter(tankPrefix + "FTE");
            strFinalProdVolTC = c_FusionMsg.GetParameter(tankPrefix + "FPVTC");
            strDelVol = c_FusionMsg.GetParameter(tankPrefix + "DVO");
            strDelVolTC = c_FusionMsg.GetParameter(tankPrefix + "DVOTC");
            strInitProdTemperature = c_FusionMsg.GetParameter(tankPrefix + "IPT");
            strInitProdHeigth = c_FusionMsg.GetParameter(tankPrefix + "IPH");
            strInitProdVol = c_FusionMsg.GetParameter(tankPrefix + "IPV");
            strInitWaterHeigth = c_FusionMsg.GetParameter(tankPrefix + "IWH");
            strInitWaterLv = c_FusionMsg.GetParameter(tankPrefix + "IWL");
            strInitProdVolTC = c_FusionMsg.GetParameter(tankPrefix + "IPVTC");
        }
    }

    /// <summary>
    /// Plain record whose public fields AutoDual exposes to COM as properties. m_strGradeName
    /// starts null, while the price starts as the text "0.00" and the tanks field as "0".
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("FusionHose")]
    public class FusionHose
    {
        public int           m_iGradeNr;
        public string        m_strGradeName;
        public string        m_strPPU;
        public int           m_iPhysicalID;
        public string 	     m_strTanks;

        public FusionHose()
        {
            m_iGradeNr = 0;
            m_strPPU = "0.00";
            m_iPhysicalID = 0;
            m_strTanks = "0";
        }
    }

    /// <summary>
    /// A pump record whose hoses sit in o_Hose and are reached through GetHose.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("FusionPump")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class FusionPump
    {
        public bool				m_bVisible;
        public int              m_iPhysicalID;
        public int				m_iHoses;
        public string           m_strLoopID;
        /// <summary>
        /// GetHose bounds its index by this array's Length, so assigning an array of another size
        /// changes which positions it serves.
        /// </summary>
        public FusionHose[]     o_Hose;
        public int              m_iPriceLevel;

        public FusionPump()
        {
            m_bVisible = false;
            m_iPhysicalID = 0;
            m_iHoses = 0;
            // Eight slots, all null until filled from outside; m_iHoses is a separate count that
            // nothing here ties to this length.
            o_Hose = new FusionHose[8];
            m_iPriceLevel = 0;
        }

        /// <summary>
        /// Always returns 1; the value carries no state.
        /// </summary>
        public int SetVisible()
        {
            m_bVisible = true;
            return 1;
        }

        /// <summary>
        /// Position 0, and any position outside 1 to Length-1 (1 to 7 with the default array),
        /// gives null, so slot 0 is never handed out. A slot in range that was never filled also
        /// gives null, so callers must check the result.
        /// </summary>
        public FusionHose GetHose(int position)
        {
            if(position > 0 && position < o_Hose.Length)
            {
                return o_Hose[position];
            }
            return null;
        }
        
    }

    /// <summary>
    /// Four public fields with no setup: the strings start null and m_gradeNR starts at 0.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.ProgId("FusionGrade")]
    public class FusionGrade
    {
        public string m_gradeID;
        public string m_gradeDescription;
        public string m_gradeColor;
        public int m_gradeNR;

        public FusionGrade()
        {

        }
    }
}
