using System;
using System.Reflection;

namespace FRAKONET_Tools
{
    /// <summary>
    /// Base of settings objects that copy the values of another object of their kind: every public
    /// property that can be read and written.
    /// </summary>
    [Serializable]
    public abstract class CopyableObject
    {
        public virtual void CopyFrom(CopyableObject Source)
        {
            foreach (PropertyInfo p in Source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                    p.SetValue(this, p.GetValue(Source, null), null);
        }
    }
}
