// Stand-in for Unity's AndroidJavaObject/AndroidJavaClass: this is not an Android device, so calls answer from this machine where that makes sense (java.util.Locale), else with the default value.
using System;
using System.Globalization;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string className;
        private readonly CultureInfo locale;
        private readonly object[] ctorArgs;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = (className ?? string.Empty).Replace('/', '.');
            ctorArgs = args;
        }

        private AndroidJavaObject(string className, CultureInfo locale) : this(className)
        {
            this.locale = locale;
        }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "CheckAndResolve" && ctorArgs != null && ctorArgs.Length >= 2)
            {
                GameObject target = GameObject.Find((string)ctorArgs[0]);
                if (target != null) target.SendMessage((string)ctorArgs[1], "2");
            }
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            if (locale != null && typeof(ReturnType) == typeof(string))
            {
                // java.util.Locale: "en_US" style names from the culture's "en-US".
                string[] parts = locale.Name.Split('-');
                string answer = methodName == "toString" ? locale.Name.Replace('-', '_')
                    : methodName == "getLanguage" ? parts[0]
                    : methodName == "getCountry" ? (parts.Length > 1 ? parts[parts.Length - 1] : string.Empty)
                    : null;
                return (ReturnType)(object)answer;
            }
            return default(ReturnType);
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            if (className == "java.util.Locale" && methodName == "getDefault" && typeof(ReturnType) == typeof(AndroidJavaObject))
            {
                return (ReturnType)(object)new AndroidJavaObject("java.util.Locale", CultureInfo.CurrentCulture);
            }
            return default(ReturnType);
        }

        /// <summary>
        /// Gives the type's default value whatever the field is named, where Unity's reads that
        /// field from the Java object.
        /// </summary>
        public FieldType Get<FieldType>(string fieldName) => default(FieldType);

        public FieldType GetStatic<FieldType>(string fieldName) => default(FieldType);

        /// <summary>
        /// Does nothing here, where Unity's releases the reference to the Java object.
        /// </summary>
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
