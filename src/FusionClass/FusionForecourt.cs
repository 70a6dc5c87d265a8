/*
 * Parses key/value Fusion messages into a forecourt model exposed to COM: SetConfig fills numbered
 * pump and hose slots, SetGrades fills a grade dictionary, and the lookup methods scan that
 * dictionary or the pump array. Pumps and hoses are stored at their 1-based numbers, so slot 0 is
 * never filled by SetConfig. SetConfig writes into the forecourt passed by ref, while SetGrades
 * writes into the grades of the instance it is called on. Grade lookups only find data after
 * SetGrades has run on that same instance. FusionProduct reads one numbered product's fields from
 * an already parsed message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FusionClass
{
    [ComVisible(true), ProgId("FusionForecourt"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class FusionForecourt
    {
       public int m_iConfigurationID;
       public int m_iPumps;
       public FusionPump[] o_Pump;
       /// <summary>
       /// Keyed by the grade's position in the GRADES message (1 to n), not by its grade number, so
       /// the lookups by number scan the values instead.
       /// </summary>
       Dictionary<int, FusionGrade> m_grades;
        
       public FusionForecourt()
        {
           m_iPumps = 0;
           m_iConfigurationID= 0;
           // 65 slots let pumps 1 to 64 be indexed directly by their pump number.
           o_Pump = new FusionPump[65];
           m_grades = new Dictionary<int, FusionGrade>();           
        }

       [return: MarshalAs(UnmanagedType.U1)]
       public bool SetConfig(string p_strFusionMsg, ref FusionForecourt o_FusionForecourt)
       {
         // This function reads the Fusion Message FORECOURT CONFIGURATION 's parameters and saves them to a FusionForecourt object
         
        FusionMsg c_FusionMsg = new FusionMsg(p_strFusionMsg);
        
        int c_Pumps;
        int c_Hoses;
        
        // When PUMPS is absent the earlier count is kept; non-numeric text throws out of SetConfig
        // instead of returning false.
        if (c_FusionMsg.GetParameter("PUMPS") != string.Empty)
            o_FusionForecourt.m_iPumps = System.Convert.ToInt16(c_FusionMsg.GetParameter("PUMPS"));

        string cfgId = c_FusionMsg.GetParameter("CID");
        if (cfgId != string.Empty && cfgId != null)
            o_FusionForecourt.m_iConfigurationID = System.Convert.ToInt16(cfgId);
        
        
        
        // The length check caps the fill, so PUMPS=100 fills only pumps 1 to 64. Slots above a
        // smaller new count keep pumps from an earlier call.
        for(c_Pumps=1;c_Pumps<=o_FusionForecourt.m_iPumps && c_Pumps<o_FusionForecourt.o_Pump.Length;c_Pumps++) 
        {
           o_FusionForecourt.o_Pump[c_Pumps] = new FusionPump();

           // Keys are the pump number padded to three digits, e.g. pump 7 reads P007VISIBLE; only
           // the exact text "Y" makes it visible.
           if (c_FusionMsg.GetParameter("P" + string.Format("{0:000}", c_Pumps) + "VISIBLE") == "Y")
              o_FusionForecourt.o_Pump[c_Pumps].m_bVisible = true;
           else
              o_FusionForecourt.o_Pump[c_Pumps].m_bVisible = false;

           // A conversion failure here throws mid-loop, leaving earlier pumps already replaced.
           o_FusionForecourt.o_Pump[c_Pumps].m_iPhysicalID = System.Convert.ToInt16(c_FusionMsg.GetParameter("P" + string.Format("{0:000}", c_Pumps) + "PHYID"));
           o_FusionForecourt.o_Pump[c_Pumps].m_strLoopID = c_FusionMsg.GetParameter("P" + string.Format("{0:000}", c_Pumps) + "LOOPID");
           o_FusionForecourt.o_Pump[c_Pumps].m_iHoses = System.Convert.ToInt16(c_FusionMsg.GetParameter("P" + string.Format("{0:000}", c_Pumps) + "HOSES"));
           o_FusionForecourt.o_Pump[c_Pumps].m_iPriceLevel = System.Convert.ToInt16(c_FusionMsg.GetParameter("P" + string.Format("{0:000}", c_Pumps) + "PRCLV"));
           // Get the hoses information for each pump
           for (c_Hoses = 1; c_Hoses <= o_FusionForecourt.o_Pump[c_Pumps].m_iHoses; c_Hoses++)
           {
               o_FusionForecourt.o_Pump[c_Pumps].o_Hose[c_Hoses] = new FusionHose();
               // This grade number is what GetGradeDetail and GetGradeByID compare with m_gradeNR.
               o_FusionForecourt.o_Pump[c_Pumps].o_Hose[c_Hoses].m_iGradeNr = System.Convert.ToInt32(c_FusionMsg.GetParameter("P" + string.Format("{0:000}", c_Pumps) + "H" + string.Format("{0:0}", c_Hoses) + "GRADE"));
               o_FusionForecourt.o_Pump[c_Pumps].o_Hose[c_Hoses].m_strPPU = c_FusionMsg.GetParameter("P" + string.Format("{0:000}", c_Pumps) + "H" + string.Format("{0:0}", c_Hoses) + "PRICE");
               o_FusionForecourt.o_Pump[c_Pumps].o_Hose[c_Hoses].m_iPhysicalID= System.Convert.ToInt16(c_FusionMsg.GetParameter("P" + string.Format("{0:000}", c_Pumps) + "H" + string.Format("{0:0}", c_Hoses) + "PHID"));
               o_FusionForecourt.o_Pump[c_Pumps].o_Hose[c_Hoses].m_strTanks = c_FusionMsg.GetParameter("P" + string.Format("{0:000}", c_Pumps) + "H" + string.Format("{0:0}", c_Hoses) + "TNKS");              
           }
        }
        
        // Always true when reached; bad input surfaces only as an exception.
        return true;

       }

       [return: MarshalAs(UnmanagedType.U1)]
       public bool SetGrades(string p_strFusionMsg, ref FusionForecourt o_FusionForecourt)
       {
           int c_grade;           

           FusionMsg c_FusionMsg = new FusionMsg(p_strFusionMsg);
           FusionGrade grade;

           int nrGrades = 0;

           if (c_FusionMsg.GetParameter("GRADES") != string.Empty)
               nrGrades = System.Convert.ToInt16(c_FusionMsg.GetParameter("GRADES"));

           for (c_grade = 1; c_grade <= nrGrades; c_grade++)
           {
               // Only a null GNR skips the grade; empty text still reaches Convert.ToInt32 and
               // throws.
               if (c_FusionMsg.GetParameter("G" + string.Format("{0:000}", c_grade) + "GNR") != null)
               {
               grade = new FusionGrade();
               grade.m_gradeNR = System.Convert.ToInt32(c_FusionMsg.GetParameter("G" + string.Format("{0:000}", c_grade) + "GNR"));
               grade.m_gradeDescription = c_FusionMsg.GetParameter("G" + string.Format("{0:000}", c_grade) + "DES");
               grade.m_gradeID = c_FusionMsg.GetParameter("G" + string.Format("{0:000}", c_grade) + "GID");
               grade.m_gradeColor = c_FusionMsg.GetParameter("G" + string.Format("{0:000}", c_grade) + "COL");
               
               // Overwrites the grade at this position; positions above a smaller new GRADES count
               // keep older grades.
               m_grades[c_grade] = grade;               
               }
           }
           return true;
       }
       
       /// <summary>
       /// Returns the argument itself, not the stored description, when any description starts with
       /// it ignoring case: "unl" matching "Unleaded" returns "unl". An empty argument matches any
       /// grade, and no grades gives string.Empty.
       /// </summary>
       public string GetGrade(string p_gradeName)
       {                      
           Dictionary<int, FusionGrade>.ValueCollection valueColl = m_grades.Values;
           IEnumerator<FusionGrade> valueEnumerator = valueColl.GetEnumerator();           
           
           while( valueEnumerator.MoveNext() )
			{
                if (valueEnumerator.Current.m_gradeDescription.ToLower().StartsWith(p_gradeName.ToLower()))
                {
                    return p_gradeName;
                }                							
            }
           return string.Empty;
       }

       /// <summary>
       /// Returns the first value whose grade number equals id, in dictionary enumeration order;
       /// the Count check only skips an empty scan, giving null either way.
       /// </summary>
       public FusionGrade GetGradeDetail(int id)
       {
           if (m_grades.Count > 0)
           {
               FusionGrade grade;
               Dictionary<int, FusionGrade>.ValueCollection valueColl = m_grades.Values;
               IEnumerator<FusionGrade> valueEnumerator = valueColl.GetEnumerator();
               while (valueEnumerator.MoveNext())
               {
                   grade = valueEnumerator.Current;
                   if (grade.m_gradeNR == id)
                   {
                       return grade;
                   }
               }
           }
               
           return null;
       }

       /// <summary>
       /// string.Empty for no match cannot be told apart from a matching grade whose description is
       /// empty.
       /// </summary>
       public string GetGradeByID(int id)
       {
           FusionGrade grade;           
           Dictionary<int, FusionGrade>.ValueCollection valueColl = m_grades.Values;
           IEnumerator<FusionGrade> valueEnumerator = valueColl.GetEnumerator();           
           while (valueEnumerator.MoveNext())
           {
               grade = valueEnumerator.Current;
               if (grade.m_gradeNR == id)
               {                                   
                   return grade.m_gradeDescription;
               }
           }
           return string.Empty;
       }

       public int GetGradesCount()
       {
           Dictionary<int, FusionGrade> grades = m_grades;
           if (grades == null)
           {
               // The constructor always creates m_grades, so -1 appears only if it is later set to
               // null.
               return -1;
           }
           return grades.Count;
       }

       /// <summary>
       /// Get Pump Configuration for a pump
       /// </summary>
       /// <param name="position">Pump nr</param>
       /// <returns>FusionPump</returns>
       public FusionPump GetPumpConfiguration(int position)
       {
           // Position 0, negatives and 65 or more give null, as do in-range slots SetConfig never
           // filled.
           if (position > 0 && position < o_Pump.Length)
           {
               return o_Pump[position];
           }
           return null;
       }       
    }

    /// <summary>
    /// Holds one product's fields as read from a Fusion message.
    /// </summary>
    [ComVisible(true), ProgId("FusionProduct"), ClassInterface(ClassInterfaceType.AutoDual)]
    public class FusionProduct
    {        
        public string m_iProductId;
        public int m_iProductNr;
        public string m_strProdDesc;
        public string m_strProdType;

        public FusionProduct()
        {
            this.m_iProductId = string.Empty;
            this.m_iProductNr = 0;
            this.m_strProdDesc = string.Empty;
            this.m_strProdType = string.Empty;
        }

        /// <summary>
        /// Reads keys built from productNr padded to three digits, e.g. 5 reads P005PID, P005PNR,
        /// P005PDES and P005PTY.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetFusionProduct(FusionMsg c_FusionMsg, int productNr)
        {
           try            
            {
                m_iProductId = c_FusionMsg.GetParameter("P" + string.Format("{0:000}", productNr) + "PID");
                // A failed number conversion jumps to the catch, but the product id assigned just
                // above has already been overwritten.
                m_iProductNr = System.Convert.ToInt32(c_FusionMsg.GetParameter("P" + string.Format("{0:000}", productNr) + "PNR"));
                m_strProdDesc = c_FusionMsg.GetParameter("P" + string.Format("{0:000}", productNr) + "PDES");
                m_strProdType = c_FusionMsg.GetParameter("P" + string.Format("{0:000}", productNr) + "PTY");                               
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }   
}
