using System;

namespace FRAKONET_Tools
{
    /// <summary>
    /// A text that describes an enum member (a status or a category).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class InformationAttribute : Attribute
    {
        public string Information { get; private set; }

        public InformationAttribute(string Information)
        {
            this.Information = Information;
        }
    }
}
