// Stand-in for the Unity engine (Ping): a real ICMP ping on a background thread, sent not to the address in the code but to UNITY_PING_HOST (default 127.0.0.1); done only when a reply comes.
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
            this.ip = address;
            string host = Environment.GetEnvironmentVariable("UNITY_PING_HOST");
            if (string.IsNullOrEmpty(host)) host = "127.0.0.1";
            Task.Run(() =>
            {
                int time = -1;
                try
                {
                    using (System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping())
                    {
                        System.Net.NetworkInformation.PingReply reply = p.Send(host, 2000);
                        if (reply.Status == System.Net.NetworkInformation.IPStatus.Success) time = (int)reply.RoundtripTime;
                    }
                }
                catch (Exception) { time = -1; }
                if (m_Destroyed || time < 0) return;
                m_Time = time;
                m_Done = true;
            });
        }

        /// The address the code asked for (the ping itself goes to UNITY_PING_HOST).
        public string ip { get; private set; }
        public bool isDone { get { return m_Done; } }
        /// Round trip in milliseconds once a reply came; -1 until then.
        public int time { get { return m_Done ? m_Time : -1; } }
        public void DestroyPing() { m_Destroyed = true; }
    }
}
