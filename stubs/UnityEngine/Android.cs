// Stand-in for UnityEngine's Android JNI bridge: plain stand-in answering as a device without the feature would
// (zero handles and values, null objects); only the default Locale answers, with the language PLAYER_DEVICE_LANGUAGE
// names.
using System;

namespace UnityEngine
{
    public class AndroidJNI
    {
        public static IntPtr FindClass(string name)
        {
            return IntPtr.Zero;
        }

        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig)
        {
            return IntPtr.Zero;
        }

        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID)
        {
            return 0;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        const string LOCALE = "java.util.Locale";

        readonly string m_className;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_className = className;
        }

        static string DeviceLanguage
        {
            get { return Environment.GetEnvironmentVariable("PLAYER_DEVICE_LANGUAGE"); }
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            if (m_className == LOCALE && methodName == "getLanguage" && DeviceLanguage is ReturnType language)
            {
                return language;
            }
            return default(ReturnType);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            // Gives a Locale only when PLAYER_DEVICE_LANGUAGE is set and null otherwise, whereas
            // java.util.Locale.getDefault never returns null.
            if (m_className == LOCALE && methodName == "getDefault" && !string.IsNullOrEmpty(DeviceLanguage) && new AndroidJavaObject(LOCALE) is ReturnType locale)
            {
                return locale;
            }
            return default(ReturnType);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return default(FieldType);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
