// Stand-in for Unity's editor attributes (Header, Tooltip, Range, AddComponentMenu, ExecuteInEditMode), UnityException and
// the Android bridge (AndroidJavaClass/AndroidJavaObject: there is no Android here, so calls do nothing and return defaults).
using System;

namespace UnityEngine
{
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName, int order = 0) { componentMenu = menuName; componentOrder = order; }
        public string componentMenu { get; }
        public int componentOrder { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        /// <summary>
        /// The class name and arguments are ignored and no Java object exists; Unity's constructor
        /// creates one through JNI.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { }

        // A Java object asked for comes back as a blank one; any other value is the type's default.
        public FieldType GetStatic<FieldType>(string fieldName) => Blank<FieldType>(fieldName);
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => Blank<ReturnType>(methodName);
        public void Call(string methodName, params object[] args) { }
        public void Dispose() { }

        private static T Blank<T>(string name) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name) : default(T);
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
