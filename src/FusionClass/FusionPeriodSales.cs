/*
 * Four public period-report calls share one routine. Each has m_factory build a request from the
 * period type, period id and pte text. PeriodSales then subscribes to shift events, passes the
 * request to m_pFusionConnection.FusionSendReceive and flattens the reply into periodInfo. The
 * result is false only when no reply comes back or periodInfo was null. A reply whose ST is not OK
 * still gives true, so callers tell success from failure by the ST value in the string.
 */
using System;
using System.Collections.Generic;

namespace FusionClass
{
    public partial class Fusion
    {
        public bool PeriodSalesbySaleType(string pt, string periodID, string pte, ref string periodInfo)
        {
            return PeriodSales(m_factory.getShiftPeriodSalesByType(pt, periodID, pte), ref periodInfo);
        }

        public bool PeriodSalesByGradeSalesByHoseAndType(string pt, string periodID, string pte, ref string periodInfo)
        {
            return PeriodSales(m_factory.getShiftPeriodSalesByHoseType(pt, periodID, pte), ref periodInfo);
        }

        public bool PeriodSalesByPaymentType(string pt, string periodID, string pte, ref string periodInfo)
        {
            return PeriodSales(m_factory.getShiftPeriodSalesByPaymentType(pt, periodID, pte), ref periodInfo);
        }

        public bool PeriodSalesByPaymentSaleTypes(string pt, string periodID, string pte, ref string periodInfo)
        {
            return PeriodSales(m_factory.PeriodSalesByPaymentSaleTypes(pt, periodID, pte), ref periodInfo);
        }

        /// <summary>
        /// Sends a period report request and writes the reply into periodInfo the way
        /// PeriodSalesByGrade does: "ST=..|", then, when ST is OK, "PT=..|PID=..|QT=..|" and the
        /// reply's other parameters as KEY=VALUE| in ordinal key order; else the MSG and "|".
        /// </summary>
        private bool PeriodSales(FusionMsg request, ref string periodInfo)
        {
            // The subscription and the send happen before any check, so the request goes out even
            // when periodInfo is null.
            subscribe(SubscriptionType.Shift);
            FusionMsg response = m_pFusionConnection.FusionSendReceive(request);

            if (response == null || periodInfo == null)
            {
                // On false, periodInfo keeps whatever it held before.
                return false;
            }

            periodInfo = "ST=" + response.GetParameter("ST") + "|";
            if (response.GetParameter("ST") == "OK")
            {
                periodInfo = periodInfo + "PT=" + response.GetParameter("PT") + "|";
                periodInfo = periodInfo + "PID=" + response.GetParameter("PID") + "|";
                periodInfo = periodInfo + "QT=" + response.GetParameter("QT") + "|";

                List<string> keys = new List<string>();
                foreach (string key in response.getParameters().Keys)
                {
                    if (key != "ST" && key != "PT" && key != "PID" && key != "QT")
                    {
                        keys.Add(key);
                    }
                }
                // Ordinal order compares character codes, so T1AM, T1TY and T1VO come before T2AM,
                // and a key like G10NR sorts before G2NR.
                keys.Sort(StringComparer.Ordinal);

                for (int i = 0; i < keys.Count; i++)
                {
                    periodInfo = periodInfo + keys[i] + "=" + response.GetParameter(keys[i]) + "|";
                }
            }
            else
            {
                // For a reply that is not OK, only the MSG value follows, without a MSG= key,
                // giving "ST=" + status + "|" + message + "|".
                periodInfo = periodInfo + response.GetParameter("MSG") + "|";
            }

            return true;
        }
    }
}
