// Stand-in for the Unity engine (Ping): a real ICMP ping on a background thread, sent not to the address in the code but to UNITY_PING_HOST (default 127.0.0.1); done only when a reply comes, with its time in ms (-1 until then).
using System;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        volatile bool m_Done;
        volatile int m_Time = -1;
        volatile bool m_Destroyed;

        public Ping(string address)
        {
            string host = Environment.GetEnvironmentVariable("UNITY_PING_HOST");
            if (string.IsNullOrEmpty(host)) host = "127.0.0.1";
            Task.Run(() =>
            {
                System.Net.NetworkInformation.PingReply reply = null;
                try
                {
                    using (System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping())
                        reply = p.Send(host, 2000);
                }
                catch (Exception) { }
                if (reply == null || reply.Status != System.Net.NetworkInformation.IPStatus.Success || m_Destroyed) return;
                m_Time = (int)reply.RoundtripTime;
                m_Done = true;
            });
        }

        public bool isDone { get { return m_Done; } }
        public int time { get { return m_Time; } }
        public void DestroyPing() { m_Destroyed = true; }
    }
}
