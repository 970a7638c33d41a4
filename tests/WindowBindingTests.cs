/*
 * Scans the window's XAML text for Binding paths, maps each path's first segment to a data type,
 * and checks by reflection that the named property exists on it. Bindings it cannot map are
 * skipped.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace IoTToolkit.Tests {
    public class WindowBindingTests {
        [Fact]
        public void EveryBindingPathNamesAPropertyOfItsData() {
            var xaml = File.ReadAllText("IoTToolkitWindow.xaml");
            int templateStart = xaml.IndexOf("<DataTemplate>"), templateEnd = xaml.IndexOf("</DataTemplate>");
            var checkedPaths = 0;
            foreach (Match binding in Regex.Matches(xaml, @"\{Binding (?:Path=)?([\w.]+)")) {
                var path = binding.Groups[1].Value.Split('.');
                // A path such as CurrentParam.Name checks IoTParameter.Name, while a bare path
                // inside the first DataTemplate span is checked against IoTStateItem.
                var (type, name) = path[0] == "CurrentParam" ? (typeof(IoTParameter), path[1])
                    : path[0] == "Config" ? (typeof(IoTToolkitConfig), path[1])
                    : binding.Index > templateStart && binding.Index < templateEnd ? (typeof(IoTStateItem), path[0])
                    : (null, null); // the view model's own commands and list
                if (type == null)
                    continue;
                Assert.True(type.GetProperty(name) != null, $"{binding.Value}: {type.Name} has no {name}");
                checkedPaths++;
            }
            // Requiring more than 20 checks makes the test fail if the regex or file matches
            // almost nothing.
            Assert.True(checkedPaths > 20);
        }
    }
}
