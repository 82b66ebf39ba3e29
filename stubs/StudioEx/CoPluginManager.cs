// Stand-in for the StudioEx plugin's co-plugin manager: on the same GameObject as the plugins it
// sends OnStudioExNotifyInitStart(this), keeps the names that register through
// OnStudioExCallRegistPlugin and the data each sends through OnStudioExCallWriteXML, and calls
// OnStudioExCall<Event> on the registered plugins.
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using UnityInjector;

namespace StudioEx
{
    public class CoPluginManager : PluginBase
    {
        public readonly List<string> RegisteredPlugins = new List<string>();
        public readonly Dictionary<string, XElement[]> SavedData = new Dictionary<string, XElement[]>();

        public void Start()
        {
            SendMessage("OnStudioExNotifyInitStart", this);
        }

        public void OnStudioExCallRegistPlugin(string name)
        {
            if (!RegisteredPlugins.Contains(name)) RegisteredPlugins.Add(name);
        }

        public void OnStudioExCallWriteXML(KeyValuePair<string, XElement[]> data)
        {
            SavedData[data.Key] = data.Value;
        }

        // 登録済みプラグインの OnStudioExCall<Event> を呼ぶ（SS モードは int、他は保存データ）
        public void Call(string eventName)
        {
            foreach (PluginBase plugin in GetComponents<PluginBase>())
            {
                if (!RegisteredPlugins.Contains(plugin.Name)) continue;
                MethodInfo m = plugin.GetType().GetMethod("OnStudioExCall" + eventName);
                if (m == null) continue;
                bool flgMode = m.GetParameters()[0].ParameterType == typeof(int);
                m.Invoke(plugin, new object[] { flgMode ? (object)0 : new Dictionary<string, XElement[]>(SavedData) });
            }
        }
    }
}
