// Stand-in for the Unity engine (Ping): a real ICMP ping on a background thread, sent not to the address in the code but to UNITY_PING_HOST (default 127.0.0.1); done only when a reply comes.
using System;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        volatile bool m_Done;
        volatile bool m_Destroyed;

        public Ping(string address)
        {
            string host = Environment.GetEnvironmentVariable("UNITY_PING_HOST");
            if (string.IsNullOrEmpty(host)) host = "127.0.0.1";
            Task.Run(() =>
            {
                bool replied = false;
                try
                {
                    using (System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping())
                        replied = p.Send(host, 2000).Status == System.Net.NetworkInformation.IPStatus.Success;
                }
                catch (Exception) { }
                if (replied && !m_Destroyed) m_Done = true;
            });
        }

        public bool isDone { get { return m_Done; } }
        public void DestroyPing() { m_Destroyed = true; }
    }
}
