// Stand-in for the maker's Utilities library: settings kept as elements of an XML file, one section a config.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Utilities.Configs {
    public class ConfigBase2 {
        /// <summary>
        /// Root element of every config file
        /// </summary>
        public static string RootPath { get; set; } = "Configs";

        /// <summary>
        /// Lets Save create a missing file
        /// </summary>
        public static bool AutoCreateXmlFileIfNotExist { get; set; }

        private readonly string configFile;
        private readonly string sectionPath;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly List<ConfigBase2> subConfigs = new List<ConfigBase2>();

        public ConfigBase2(string configFile, bool loadXML) : this(configFile, RootPath, loadXML) {
        }

        protected ConfigBase2(string configFile, string sectionPath, bool loadXML) {
            this.configFile = configFile;
            this.sectionPath = sectionPath;
            if (loadXML)
                Load();
        }

        public ConfigBase2 AddSubConfig(ConfigBase2 config) {
            subConfigs.Add(config);
            return config;
        }

        /// <summary>
        /// Reads this config and its sub-configs; a missing file or element keeps the default
        /// </summary>
        public void Load() {
            if (File.Exists(configFile)) {
                var section = GetSection(XDocument.Load(configFile));
                foreach (var property in GetConfigItems()) {
                    var element = section.Element(property.Name);
                    if (element != null)
                        values[property.Name] = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(element.Value);
                }
            }
            subConfigs.ForEach(config => config.Load());
        }

        /// <summary>
        /// Writes this config and its sub-configs
        /// </summary>
        public void Save() {
            var document = File.Exists(configFile) || !AutoCreateXmlFileIfNotExist ? XDocument.Load(configFile) : new XDocument();
            var section = GetSection(document);
            foreach (var property in GetConfigItems())
                section.SetElementValue(property.Name, Convert.ToString(property.GetValue(this), CultureInfo.InvariantCulture));
            document.Save(configFile);
            subConfigs.ForEach(config => config.Save());
        }

        protected object GetValue([CallerMemberName] string name = null) {
            return values.TryGetValue(name, out var value)
                ? value
                : GetType().GetProperty(name).GetCustomAttribute<ConfigItemAttribute>().DefaultValue;
        }

        protected void SetValue(object value, [CallerMemberName] string name = null) {
            values[name] = value;
        }

        private IEnumerable<PropertyInfo> GetConfigItems() {
            return GetType().GetProperties().Where(property => property.GetCustomAttribute<ConfigItemAttribute>() != null);
        }

        private XElement GetSection(XDocument document) {
            XContainer section = document;
            foreach (var name in sectionPath.Split('/')) {
                var child = section.Element(name);
                if (child == null)
                    section.Add(child = new XElement(name));
                section = child;
            }
            return (XElement)section;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigItemAttribute : Attribute {
        public object DefaultValue { get; }

        public ConfigItemAttribute(object defaultValue, string description) {
            DefaultValue = defaultValue;
        }
    }
}
