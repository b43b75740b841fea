// Stand-in for the Unity engine's WWW (its URL escaping: form encoding) and Mono's AOT.MonoPInvokeCallbackAttribute (a plain marker).
namespace UnityEngine
{
    public class WWW
    {
        public static string EscapeURL(string s) { return EscapeURL(s, System.Text.Encoding.UTF8); }

        // Form encoding: spaces become '+', other reserved bytes %xx (lower-case hex).
        public static string EscapeURL(string s, System.Text.Encoding e)
        {
            if (s == null)
                return null;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
                    sb.Append(c);
                else if (c == ' ')
                    sb.Append('+');
                else
                    sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}

namespace AOT
{
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : System.Attribute
    {
        public MonoPInvokeCallbackAttribute(System.Type type) { }
    }
}
