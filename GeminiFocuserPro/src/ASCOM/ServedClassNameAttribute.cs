using System;

namespace ASCOM
{
    /// <summary>
    /// Marks a driver class with the name that is shown for it to the user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServedClassNameAttribute : Attribute
    {
        public ServedClassNameAttribute(string servedClassName)
        {
            DisplayName = servedClassName;
        }

        public string DisplayName { get; private set; }
    }
}
