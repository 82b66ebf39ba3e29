// Stand-in for the UnityInjector plugin loader: the PluginBase class that plugins derive from
// (a MonoBehaviour named by its PluginName attribute) and the plugin attributes.
using System;
using UnityEngine;

namespace UnityInjector
{
    public class PluginBase : MonoBehaviour
    {
        public string Name
        {
            get
            {
                object[] attrs = GetType().GetCustomAttributes(typeof(Attributes.PluginNameAttribute), true);
                return attrs.Length > 0 ? ((Attributes.PluginNameAttribute)attrs[0]).Name : GetType().Name;
            }
        }
    }
}

namespace UnityInjector.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginFilterAttribute : Attribute
    {
        /// <summary>
        /// exeName is ignored here; UnityInjector loads a filtered plugin only for a matching
        /// executable.
        /// </summary>
        public PluginFilterAttribute(string exeName) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginNameAttribute : Attribute
    {
        public string Name { get; private set; }

        public PluginNameAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginVersionAttribute : Attribute
    {
        public PluginVersionAttribute(string version) { }
    }
}
