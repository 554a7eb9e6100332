using System;
using Cylevo.Sys.Security;
using Xunit;

namespace Cylevo.Tests.Sys
{
    public class DataProtectionTests
    {
        [Fact]
        public void EncryptedStringDecryptsToOriginal()
        {
            var protection = new DataProtection(ProtectedDataStore.UserStore);
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // DPAPI (Crypt32.dll) есть только в Windows: под Mono вызов заканчивается DllNotFoundException.
                Assert.Throws<DllNotFoundException>(() => protection.EncryptString("Пароль: 12345"));
                return;
            }
            string cipher = protection.EncryptString("Пароль: 12345");
            Assert.NotEqual("Пароль: 12345", cipher);
            Assert.Equal("Пароль: 12345", protection.DecryptString(cipher));
        }
    }
}
