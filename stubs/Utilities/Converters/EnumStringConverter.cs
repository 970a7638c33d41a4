// Stand-in for the maker's Utilities library: holds the resources that enum texts are looked up in.
using System.Resources;
using Utilities.Model;

namespace Utilities.Converters {
    public class EnumStringConverter {
        public static EnumStringConverter Default { get; } = new EnumStringConverter();

        public ResourceManager ResourceManager { get; } = new CascadingResourceManager();
    }
}
