/*
 * Passes the given string unchanged to Logs.Log.
 */
using HotFix_Project.Util;

namespace HotFix_Project.Src.Subject3.Test
{
    public class NullTest
    {
        public void TTT(string s)
        {
            Logs.Log(s);
        }
    }
}
