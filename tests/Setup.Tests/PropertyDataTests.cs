/*
 * Checks two property stores through their public behaviour. DataList is keyed by property name
 * and keeps a value that is already set while Overwrite is off. ProductProperties.SetProperty
 * fills named slots such as DataRoot, AddonRoot and CustomerCode. Each test builds its own store,
 * so the tests share no state.
 */
using Quadato.Installer.Data;
using Quadato.SetupManager;
using Xunit;

namespace Setup.Tests
{
    public class PropertyDataTests
    {
        [Fact]
        public void WithoutOverwriteOnlyAnEmptyValueIsReplaced()
        {
            var list = new DataList();
            list.Add("SystemRoot", "C:\\first", null, "true");
            list.Add("DataRoot", "");
            // Overwrite is set only after seeding, so the next two Add calls meet a key that
            // already holds a value (SystemRoot) and a key that holds the empty string (DataRoot).
            list.Overwrite = false;

            Assert.False(list.Add("SystemRoot", "C:\\second"));
            // Only DataRoot, given "true" in the last position here, is expected among the
            // exported keys. SystemRoot's "true" in the fourth position is read back as its
            // visibility instead.
            Assert.True(list.Add("DataRoot", "C:\\data", null, null, "a\\b", "true"));

            Assert.Equal("C:\\first", list.Value("SystemRoot"));
            Assert.Equal("true", list.Visibility("SystemRoot"));
            Assert.Equal("C:\\data", list.Value("DataRoot"));
            Assert.Equal("a\\b", list.MaxPath("DataRoot"));
            Assert.Equal(new[] { "DataRoot" }, list.GetExportedKeys());
            // A null key is expected to give null rather than throw.
            Assert.Null(list.Value(null));
        }

        [Fact]
        public void ExportedPropertiesGoToTheirSlotsAndTheAddonRootStaysHidden()
        {
            var properties = new ProductProperties();
            properties.SetProperty("ESS_CMDDATAROOT", "", "D:\\Data", "Base", 0, true);
            properties.SetProperty("ESS_CMDDATACFGROOT", "", "D:\\Addons", "Base", 0, true);
            properties.SetProperty("ESS_CMDCOMPANYCODE", "", "C42", "Base", 0, false);
            // A lower-case repeat of the data-root name with another value must leave DataRoot at
            // D:\Data, as the asserts below require.
            properties.SetProperty("ess_cmddataroot", "", "E:\\Other", "Base", 0, true);

            Assert.Equal("D:\\Data", properties.DataRoot.StandardValue);
            Assert.True(properties.DataRoot.IsVisible);
            Assert.Equal("D:\\Addons", properties.AddonRoot.StandardValue);
            // AddonRoot is expected to be hidden even though its SetProperty call passed true as
            // the last argument, just as DataRoot's did.
            Assert.False(properties.AddonRoot.IsVisible);
            Assert.Equal("ESS_CMDCOMPANYCODE", properties.CustomerCode.PropertyName);
            Assert.False(properties.CustomerCode.IsVisible);

            // Clear is expected to reset slot values to the empty string and to leave
            // IsLastVersionSelectable false.
            properties.Clear();
            Assert.Equal("", properties.DataRoot.StandardValue);
            Assert.False(properties.IsLastVersionSelectable);
        }
    }
}
