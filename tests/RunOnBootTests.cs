/*
 * Writes a real value under the current user's Run key and reads it back. It then removes the
 * value twice, showing that removing a missing value does not throw.
 */
using Microsoft.Win32;
using MissMaggie;
using Xunit;

public class RunOnBootTests
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    [Fact]
    public void SetAddsAndRemovesTheRunValue()
    {
        RunOnBoot.Set(true, "MissMaggieTest", "/opt/missmaggie/WpfMissMaggie.exe");
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
        {
            Assert.Equal("/opt/missmaggie/WpfMissMaggie.exe", key.GetValue("MissMaggieTest"));
        }

        RunOnBoot.Set(false, "MissMaggieTest", "/opt/missmaggie/WpfMissMaggie.exe");
        RunOnBoot.Set(false, "MissMaggieTest", "/opt/missmaggie/WpfMissMaggie.exe");
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
        {
            // GetValue returns null for a value that is absent.
            Assert.Null(key.GetValue("MissMaggieTest"));
        }
    }
}
