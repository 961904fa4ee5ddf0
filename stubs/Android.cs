// Stand-in for the Android device bridge (AndroidJavaClass, AndroidJavaObject): a phone
// with no other apps installed. Object calls answer objects, counts answer zero.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public T Call<T>(string methodName, params object[] args) { return Answer<T>(); }
        public T Get<T>(string fieldName) { return Answer<T>(); }
        public T GetStatic<T>(string fieldName) { return Answer<T>(); }

        static T Answer<T>()
        {
            if (typeof(T) == typeof(string)) return (T)(object)string.Empty;
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject();
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
