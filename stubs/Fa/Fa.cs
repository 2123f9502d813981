// Stand-in for the Persian text-shaping plug-in: plain, returns the text unchanged (no shaping data).
namespace System.Collections
{
    public static class Fa
    {
        public static string faConvert(this string input)
        {
            return input;
        }
    }
}
