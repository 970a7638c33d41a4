// Stand-in for the maker's Utilities library: a resource manager that looks up through the managers added to it.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;

namespace Utilities.Model {
    public class CascadingResourceManager : ResourceManager {
        private readonly List<ResourceManager> managers = new List<ResourceManager>();

        public void Add(ResourceManager manager) {
            managers.Add(manager);
        }

        public override string GetString(string name, CultureInfo culture) {
            return managers.Select(manager => manager.GetString(name, culture)).FirstOrDefault(text => text != null);
        }
    }
}
