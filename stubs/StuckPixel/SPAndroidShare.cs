// Stand-in for the Android share plug-in: plain, logs what would be shared.
using UnityEngine;

namespace StuckPixel
{
    public static class SPAndroidShare
    {
        // Both callers pass false for the two flags; their meaning is not known from the game.
        public static void ShareByteArray(byte[] png, string subject, string message, bool firstFlag, bool secondFlag)
        {
            int length = png == null ? 0 : png.Length;
            Debug.Log($"SPAndroidShare: share {length} bytes, subject \"{subject}\", message \"{message}\", flags {firstFlag}/{secondFlag}");
        }
    }
}
