/*
 * Keeps the latest message of each kind received from the forecourt controller and answers later
 * requests from that store instead of from the device. update asks the parser which module a
 * response or event belongs to, then replaces the entry for that pump, sale, tank, delivery or
 * event type, or overwrites a single configuration field. get asks the parser the same question
 * for a request and returns the matching stored message, or null when there is none; a few cases
 * remove the entry as they return it, so each stored reply is handed out only once. The highest
 * sale id seen bounds both completed-sale lookups and clearCache trimming, and the twin mode and
 * IPs kept from general configuration are written to FTIps.txt.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;


class CacheHandler
{
    /// <summary>
    /// Classifies each message into a module and pulls the pump or tank id out of it; created in
    /// the constructor and used by both update and get.
    /// </summary>
    FusionMsgParser parser;
    /// <summary>
    /// Pump id to the newest status message for that pump.
    /// </summary>
    Hashtable pumpsStatus;
    /// <summary>
    /// Pump number to the sale message with the highest SA received for that pump.
    /// </summary>
    Hashtable pumpsSales;
    /// <summary>
    /// Every sale message by its SA id, whatever its order of arrival; clearCache trims it to the
    /// 100 most recent ids.
    /// </summary>
    Hashtable lastSales;
    /// <summary>
    /// Sale id to its detail message, capped at 100 entries by updateSaleDetails.
    /// </summary>
    Hashtable salesDetails;
    /// <summary>
    /// Pump id to an inner Hashtable of hose number to totalizer message, filled by
    /// updateTotalizers.
    /// </summary>
    Hashtable totalizers;
    Hashtable priceChanges;
    Hashtable pumpPriceLevels;
    /// <summary>
    /// Event type string to the latest message the parser maps to no module; read back by get's
    /// default case.
    /// </summary>
    Hashtable noCachedMessages;
    Hashtable virCache;
    /// <summary>
    /// Delivery id (DID) to its delivery message, capped at 100 entries by updateTankDeliveries.
    /// </summary>
    Hashtable tankDeliveries;
    /// <summary>
    /// Tank id to its last delivery message; get removes the entry when it returns it.
    /// </summary>
    Hashtable lastTankDeliveries;
    /// <summary>
    /// Holds at most the keys "MASTER" and "SLAVE", each mapped to an IP string.
    /// </summary>
    Hashtable FTIpsCache;
    FusionMsg pumpsConfig;
    FusionMsg gradesConfig;
    FusionMsg generalConfig;
    FusionMsg fusionVersion;
    FusionMsg productsConfig;
    FusionMsgFactory m_factory;
    /// <summary>
    /// Highest SA seen by updatePumpSales; Clear resets it to 0.
    /// </summary>
    int lastSaleId;
    /// <summary>
    /// Twin mode taken from TWTY in general configuration or set through updateFTMode; null until
    /// one of these runs.
    /// </summary>
    string FTMode;
    #region internal variables
    Log c_Logger;
    #endregion

    /// <summary>
    /// Stores msg in the table or field chosen by its response module and returns null in every
    /// case, so the caller sees only the cache change.
    /// </summary>
    public FusionMsg update(FusionMsg msg)
    {
        FusionMsg result = null;

        switch(this.parser.getModuleByResponseType(msg))
        {
            #region Pumps Status
            case FusionMsgParser.Module.PumpsStatus:
                int id = this.parser.getPumpID(msg);
                // Hashtable.Add throws on a key already present, so the old entry is removed
                // first; Remove on a missing key does nothing.
                this.pumpsStatus.Remove(id);
                this.pumpsStatus.Add(id, msg);
                c_Logger.LogInfo("Updating pump status cache : " + this.pumpsStatus.Count);
                break;
            #endregion

            #region Pumps Sales/completed sales
            case FusionMsgParser.Module.PumpsSales:
                updatePumpSales(msg);
                break;
            #endregion

            #region Pumps Totalizers
            case FusionMsgParser.Module.PumpsTotalizers:
                updateTotalizers(msg);
                break;
            #endregion

            #region Pumps Price Level
            case FusionMsgParser.Module.PumpsPriceLevel:
                int pLKey = this.parser.getPumpID(msg);
                if (this.pumpPriceLevels.Contains(pLKey))
                {
                    this.pumpPriceLevels.Remove(pLKey);
                }
                this.pumpPriceLevels.Add(pLKey, msg);
                break;
            #endregion

            #region Pumps price change
            case FusionMsgParser.Module.PumpsPriceChange:
                // Only responses whose type starts with RES_PUMP_PRICE_CHANGE_ID are stored; other
                // messages of this module leave the table untouched.
                if (msg.getEventType().StartsWith("RES_PUMP_PRICE_CHANGE_ID"))
                {
                    int pPChangeKey = this.parser.getPumpID(msg);
                    if (this.priceChanges.Contains(pPChangeKey))
                    {
                        this.priceChanges.Remove(pPChangeKey);
                    }
                    this.priceChanges.Add(pPChangeKey, msg);
                }
                break;
            #endregion

            #region VIR Reader Status
            case FusionMsgParser.Module.VirReaderStatus:
                int virId = this.parser.getPumpID(msg);
                c_Logger.LogInfo("vpn. total vol=" + msg.GetParameter("TV"));
                if (this.virCache.Contains(virId))
                {
                    this.virCache.Remove(virId);
                }
                this.virCache.Add(virId, msg);
                break;
            #endregion
            #region Pump Sale Transactions
            // Both messages are handled as the end of a sale, so they clear the sale from
            // the detail and pump-sales tables rather than being stored themselves.
            case FusionMsgParser.Module.PumpNewTransaction:
            case FusionMsgParser.Module.PaymentSaleCleared:
                removeSaleTransaction(msg);
                break;
            #endregion

            #region Completed Sales Details
            case FusionMsgParser.Module.CompletedSalesDetails:
                updateSaleDetails(msg);
                break;
            #endregion

            #region Forecourt Configuration
            case FusionMsgParser.Module.ForecourtConfiguration:
                this.pumpsConfig = msg;
                break;
            #endregion

            #region Grades Configuration
            case FusionMsgParser.Module.GradesConfiguration:
                this.gradesConfig = msg;
                break;
            #endregion

            #region General Configuration
            case FusionMsgParser.Module.GeneralConfiguration:
                // Runs before the configuration is stored, so the twin mode and IPs are refreshed
                // from the same message.
                updateFTInfo(msg); // keep FT Ip's info on stored in the cache file
                this.generalConfig = msg;
                break;
            #endregion

            #region Tank Deliveries
            case FusionMsgParser.Module.TankDeliveries:
                updateTankDeliveries(msg);
                break;
            #endregion

            #region Last Deliveries
            case FusionMsgParser.Module.LastTankDeliveries:
                // The entry is replaced on every delivery and removed when get returns it, so it
                // holds only a delivery not yet asked for.
                int t = this.parser.getTankID(msg);
                if (lastTankDeliveries.Contains(t))
                {
                    lastTankDeliveries.Remove(t);
                }
                lastTankDeliveries.Add(t, msg);
                break;
            #endregion

            #region Fusion Version
            case FusionMsgParser.Module.FusionVersion:

                this.fusionVersion = msg;
                break;
            #endregion

            #region New Prices Loaded
            // New prices drop the forecourt configuration and all price levels, so get
            // returns null for them until fresh messages arrive.
            case FusionMsgParser.Module.NewPricesLoaded:

                // clear pumps price config
                this.pumpsConfig = null;
                this.pumpPriceLevels.Clear();
                break;
            #endregion

            #region Tank Products Configuration
            case FusionMsgParser.Module.TankProductsConfiguration:
                this.productsConfig = msg;
                break;
            #endregion


            // Messages with no module are kept one per event type with the newest winning, for
            // get's default case to find by prefix.
            default:
                c_Logger.LogInfo("No trigger set :" + msg.Serialize());
                c_Logger.LogInfo("No cache objects :" + this.noCachedMessages.Count);
                if (this.noCachedMessages.Contains(msg.getEventType()))
                {
                    this.noCachedMessages.Remove(msg.getEventType());
                }
                this.noCachedMessages.Add(msg.getEventType(), msg);
                break;

        }

        return result;
    }

    /// <summary>
    /// Returns the stored reply for the request's module, or null when nothing matching is cached;
    /// the last-tank-delivery and default cases remove what they return.
    /// </summary>
    public FusionMsg get(FusionMsg msg)
    {
        FusionMsg result = null;
        int pumpID;

        switch (this.parser.getModuleByRequestType(msg))
        {

            #region Pumps Status
            case FusionMsgParser.Module.PumpsStatus:
                pumpID = this.parser.getPumpID(msg);

                c_Logger.LogInfo("getting from pump status cache ID: " + pumpID);
                if (this.pumpsStatus.Contains(pumpID))
                {
                    result = (FusionMsg)this.pumpsStatus[pumpID];
                }
            
                break;

            #endregion

            #region Pumps Sales
            case FusionMsgParser.Module.PumpsSales:
                c_Logger.LogInfo("getting from pump sales cache : " + this.pumpsSales.Count + " items");
                int Pid = this.parser.getPumpID(msg);
                
                if (pumpsSales.Contains(Pid))
                {
                    result = (FusionMsg)this.pumpsSales[Pid];
                }
                
                break;
            #endregion

            #region Last Sales
            case FusionMsgParser.Module.LastCompletedSales:
                c_Logger.LogInfo("getting from last sales cache : " + this.lastSales.Count + " items");
                // A non-numeric SID makes int.Parse throw, and nothing in get catches it, so the
                // exception reaches the caller.
                int requestedSaleId = int.Parse(msg.GetParameter("SID"));
                // An id above the highest sale seen gets an error message from the factory rather
                // than null; with lastSaleId 50, SID 51 yields the error, while SID 40 with no
                // stored entry yields null.
                if (requestedSaleId <= lastSaleId)
                {
                    if (this.lastSales.Contains(requestedSaleId))
                    {
                        result = (FusionMsg)this.lastSales[requestedSaleId];
                    }
                }
                else
                {
                    result = m_factory.getSaleDetailError(requestedSaleId);
                }
                break;
            #endregion

            #region Totalizers
            // Totalizer requests are never answered from here, so the result stays null.
            case FusionMsgParser.Module.PumpsTotalizers:

                break;
            #endregion

            #region Pump Price Level
            case FusionMsgParser.Module.PumpsPriceLevel:
                c_Logger.LogInfo("getting from price levels : " + pumpPriceLevels.Count + " items");
                int key = this.parser.getPumpID(msg);
                if (this.pumpPriceLevels.Contains(key))
                {
                    result = (FusionMsg)this.pumpPriceLevels[key];
                }
                break;
            #endregion

            #region Pumps price Change
            case FusionMsgParser.Module.PumpsPriceChange:
                c_Logger.LogInfo("getting from price change : " + this.priceChanges.Count + " items");
                int pChangeKey = this.parser.getPumpID(msg);
                if (this.priceChanges.Contains(pChangeKey))
                {
                    result = (FusionMsg)this.priceChanges[pChangeKey];
                }
                break;
            #endregion

            #region VIR Reader Status
            case FusionMsgParser.Module.VirReaderStatus:

                c_Logger.LogInfo("getting status from VIR : " + this.virCache.Count + " items");

                int virId = this.parser.getPumpID(msg);

                if (virCache.Contains(virId))
                {
                    result = (FusionMsg)this.virCache[virId];
                }


                break;
            #endregion

            #region Completed Sales Details
            case FusionMsgParser.Module.CompletedSalesDetails:
                c_Logger.LogInfo("getting from sales details cache : " + this.salesDetails.Count + " items");
                int requestedId = int.Parse(msg.GetParameter("SID"));
                if (this.salesDetails.Contains(requestedId))
                {
                    result = (FusionMsg)this.salesDetails[requestedId];
                }
                break;
            #endregion

            #region Forecourt Configuration
            case FusionMsgParser.Module.ForecourtConfiguration:
                // Null after a NewPricesLoaded message until a new forecourt configuration is
                // stored.
                result = this.pumpsConfig;
                break;
            #endregion

            #region Grades Configuration
            case FusionMsgParser.Module.GradesConfiguration:
                result = this.gradesConfig;
                break;
            #endregion

            #region General Configuration
            case FusionMsgParser.Module.GeneralConfiguration:

                result = this.generalConfig;
                break;
            #endregion


            #region Tank Deliveries
            case FusionMsgParser.Module.TankDeliveries:

                c_Logger.LogInfo("getting from tank deliveries : " + this.tankDeliveries.Count + " items");
                int requestedDeliveryId = int.Parse(msg.GetParameter("DID"));
                if (this.tankDeliveries.Contains(requestedDeliveryId))
                {
                    result = (FusionMsg)this.tankDeliveries[requestedDeliveryId];
                }
                break;
            #endregion

            #region Last Tank Deliveries
            case FusionMsgParser.Module.LastTankDeliveries:
                int tankId = this.parser.getTankID(msg);
                if (lastTankDeliveries.Contains(tankId))
                {
                    // Reading consumes the entry, so a second request for the same tank returns
                    // null until the next delivery message for it.
                    result = (FusionMsg)lastTankDeliveries[tankId];
                    lastTankDeliveries.Remove(tankId);
                }
                break;
            #endregion

            #region Fusion Version
            case FusionMsgParser.Module.FusionVersion:
                result = this.fusionVersion;
                break;
            #endregion

            #region New Prices Loaded

            // Nothing is stored for this module, so the result is null.
            case FusionMsgParser.Module.NewPricesLoaded:
                break;
            #endregion

            #region Tank Products Configuration
            case FusionMsgParser.Module.TankProductsConfiguration:
                result = this.productsConfig;
                break;
            #endregion

            default:
                c_Logger.LogInfo("No cache rule setted : " + msg.Serialize());
                string evType = msg.getEventType();
                // The first four characters of the request type are replaced by RES_ and then by
                // EVT_; a request type ABC_PUMP_X looks for RES_PUMP_X first and EVT_PUMP_X
                // second, and a four-character type looks for plain RES_ and EVT_.
                if ((evType != "") && (evType.Length >= 4))
                {

                    string cache = evType.Substring(4);
                    string needed = "RES_" + cache;
                    //if the pump does not exist the gson does not recive an RES_PUMP_... aka we use the events again
                    if (noCachedMessages.Contains(needed))
                    {
                        // The matched message is removed as it is returned, so each unlisted reply
                        // is served once.
                        result = (FusionMsg)this.noCachedMessages[needed];
                        noCachedMessages.Remove(needed);
                    }
                    else
                    {
                        needed = "EVT_" + cache;
                        if (noCachedMessages.Contains(needed))
                        {
                            result = (FusionMsg)this.noCachedMessages[needed];
                            this.noCachedMessages.Remove(needed);
                        }
                    }

                }

                break;

        }
        return result;
    }

    /// <summary>
    /// Creates the parser, every table and the logger singleton; the configuration fields start
    /// null and lastSaleId starts at 0.
    /// </summary>
    public CacheHandler()
	{
        this.parser = new FusionMsgParser();

        pumpsSales = new Hashtable(); 
        pumpsStatus = new Hashtable();
        lastSales = new Hashtable(); 
        totalizers = new Hashtable();
        priceChanges = new Hashtable();
        pumpPriceLevels = new Hashtable();
        noCachedMessages = new Hashtable();
        salesDetails = new Hashtable();
        virCache = new Hashtable();
        FTIpsCache = new Hashtable();
        lastTankDeliveries = new Hashtable();
        tankDeliveries = new Hashtable();


        c_Logger = Log.getInstance();

        lastSaleId = 0;

	}

    /// <summary>
    /// Empties status, sales, last sales, price, VIR, totalizer, sale detail and unlisted-message
    /// tables, drops general configuration and resets lastSaleId; tank deliveries, twin IPs and the
    /// other configuration fields are left as they are.
    /// </summary>
    public void Clear()
    {
        c_Logger.LogInfo("Clear cache (Pump Status): " + pumpsStatus.Count + " Removed ");
        this.pumpsStatus.Clear();

        c_Logger.LogInfo("Clear cache (Pump Sales): "  + pumpsSales.Count + " Removed ");
        this.pumpsSales.Clear();

        c_Logger.LogInfo("Clear cache (Last Sales): "  + lastSales.Count + " Removed ");
        this.lastSales.Clear();
        
        c_Logger.LogInfo("Clear cache (price changes): " + priceChanges.Count + " Removed ");
        this.priceChanges.Clear();
        c_Logger.LogInfo("Clear cache (price levels): " + pumpPriceLevels.Count + " Removed ");
        this.pumpPriceLevels.Clear();
        c_Logger.LogInfo("Clear cache (VIR): " + virCache.Count + " Removed ");
        this.virCache.Clear();

        c_Logger.LogInfo("Clear cache (totalizers ): " + totalizers.Count + " Removed ");
        this.totalizers.Clear();

        c_Logger.LogInfo("Clear cache (sale details): " + salesDetails.Count + " Removed ");
        this.salesDetails.Clear();

        c_Logger.LogInfo("Clear cache (General Config)");
        generalConfig = null;

        c_Logger.LogInfo("Clear cache (Other objects): " + noCachedMessages.Count + " Removed ");
        this.noCachedMessages.Clear();

        c_Logger.LogInfo("Forecourt configuration removed");

        lastSaleId = 0;
    }

    /// <summary>
    /// Trims lastSales to 100 entries by removing ids at or below lastSaleId minus 100; with
    /// lastSaleId 250 and ids 121 to 250, the threshold is 150 and ids up to 150 are removed until
    /// 100 remain.
    /// </summary>
    public void clearCache()
    {
        // If the # of complete sales kept in the cache is > 100, clear all 
        // but the most recent 100 completed sales
        while (lastSales.Count > 100){
            Queue salesToRemove = new Queue();
            int minValidId = lastSaleId - 100;
            ICollection k = lastSales.Keys;
            // Prepare list of sales to be removed from cache
            foreach (int saleId in k)
            {
                if (saleId <= minValidId) salesToRemove.Enqueue(saleId);
            }
            if (salesToRemove.Count > 0)
            {
                do
                {
                    // Queued ids come out in Hashtable enumeration order, so once 100 remain the
                    // surviving low ids are not chosen by age.
                    if (lastSales.Count <= 100) break;

                    int remId = (int)salesToRemove.Dequeue();
                    lastSales.Remove(remId);
                    c_Logger.LogInfo("Removed :" + remId);

                }while(salesToRemove.Count > 0);

            }
        }
    }
    #region external requests

    /// <summary>
    /// In SLAVE mode TWIP is stored as the master's address; in MASTER mode TWIP is stored as the
    /// slave's address, but only when it is non-empty. The file is not rewritten here.
    /// </summary>
    private void updateFTInfo(FusionMsg p_msg)
    {
        //always so we can know the pump is fusion twin
        String FTMode = p_msg.GetParameter("TWTY");
        this.FTMode = FTMode;
        if (FTMode.Equals("SLAVE"))
        {
            if (FTIpsCache.Contains("MASTER"))
            {
                FTIpsCache.Remove("MASTER");
            }
            FTIpsCache.Add("MASTER", p_msg.GetParameter("TWIP"));
        }
        //MASTER from, not covered for single one
        else if (FTMode.Equals("MASTER"))
        {
            string Slave = p_msg.GetParameter("TWIP");
            if (!string.IsNullOrEmpty(Slave))
            {
                if (FTIpsCache.Contains("SLAVE"))
                {
                    FTIpsCache.Remove("SLAVE");
                }
                FTIpsCache.Add("SLAVE", Slave);
            }
        }
    }

    /// <summary>
    /// Stores Ip under the key named by the current mode, the slot the general configuration does
    /// not fill, then rewrites FTIps.txt; with no mode set nothing changes and no file is written.
    /// </summary>
    public void updateFTInfo(string Ip)
    { 
        if(!String.IsNullOrEmpty(FTMode))
        {
            if (FTMode.Equals("SLAVE"))
            {
                if (FTIpsCache.Contains("SLAVE"))
                {
                    FTIpsCache.Remove("SLAVE");
                }
                FTIpsCache.Add("SLAVE", Ip);
            }
            else if (FTMode.Equals("MASTER"))
            {
                if (FTIpsCache.Contains("MASTER"))
                {
                    FTIpsCache.Remove("MASTER");
                }
                FTIpsCache.Add("MASTER", Ip);
            }
            updateFileFTInfo();
        }
    }

    /// <summary>
    /// Sets the mode used by updateFTInfo(string) without touching the stored IPs.
    /// </summary>
    public void updateFTMode(string p_FTMode)
    { 
        this.FTMode = p_FTMode;
    }

    public int pumpStatusCacheCount() { return pumpsStatus.Count; }
    public int pumpSalesCacheCount() { return pumpsSales.Count; }
    public int totalizersCacheCount() { return totalizers.Count; }

    public int getLastSaleId() { return lastSaleId; }

    /// <summary>
    /// Returns an empty string instead of null so callers can compare it directly.
    /// </summary>
    public string getFTMode()
    {
        if (FTMode != null)
        {
            return FTMode;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Empty string when no master address has been stored.
    /// </summary>
    public string getMasterIp()
    {
        if (FTIpsCache.Contains("MASTER"))
        {
            return (string)FTIpsCache["MASTER"];
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Empty string when no slave address has been stored.
    /// </summary>
    public string getSlaveIp()
    {
        if (FTIpsCache.Contains("SLAVE"))
        {
            return (string)FTIpsCache["SLAVE"];
        }
        else
        {
            return string.Empty;
        }
    }
    #endregion

    #region private methods

    /// <summary>
    /// Linear scan for the smallest key, treated as the oldest entry by the capped tables; an empty
    /// table yields Int32.MaxValue, and every key must be a boxed int or the cast throws.
    /// </summary>
    private int getOldestId(Hashtable salesDetails)
    {
        IDictionaryEnumerator e;
        int oldestSaleId = Int32.MaxValue;
        e = salesDetails.GetEnumerator();
        try
        {
            while (e.MoveNext())
            {
                DictionaryEntry pItem = (DictionaryEntry)e.Current;
                if ((int)pItem.Key < oldestSaleId)
                {
                    oldestSaleId = (int)pItem.Key;
                }
            }
        }
        finally
        {
            if (e is IDisposable)
                ((IDisposable)e).Dispose();
        }
        return oldestSaleId;
    }

    /// <summary>
    /// Parses PM and SA before changing anything, so a parse failure is logged and leaves every
    /// table and lastSaleId as they were.
    /// </summary>
    private void updatePumpSales(FusionMsg msg)
    {
        try
        {
            int pumpNbr = Int32.Parse(msg.GetParameter("PM"));
            int currentSaleId = Int32.Parse(msg.GetParameter("SA"));

            if (currentSaleId > this.lastSaleId) this.lastSaleId = currentSaleId;
            
            // The pump keeps only its newest sale; with SA 40 stored, an incoming SA 38 is ignored
            // here but still lands in lastSales below.
            if (this.pumpsSales.Contains(pumpNbr))
            {
                // download only relevant events
                int lastSaleId = Int32.Parse(((FusionMsg)this.pumpsSales[pumpNbr]).GetParameter("SA"));
            
                if (currentSaleId > lastSaleId)
                {
                    this.pumpsSales.Remove(pumpNbr);
                    this.pumpsSales.Add(pumpNbr, msg);
                }
            }
            else
            {
                this.pumpsSales.Add(pumpNbr, msg);
            }

            // Every sale goes into lastSales whatever its order, replacing an earlier message with
            // the same SA.
            if (this.lastSales.Contains(currentSaleId))
            {
                this.lastSales.Remove(currentSaleId);
            }
            this.lastSales.Add(currentSaleId, msg);
        }
        catch (Exception e)
        {
            c_Logger.LogInfo("Exception on cache update :" + e.Message);
        }
    }

    /// <summary>
    /// Drops the finished sale's details and clears the pump's sale entry; parse failures,
    /// including a PM outside the Int16 range, are caught and logged.
    /// </summary>
    private void removeSaleTransaction(FusionMsg msg)
    {
        try
        {
            int currentSaleId = Int32.Parse(msg.GetParameter("SA"));
            // The Int16 result is widened to int, so the boxed key matches the Int32 keys that
            // updatePumpSales uses for pumpsSales.
            int pumpNbr = Convert.ToInt16(msg.GetParameter("PM"));

            // since the sale is completed remove it from the completed sales cache
            if (salesDetails.Contains(currentSaleId))
                salesDetails.Remove(currentSaleId);

            if (this.pumpsSales.Contains(pumpNbr))
            {
                // download only relevant events
                int lastSaleId = Int32.Parse(((FusionMsg)this.pumpsSales[pumpNbr]).GetParameter("SA"));

                // The pump's entry is removed only when the incoming SA is strictly greater than
                // the stored SA; an equal or lower id leaves it in place.
                if (currentSaleId > lastSaleId)
                {
                    this.pumpsSales.Remove(pumpNbr);
                }
            }
        }
        catch (Exception e)
        {
            c_Logger.LogInfo("Exception on handling Sale transaction event :" + e.Message);
        }
    }


    /// <summary>
    /// Stores only replies whose RC is OK; anything else is logged with its full text and not
    /// cached.
    /// </summary>
    private void updateSaleDetails(FusionMsg msg)
    {
        try
        {
            if (msg.GetParameter("RC") == "OK")
            {
                int currentSaleId = Int32.Parse(msg.GetParameter("SA"));
                // Removing a repeated id first means a repeat does not count toward the cap and
                // evict another sale.
                if (this.salesDetails.Contains(currentSaleId))
                {
                    this.salesDetails.Remove(currentSaleId);
                }

                // At 100 entries the smallest sale id is evicted before the add, so the table
                // never grows past 100.
                if (salesDetails.Count >= 100)
                {
                    int remId = getOldestId(salesDetails);
                    salesDetails.Remove(remId);
                }
                this.salesDetails.Add(currentSaleId, msg);
            }
            else
            {
                c_Logger.LogInfo("Invalid SaleID received :" + msg.Serialize());
            }
        }
        catch (Exception e)
        {
            c_Logger.LogInfo("Exception on cache update :" + e.Message);
        }
    }

    /// <summary>
    /// Keeps one totalizer message per hose for each pump; parse errors here are not caught and
    /// propagate out of update.
    /// </summary>
    private void updateTotalizers(FusionMsg p_msg)
    {
        int pumpID = parser.getPumpID(p_msg);
        Hashtable aux = new Hashtable();

        // The pump's inner table is taken out and must be put back by one of the branches below.
        if (totalizers.Contains(pumpID))
        {
            aux = (Hashtable)totalizers[pumpID];
            totalizers.Remove(pumpID);
        }

        if (p_msg.getEventType().StartsWith("EVT_PUMP_TOTALIZER_UPDATE"))
        {
            // A message with an empty HO updates no hose, but the inner table is still put back.
            if (p_msg.GetParameter("HO") != string.Empty)
            {
                int hose = Int32.Parse(p_msg.GetParameter("HO"));
                if (aux.Contains(hose))
                {
                    aux.Remove(hose);
                }
                aux.Add(hose, p_msg);
            }

            totalizers.Add(pumpID, aux);
        }
        // The inner table is read again in case the update branch above has already put it back.
        if (p_msg.getEventType().StartsWith("RES_PUMP_GET_TOTALS_ID"))
        {
            if (totalizers.Contains(pumpID))
            {
                aux = (Hashtable)totalizers[pumpID];
                totalizers.Remove(pumpID);
            }

            IEnumerator f = p_msg.getParameters().Keys.GetEnumerator();

            try
            {
                while (f.MoveNext())
                {
                    String paramName = (String)f.Current;

                    if (paramName.StartsWith("H") && paramName.EndsWith("TV"))
                    {
                        // Only the single character after H is read as the hose number, so H3TV
                        // gives hose 3 with its H3TM time and H3TV volume.
                        int hoseNbr = Int32.Parse(paramName.Substring(1, 1));
                        String hoseTime = p_msg.GetParameter("H" + hoseNbr + "TM");
                        String hoseVolumeTotal = p_msg.GetParameter("H" + hoseNbr + "TV");

                        // Each hose total from the response is rebuilt as a separate per-hose
                        // message, so both kinds of message leave the inner table in the same
                        // shape.
                        FusionMsg hoseTotalizer = this.m_factory.getPumpGetTotalsEvent(pumpID, hoseNbr, hoseTime, hoseVolumeTotal);

                        if (aux.Contains(hoseNbr))
                        {
                            aux.Remove(hoseNbr);
                        }
                        aux.Add(hoseNbr, hoseTotalizer);
                    }
                }
            }
            finally
            {
                if (f is IDisposable)
                    ((IDisposable)f).Dispose();
            }

            totalizers.Add(pumpID, aux);
        }
    }

    /// <summary>
    /// Rewrites FTIps.txt in the current working directory as two lines, MASTER: and SLAVE:
    /// followed by the stored addresses; a missing key leaves nothing after the colon. Errors are
    /// logged, not thrown.
    /// </summary>
    private void updateFileFTInfo()
    {
        FileInfo info = new FileInfo("FTIps.txt");

        try
        {
           
            if (info.Exists)
            {
                // The old file is deleted first so the written file holds only the current pair.
                info.Delete();
            }

            StreamWriter file = File.CreateText("FTIps.txt");

            file.WriteLine("MASTER:" + FTIpsCache["MASTER"]);
            file.WriteLine("SLAVE:" + FTIpsCache["SLAVE"]);

            file.Close();
        }
        catch (Exception e)
        {
            c_Logger.LogInfo("Unable to write Fusion Twins IPs :" + e.Message);
        }

    }
    /// <summary>
    /// Stores only replies whose RC is OK, keyed by DID; at 100 entries the smallest delivery id is
    /// evicted before the add, and parse failures are caught and logged.
    /// </summary>
    private void updateTankDeliveries(FusionMsg p_msg)
    {
        try
        {
            if (p_msg.GetParameter("RC") == "OK")
            {
                int deliveryNbr = Int32.Parse(p_msg.GetParameter("DID"));
                
                if (this.tankDeliveries.Contains(deliveryNbr))
                {
                    this.tankDeliveries.Remove(deliveryNbr);
                }

                if (tankDeliveries.Count >= 100)
                {
                    int remId = getOldestId(tankDeliveries);
                    tankDeliveries.Remove(remId);
                }

                this.tankDeliveries.Add(deliveryNbr, p_msg);
            }
            else
            {
                c_Logger.LogInfo("Invalid Delivery ID received :" + p_msg.Serialize());
            }
        }
        catch (Exception e)
        {
            c_Logger.LogInfo("Exception on cache update :" + e.Message);
        }
    }

    #endregion

}
