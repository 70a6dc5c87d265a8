// Stand-in for the forecourt controller, a device we cannot have here. It listens on TCP, reads the
// library's messages framed as FusionMsg.Serialize writes them, prints each one on a line, and
// answers from a data file: one reply a line, "REQUEST_EVENT[|KEY=VALUE...] > REPLY_EVENT|KEY=VALUE|...".
// Usage: ForecourtController <data file> [address, default 127.0.0.1] [port, default FusionSettings.port]
using System.Net;
using System.Net.Sockets;
using System.Text;

class ForecourtController
{
    class Rule
    {
        public string m_strRequestEvent;
        public Dictionary<string, string> m_requestParameters = new Dictionary<string, string>();
        public string m_strReplyEvent;
        public List<KeyValuePair<string, string>> m_replyParameters = new List<KeyValuePair<string, string>>();
    }

    static List<Rule> m_rules = new List<Rule>();

    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: ForecourtController <data file> [address] [port]");
            return 2;
        }
        LoadRules(args[0]);
        IPAddress address = IPAddress.Parse(args.Length > 1 ? args[1] : "127.0.0.1");
        int port = args.Length > 2 ? int.Parse(args[2]) : FusionSettings.port;

        TcpListener listener = new TcpListener(address, port);
        listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        listener.Start();
        Console.WriteLine("Listening on " + address + ":" + port);

        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            Thread clientThread = new Thread(() => Serve(client));
            clientThread.IsBackground = true;
            clientThread.Start();
        }
    }

    static void LoadRules(string p_strFile)
    {
        foreach (string rawLine in File.ReadAllLines(p_strFile))
        {
            string line = rawLine.Trim();
            if (line == string.Empty || line.StartsWith("#"))
            {
                continue;
            }
            int separator = line.IndexOf(" > ");
            Rule rule = new Rule();
            string[] request = line.Substring(0, separator).Trim().Split('|');
            rule.m_strRequestEvent = request[0];
            for (int i = 1; i < request.Length; i++)
            {
                int equals = request[i].IndexOf('=');
                rule.m_requestParameters[request[i].Substring(0, equals)] = request[i].Substring(equals + 1);
            }
            string[] reply = line.Substring(separator + 3).Trim().Split('|');
            rule.m_strReplyEvent = reply[0];
            for (int i = 1; i < reply.Length; i++)
            {
                if (reply[i] == string.Empty)
                {
                    continue;
                }
                int equals = reply[i].IndexOf('=');
                rule.m_replyParameters.Add(new KeyValuePair<string, string>(reply[i].Substring(0, equals), reply[i].Substring(equals + 1)));
            }
            m_rules.Add(rule);
        }
    }

    static void Serve(TcpClient client)
    {
        NetworkStream stream = client.GetStream();
        try
        {
            while (true)
            {
                // The header is 8 characters, the first 5 the length of what follows it.
                byte[] header = ReadExactly(stream, 8);
                if (header == null)
                {
                    break;
                }
                string strHeader = Encoding.ASCII.GetString(header);
                byte[] body = ReadExactly(stream, int.Parse(strHeader.Substring(0, 5)));
                if (body == null)
                {
                    break;
                }
                string message = strHeader + Encoding.ASCII.GetString(body);
                Console.WriteLine(message);

                FusionMsg request = new FusionMsg(message);
                foreach (Rule rule in m_rules)
                {
                    if (Matches(rule, request))
                    {
                        byte[] data = Encoding.ASCII.GetBytes(BuildReply(rule).Serialize());
                        stream.Write(data, 0, data.Length);
                    }
                }
            }
        }
        catch (IOException)
        {
        }
        client.Close();
    }

    /// <summary>
    /// The event must be the same, except that a request for id 000 takes every id; each
    /// KEY=VALUE the line lists must be in the request.
    /// </summary>
    static bool Matches(Rule rule, FusionMsg request)
    {
        string evType = request.getEventType();
        bool sameEvent = rule.m_strRequestEvent == evType;
        if (!sameEvent && evType.EndsWith("_000") && rule.m_strRequestEvent.Length == evType.Length)
        {
            string prefix = evType.Substring(0, evType.Length - 3);
            sameEvent = rule.m_strRequestEvent.StartsWith(prefix) && int.TryParse(rule.m_strRequestEvent.Substring(prefix.Length), out _);
        }
        if (!sameEvent)
        {
            return false;
        }
        foreach (KeyValuePair<string, string> parameter in rule.m_requestParameters)
        {
            if (request.GetParameter(parameter.Key) != parameter.Value)
            {
                return false;
            }
        }
        return true;
    }

    static FusionMsg BuildReply(Rule rule)
    {
        FusionMsg reply = new FusionMsg();
        reply.setEventType(rule.m_strReplyEvent);
        foreach (KeyValuePair<string, string> parameter in rule.m_replyParameters)
        {
            reply.addParameter(parameter.Key, parameter.Value);
        }
        return reply;
    }

    static byte[] ReadExactly(NetworkStream stream, int count)
    {
        byte[] retVal = new byte[count];
        int read = 0;
        while (read < count)
        {
            int n = stream.Read(retVal, read, count - read);
            if (n == 0)
            {
                return null;
            }
            read = read + n;
        }
        return retVal;
    }
}
