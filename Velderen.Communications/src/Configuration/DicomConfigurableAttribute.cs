/*
 * Marks a class with a display name, at most once per class and not inherited by subclasses.
 */
using System;


namespace Velderen.Communications.Configuration
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class DicomConfigurableAttribute : Attribute
    {
        /// <summary>
        /// The constructor always overwrites this initial value.
        /// </summary>
        public readonly string DisplayName = "...";

        public DicomConfigurableAttribute(string displayName)
        {
            DisplayName = displayName;
        }
    }
}
