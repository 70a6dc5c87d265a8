/*
 * Keeps one TCP connection to the controller for the whole process, owned by a background thread.
 * getInstance, under a mutex, creates the single instance, whose thread runs mainLoop. That loop
 * connects, requests the configuration and drains replies into the cache, then keeps reading
 * messages, handles MASTER/SLAVE switching and sends an echo after 60 seconds without a write. A
 * caller's sendReceive writes a request and polls the cache, which only the background thread
 * fills with received messages. All state is static and shared between caller threads and that
 * thread, and m_sendLock serializes writes to the socket.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Data;
using System.Net;
using System.IO;

internal class FusionThread
{
    /// <summary>
    /// The single shared instance. disconnect sets it to null, so the next getInstance builds a new
    /// one.
    /// </summary>
    private static FusionThread m_pInstance;
    /// <summary>
    /// Set by disconnect and polled by mainLoop, which closes the socket and ends once it sees
    /// true. Only createInstance sets it back to false.
    /// </summary>
    private static bool m_bStopFlag;
    /// <summary>
    /// The one socket for reads and writes. connect, changeMaster and getIpsFromFile replace it. A
    /// failed send closes it, which makes isConnected false, so mainLoop reconnects on its next
    /// pass.
    /// </summary>
    private static TcpClient m_client;
    /// <summary>
    /// Held for the whole of getInstance, including the wait for a connection, so concurrent
    /// callers queue behind one another.
    /// </summary>
    static Mutex mutex = new Mutex();
    private static object m_sendLock = new object();
    private static Thread m_sendingThread;
    private static TcpClient m_clientSlave;
    private static string m_strServer;
    private static int m_iPort;
    /// <summary>
    /// Counts consecutive MASTER-mode passes that have a ping outstanding and no LastConfig reply
    /// cached; 15 in a row switch to the slave.
    /// </summary>
    private static int m_FTErrorCount;

    private static Log c_Logger;

    /// <summary>
    /// Unix seconds of the last successful write; once 60 seconds have passed, mainLoop sends an
    /// echo.
    /// </summary>
    private static int m_lastMsgTime;
    /// <summary>
    /// Unix seconds of the last message received. 0 means none yet, which updateCache treats as
    /// starting its window now.
    /// </summary>
    private static int m_lastMsgReceivedTime;
    /// <summary>
    /// Set by each connect and master reconnect attempt, so reconnectToMaster tries at most once
    /// every 60 seconds.
    /// </summary>
    private static int m_lastConnectionAttempt;
    private static Queue inBox;
    private static FusionMsgFactory m_factory;

    /// <summary>
    /// Replies keyed by request. receiveFromFusion writes it, while sendReceive and the twin checks
    /// read it. mainLoop clears it before each reconnect, so no reply from an old connection is
    /// served.
    /// </summary>
    private static CacheHandler cache;

    private static bool m_bChangeIp;

    private static bool msgSentToMaster;
    /// <summary>
    /// Milliseconds, used as the pause between cache polls in sendReceive and as the total wait in
    /// waitForConnection. Each new instance resets it to 1000.
    /// </summary>
    private static int m_iTimeout;

    public static FusionThread getInstance(string p_strFusionIP, int p_iPort)
    {
        mutex.WaitOne();

        // Only a new address other than the current one, while connected and not in SLAVE mode,
        // tears the old instance down; an empty address never does.
        if (checkIpChanged(p_strFusionIP))
        {
            m_pInstance.disconnect();
            m_pInstance = null;
        }
        if (m_pInstance == null)
        {
            // The new thread connects at once, so it must find this address, not the last one.
            m_strServer = p_strFusionIP;
            m_iPort = p_iPort;
            createInstance();
        }
        // Returns after about m_iTimeout ms at most, even if the background thread has not
        // connected yet; callers see that through isConnected.
        if (isConnected() == false)
        {
            waitForConnection(p_strFusionIP, p_iPort);
        }
        mutex.ReleaseMutex();
        return m_pInstance;    
    }


    /// <summary>
    /// Connected reflects the socket's state as of its last read or write, so a dropped peer only
    /// shows after an I/O call fails.
    /// </summary>
    public static bool isConnected()
    {
        if (m_client == null)
        {
            c_Logger.LogInfo("FusionConnection::FusionConnect TcpClient is null");
            return false;
        }
        if (m_client.Client == null)
        {
            c_Logger.LogInfo("FusionConnection::FusionConnect TcpClient->Client  is null");
            return false;
        }
        return m_client.Connected;
    }

    /// <summary>
    /// Only sets the stop flag and drops the instance. The thread closes the socket itself when
    /// mainLoop next checks the flag, and nothing here waits for that.
    /// </summary>
    public bool disconnect()
    {
        c_Logger.LogInfo("Stopping thread...");
        m_bStopFlag = true;
        m_pInstance = null;
        return true;
    }

    /// <summary>
    /// Answers from the cache when it already holds a reply. Otherwise it sends once and re-checks
    /// the cache after each of up to five pauses of m_iTimeout ms, waiting for the background
    /// thread to store the reply. With 1000 ms that is about 5 s before null; with a timeout of 0
    /// the five checks run back to back.
    /// </summary>
    public FusionMsg sendReceive(FusionMsg msg)
    {
        c_Logger.LogInfo("** Need to answer to POS : " + msg.getEventType());
        if (!isConnected())
        {
            return null;
        }
        FusionMsg response = cache.get(msg);

        var attempts = 0;

        if (response == null)
        {
            c_Logger.LogInfo("Will request to Fusion: " + msg.getEventType());

            send(msg);
            do
            {
                if (attempts >= 5)
                {
                    break;
                }
                Thread.Sleep(m_iTimeout);
                c_Logger.LogInfo("Will query again on Cache: " + msg.Serialize());

                response = cache.get(msg);
                attempts += 1;
            } while (response == null);

            if (response == null)
            {
                c_Logger.LogInfo("** Cache hit : request timeout - null response");
                return null;
            }
        }

        c_Logger.LogInfo("** Cache hit : " + response.Serialize());
        return response;
    }


    /// <summary>
    /// The write timeout is changed only inside the lock and put back after a successful write, so
    /// other writers keep the usual timeout. Any failure closes the client, so mainLoop reconnects,
    /// and the method returns false.
    /// </summary>
    public bool send(FusionMsg msg, int timeout)
    {
        byte[] data = null;

        try
        {

            data = System.Text.Encoding.ASCII.GetBytes(msg.Serialize());
            c_Logger.LogInfo("To Fusion with timeout: " + msg.Serialize());
            // One write at a time: the background thread and the callers share the stream.
            lock (m_sendLock)
            {
                var oldTimeout = m_client.GetStream().WriteTimeout;
                m_client.GetStream().WriteTimeout = timeout;
                m_client.GetStream().Write(data, 0, data.Length);
                m_client.GetStream().WriteTimeout = oldTimeout;
            }
            m_lastMsgTime = getTime();
            return true;
        }
        catch (Exception e)
        {
            c_Logger.LogInfo("Exception on send message to Fusion (timeout) : " + msg.Serialize());
            m_client.Close();
        }
        return false;
    }

    /// <summary>
    /// Also used by the background thread to answer incoming messages. A failure closes the client
    /// as in the timed overload, but the caller is not told.
    /// </summary>
    public void send(FusionMsg msg)
    {
        byte[] data = null;

        try
        {
            data = System.Text.Encoding.ASCII.GetBytes(msg.Serialize());
            c_Logger.LogInfo("To Fusion : " + msg.Serialize());
            lock (m_sendLock)
            {
                m_client.GetStream().Write(data, 0, data.Length);
            }
            m_lastMsgTime = getTime();
        }
        catch (Exception e)
        {
            c_Logger.LogInfo("Exception on send message to Fusion : " + msg.Serialize());
            c_Logger.LogInfo("Detail : " + e.Message);
            m_client.Close();
        }
    }

    public int getTimeout()
    {
        return m_iTimeout;
    }

    public void setTimeout(int timeout)
    {
        m_iTimeout = timeout;
    }

    /// <summary>
    /// Logger, socket, cache, queue and factory are static, so each new instance starts them afresh
    /// and the previous cache is discarded.
    /// </summary>
    private FusionThread()
    {
        c_Logger = Log.getInstance();
        m_client = new TcpClient();
        cache = new CacheHandler();
        inBox = new Queue();
        m_factory = new FusionMsgFactory();
    }

    /// <summary>
    /// The timeout is reset to 1000 ms on every new instance, so a value set earlier through
    /// setTimeout does not carry over; nothing is received yet, so the first connect drains the
    /// controller's replies as on the first start. The loop of the instance before, already told
    /// to stop, ends before the stop flag is reset for the new one.
    /// </summary>
    private static void createInstance()
    {
        if (m_sendingThread != null)
        {
            // Joining before the new instance is built makes the old loop's final m_client.Close()
            // hit the old socket, not the one the constructor creates.
            m_sendingThread.Join();
        }
        m_iTimeout = 1000;
        m_lastMsgReceivedTime = 0;

        m_pInstance = new FusionThread();
        m_bStopFlag = false;
        m_sendingThread = new Thread(m_pInstance.mainLoop);
        m_sendingThread.Name = "FusionThread";
        m_sendingThread.Start();

        c_Logger.LogInfo("**** Fusion Class ****");
        c_Logger.LogInfo("Creating thread...");
        c_Logger.LogInfo("Thread created");
    }

    /// <summary>
    /// Checks three times, sleeping a third of m_iTimeout before each check; with 1000 ms the
    /// checks fall at about 333, 666 and 1000 ms. It only waits, leaving the connecting to mainLoop
    /// or connect. On success it restarts the echo timer.
    /// </summary>
    private static void waitForConnection(string p_strFusionIP, int p_iPort)
    {
        m_strServer = p_strFusionIP;
        m_iPort = p_iPort;

        var attempts = 3;
        c_Logger.LogInfo("Timeout configured to " + m_iTimeout + " ms");
        var step = m_iTimeout/3;
        do
        {
            Thread.Sleep(step);
            if(isConnected())
            {
                break;
            }
            attempts = attempts - 1;
            c_Logger.LogInfo("Attempts left: " + attempts);
        } while (attempts > 0);

        if (attempts <= 0)
        {
            return;
        }

        m_lastMsgTime = getTime();

        c_Logger.LogInfo("Fusion Thread Instance created: " + m_strServer + " : " + m_iPort);

    }

    /// <summary>
    /// Reads every message already waiting. Each has an 8-byte ASCII header whose first five
    /// characters give the body length in decimal, so a header starting "00042" is followed by 42
    /// body bytes. Header and body together are parsed into a FusionMsg; the cache stores it and
    /// may return a reply, which is written at once. An exception is logged and ends this pass
    /// without closing the socket.
    /// </summary>
    private void receiveFromFusion()
    {
        byte[] data_ = null;
        int i_msgLenght;
        int i_bytesRead;
        int blocks;
        string s_msg = null;
        string msgReceived = null;
        FusionMsg msg;
        FusionMsg response;

        response = null;
        msg = null;
        try
        {
            while (m_client.GetStream().DataAvailable)
            {
                data_ = new Byte[8];
                Array.Clear(data_, 0, 8);

                // A header split across reads is waited for whole; a header that is not numeric
                // throws, ends the loop and drops the rest of the stream for this pass.
                m_client.GetStream().ReadExactly(data_, 0, data_.Length);
                if (data_ != null && data_.Length >= 8)
                {
                    s_msg = System.Text.Encoding.ASCII.GetString(data_, 0, 8);

                    i_msgLenght = int.Parse(s_msg.Substring(0,5));
                    data_ = new Byte[i_msgLenght];
                    Array.Clear(data_, 0, i_msgLenght);

                    i_bytesRead = 0;
                    blocks = 0;
                    // The body is read in at most five calls, with 50 ms pauses after short reads;
                    // the message is then built from the buffer as it stands.
                    while (blocks < 5 && i_bytesRead < i_msgLenght)
                    {
                        i_bytesRead = i_bytesRead + m_client.GetStream().Read(data_, i_bytesRead, i_msgLenght - i_bytesRead);
                        if (i_bytesRead < i_msgLenght)
                        {
                            Thread.Sleep(50);
                        }
                        blocks = blocks + 1;
                    }

                    msgReceived = System.Text.Encoding.ASCII.GetString(data_, 0, i_msgLenght);
                    s_msg = s_msg + msgReceived;
                    c_Logger.LogInfo("Received in " + blocks + " blocks : " + s_msg);

                    msg = new FusionMsg(s_msg);
                    response = null;
                    if (msg != null)
                    {
                        response = cache.update(msg);
                        if (response != null)
                        {
                            send(response);
                        }
                        // Each received message keeps updateCache's 3-second window open.
                        m_lastMsgReceivedTime = getTime();
                    }
                }
            }
        }
        catch (Exception e)
        {
            c_Logger.LogInfo("Error on get data from Fusion : " + e.Message);
        }
    }

    /// <summary>
    /// Whole seconds since the Unix epoch, as int. The echo, ping, drain and reconnect timers all
    /// compare these values, so they are only accurate to a second.
    /// </summary>
    private static int getTime()
    {
        DateTime BaseTime = new DateTime(1970, 1, 1, 0, 0, 0);
        TimeSpan timeSinceBase = DateTime.UtcNow - BaseTime;
        return (int)timeSinceBase.TotalSeconds;

    }

    private bool needEcho()
    {
        return (getTime() > (m_lastMsgTime + 60));
    }

    private static bool checkIpChanged(string newIp)
    {
        // m_strServer is tested first because it is null until the first getInstance. The short
        // circuit then keeps cache and the logger, also still null, from being touched.
        if((m_strServer != null) &&
            (newIp != m_strServer) &&
            (newIp != "") &&
            (cache.getFTMode() != "SLAVE") && 
            (m_pInstance != null) &&
            isConnected())
        {
            return true;
        }
        return false;
    }

    private bool connect()
    {
        IPEndPoint serverEndPoint = null;

        m_lastConnectionAttempt = getTime();

        c_Logger.LogInfo("FusionConnection::FusionConnect trying ...[" + m_strServer + "]  [" + m_iPort + "]");
        try
        {
            // IPAddress.Parse accepts only a literal address; a host name throws, is logged, and
            // gives false like a refused connect.
            serverEndPoint = new IPEndPoint(IPAddress.Parse(m_strServer), m_iPort);
            // A client closed by a failed send cannot connect again, so each attempt takes a new one.
            m_client.Close();
            m_client = new TcpClient();
            m_client.Connect(serverEndPoint);
            c_Logger.LogInfo("FusionConnection::FusionConnect" + "[" + m_strServer + "] Connected !");
            return m_client.Connected;
        }
        catch (Exception e)
        {
            c_Logger.LogInfo("FusionConnection::FusionConnect::Exception" + "[" + e.GetType().ToString() + ": " + e.Message + "]");
        }
        return false;
    }

    private void getFCRTConfig()
    {
        c_Logger.LogInfo("...Getting Forecout Configuration...");
        send(m_factory.getGeneralFCRTConfig());
    }

    /// <summary>
    /// True while a message arrived within the last 3 seconds. On a new instance the window starts
    /// now, so after a connect at second 100 the drain runs until about second 103 unless more
    /// messages arrive. On a later reconnect the old last-message time is kept, so the drain is
    /// skipped if that was 3 or more seconds ago.
    /// </summary>
    private bool updateCache()
    {
        if (m_lastMsgReceivedTime == 0)
        {
            m_lastMsgReceivedTime = getTime();
        }

        return (getTime() - m_lastMsgReceivedTime < 3);
    }

    private bool unsubscribe()
    {
        c_Logger.LogInfo("Unsubscribing events...");
        send(m_factory.getUnsubscribePumpGetLastSale("*"));
        return true;
    }
    /// <summary>
    /// While disconnected, each pass clears the queue and cache, connects, requests the
    /// configuration, drains replies and updates the twin info for the address in use. A failed
    /// connect falls back to FTIps.txt. While connected, each pass runs the twin checks, reads
    /// messages and sends an echo after 60 seconds without a write.
    /// </summary>
    private void mainLoop()
    {
        if (!m_bStopFlag)
        {
            do
            {
                if (!isConnected())
                {
                    inBox.Clear();
                    cache.Clear();
                    if (connect())
                    {
                        getFCRTConfig();
                        if (updateCache())
                        {
                            do
                            {
                                receiveFromFusion();
                            } while (updateCache());
                        }
                        // Runs after the drain, so the cache already holds whatever replies
                        // arrived during it.
                        cache.updateFTInfo(m_strServer);
                        m_FTErrorCount = 0;
                    }
                    else
                    {
                        // This can end the loop, because getIpsFromFile calls disconnect when no
                        // slave address connects.
                        getIpsFromFile();
                    }
                    Thread.Sleep(200);
                    
                }
                else
                {
                    FusionTwinsLoop();
                    receiveFromFusion();                  
                    if (getTime() > (m_lastMsgTime + 60))
                    {
                        send(m_factory.getEcho());
                    }
                }

                if (!m_bStopFlag)
                {
                    Thread.Sleep(50);
                }
            } while (!m_bStopFlag);
        }
        m_client.Close();
        c_Logger.LogInfo("Thread Main loop finished");
    }

    /// <summary>
    /// Runs on each connected pass in MASTER mode, right after pingMaster. A cached LastConfig
    /// reply resets the miss count and clears the outstanding ping.
    /// </summary>
    private void checkMasterAlive()
    {
        if(cache.getFTMode().Equals("MASTER") && msgSentToMaster)
        {
            if(cache.get(m_factory.getLastConfig()) == null)
            {
                m_FTErrorCount++;
            }
            else
            {
                m_FTErrorCount = 0;
                msgSentToMaster = false;
            }

            if(m_FTErrorCount >= 15)
            {
                changeMaster();
            }
        }
    }

    /// <summary>
    /// Points m_strServer at the other controller and swaps in an unconnected client. isConnected
    /// then turns false, and the next mainLoop pass reconnects to the new address. Any mode other
    /// than MASTER or SLAVE changes nothing.
    /// </summary>
    private void changeMaster()
    {
        if (cache.getFTMode().Equals("MASTER"))
        {
            c_Logger.LogInfo("FusionTwins Mode: Will try to connect to slave IP...");
            m_strServer = cache.getSlaveIp();
            m_client.Close();
            m_client = new TcpClient();
            msgSentToMaster = false;
            m_FTErrorCount = 0;
            cache.updateFTMode("SLAVE");
        }
        else if (cache.getFTMode().Equals("SLAVE"))
        {
            c_Logger.LogInfo("FusionTwins Mode: Will try to connect to master IP...");
            m_strServer = cache.getMasterIp();
            m_client.Close();
            m_client = new TcpClient();
            cache.updateFTMode("MASTER");
        }
    }

    private void pingMaster()
    {
        // Once 30 seconds pass with nothing received, the request is sent on every pass until a
        // message arrives and moves m_lastMsgReceivedTime.
        if (cache.getFTMode().Equals("MASTER") &&
                getTime() >= (m_lastMsgReceivedTime + 30))
        {
            send(m_factory.getLastConfig());
            msgSentToMaster = true;
        }
    }

    private void FusionTwinsLoop()
    {
        // Does nothing in an empty or STANDALONE mode. Otherwise it requests the configuration
        // again when none is cached after 30 seconds of silence, then runs the MASTER or SLAVE
        // check.
        if(!string.IsNullOrEmpty(cache.getFTMode()) && !cache.getFTMode().Equals("STANDALONE"))
        {
            if(cache.get(m_factory.getGeneralFCRTConfig()) == null &&
                getTime() > (m_lastMsgReceivedTime + 30))
            {
                getFCRTConfig();
            }

            if (cache.getFTMode().Equals("MASTER"))
            {
                pingMaster();
                checkMasterAlive();
            }
            else if(cache.getFTMode().Equals("SLAVE"))
            {
                reconnectToMaster();
            }
        }
    }

    /// <summary>
    /// In SLAVE mode, at most once per 60 seconds, it opens a separate test connection to the
    /// master. If that succeeds, changeMaster drops the slave connection and mainLoop reconnects to
    /// the master. The test socket is closed either way.
    /// </summary>
    private void reconnectToMaster()
    {
        IPEndPoint serverEndPoint;
        TcpClient masterClient;

        masterClient = null;
        if (getTime() >= m_lastConnectionAttempt + 60)
        {

            c_Logger.LogInfo("FusionTwins Mode: Trying to reconnect to Master...[" + cache.getMasterIp() + "]  [" + m_iPort + "]");
            try
            {
                serverEndPoint = new IPEndPoint(IPAddress.Parse(cache.getMasterIp()), m_iPort);
                masterClient = new TcpClient();
                masterClient.Connect(serverEndPoint);
                c_Logger.LogInfo("FusionTwins Mode: Master" + "[" + cache.getMasterIp() + "] is alive !");
                changeMaster();
            }
            catch (Exception e)
            {
                c_Logger.LogInfo("FusionTwins Mode: Master" + "[" + cache.getMasterIp() + "] still down! Exception:" + e.Message);
            }
            if (masterClient != null)
            {
                masterClient.Close();
            }

            m_lastConnectionAttempt = getTime();
        }
    }

    /// <summary>
    /// Reads FTIps.txt from the working directory. Each line whose part before the first ':' is
    /// SLAVE sets the server to the part after it, so the last such line wins and anything after a
    /// second ':' is dropped. The method then reconnects, waits, and marks SLAVE mode whether or
    /// not that worked. With no file, a failed connect or any exception, disconnect stops the
    /// background loop, and the next getInstance starts a new one.
    /// </summary>
    private void getIpsFromFile()
    {
        string msg = null;
        StreamReader rd = null;

        FileInfo file = new FileInfo("FTIps.txt");

        try
        {
            if (file.Exists)
            {
                rd = new StreamReader("FTIps.txt");

                while ((msg = rd.ReadLine()) != null)
                {
                    if(msg.Split(':')[0] == "SLAVE")
                    {
                        m_strServer = msg.Split(':')[1];
                    }
                }

                c_Logger.LogInfo("FusionTwins Mode: Slave Ip retrieved from file");
                m_client.Close();
                m_client = new TcpClient();

                connect();
                waitForConnection(m_strServer, m_iPort);
                if(!isConnected())
                {
                    disconnect();
                }
                cache.updateFTMode("SLAVE");
                return;
            }
        }
        catch (Exception e)
        {
            c_Logger.LogInfo("FusionTwins Mode: Unable to connect: " + e.Message);
        }
        finally
        {
            if (rd != null)
            {
                rd.Close();
            }
        }
        disconnect();
    }
}
