/// <summary>
/// Wraps the process-wide FusionThread for one server address, with the port from FusionSettings,
/// and forwards each call to it; sendWithTimeout caps the write at 500 ms. Objects share that
/// instance unless a new address replaces it, so setTimeout or Disconnect through one affects all
/// the others.
/// </summary>
class FusionConnection
{
    private FusionThread m_oClient;

    public FusionConnection(string p_strServer)
    {
        m_oClient = FusionThread.getInstance(p_strServer, FusionSettings.port);
    }

    public FusionMsg FusionSendReceive(FusionMsg p_strMessage)
    {
        return m_oClient.sendReceive(p_strMessage);
    }

    public void send(FusionMsg msg)
    {
        m_oClient.send(msg);
    }

    public bool sendWithTimeout(FusionMsg message)
    {
        return m_oClient.send(message, 500);
    }

    public bool isConnected()
    {
        if (m_oClient == null)
        {
            return false;
        }
        return FusionThread.isConnected();
    }

    /// <summary>
    /// Does nothing when the connection never reached the controller (m_oClient is null).
    /// </summary>
    public void Disconnect()
    {
        if (m_oClient != null)
        {
            m_oClient.setTimeout(0);
            m_oClient.disconnect();
        }

    }

    public int getTimeout()
    {
        return m_oClient.getTimeout();
    }

    public void setTimeout(int timeout)
    {
        m_oClient.setTimeout(timeout);
    }
}
