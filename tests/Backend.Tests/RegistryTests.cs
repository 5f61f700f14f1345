/*
 * Checks registry helpers under HKEY_LOCAL_MACHINE\SOFTWARE\EvriDor. HCReg opens one key with
 * Initialize and then reads, writes, creates and deletes beneath it. CEvvoFenFunctions writes
 * values and looks up the install path and the per-module logging switches. The constructor seeds
 * RegTest so that the key exists before each test.
 */
using EvriDor;
using Microsoft.Win32;
using Xunit;

namespace Backend.Tests
{
    // Job 10: HCReg and the registry helpers of CEvvoFenFunctions.
    public class RegistryTests
    {
        public RegistryTests()
        {
            TestEnvironment.SetValue("RegTest", "Seed", "1");
        }

        [Fact]
        public void HCRegReadsWritesAndManagesSubKeys()
        {
            HCReg reg = new HCReg();
            Assert.True(reg.Initialize(@"SOFTWARE\EvriDor\RegTest"));
            Assert.True(reg.WriteToSubKey("Colour", "blue"));
            Assert.Equal("blue", reg.ReadFromSubKey("Colour"));
            Assert.True(reg.CreateSubKey("Child"));
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EvriDor\RegTest\Child"));
            Assert.True(reg.DeleteSubKey("Child"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EvriDor\RegTest\Child"));

            // A missing value reads as an empty string and leaves a message in ErrorMsg instead of
            // throwing.
            Assert.Equal("", reg.ReadFromSubKey("Missing"));
            Assert.NotEqual("", reg.ErrorMsg);
            Assert.False(reg.DeleteSubKey("Missing"));
        }

        [Fact]
        public void HCRegOnAMissingKeyFailsEachCall()
        {
            HCReg reg = new HCReg();
            // Initialize on an absent key returns false without creating the key, and every later
            // call fails too.
            Assert.False(reg.Initialize(@"SOFTWARE\EvriDor\NoSuchKey"));
            Assert.Equal("", reg.ReadFromSubKey("Any"));
            Assert.False(reg.WriteToSubKey("Any", "x"));
            Assert.False(reg.CreateSubKey("Child"));
        }

        [Fact]
        public void WriteKeyAndTheInstallAndLoggingLookups()
        {
            CEvvoFenFunctions functions = new CEvvoFenFunctions();
            functions.WriteKey("RegTest", "Written", "yes");
            Assert.Equal("yes", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EvriDor\RegTest").GetValue("Written"));
            // WriteKey under an absent head key does nothing instead of creating it.
            functions.WriteKey("NoSuchHead", "Written", "yes");
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\EvriDor\NoSuchHead"));

            Assert.Equal(TestEnvironment.InstallPath, CEvvoFenFunctions.GetHCInstallationPath());

            TestEnvironment.SetValue("Logging", "TestModule", 1);
            // An integer 1 enables logging, while the string "yes" and a missing value do not.
            Assert.True(CEvvoFenFunctions.IsHCLogEnabled("TestModule"));
            TestEnvironment.SetValue("Logging", "TestModule", "yes");
            Assert.False(CEvvoFenFunctions.IsHCLogEnabled("TestModule"));
            Assert.False(CEvvoFenFunctions.IsHCLogEnabled("NoSuchModule"));
        }
    }
}
