using System;
using System.Reflection;
using DALVALIA.Licensing;
using Microsoft.Win32;
using Xunit;

namespace telriNo.Tests
{
    /// <summary>
    /// 001 on Mono: the machine's own identifiers (stubs/System.Management) and the controller against Mono's
    /// file registry (LocalMachine is /etc/mono/registry, writable as root).
    /// </summary>
    public class LicensingMonoTests
    {
        const string StorageKey = @"SOFTWARE\DALVALIA\Storage";
        const string NoChanges = "No Changes in Machinefingerprints dected.";

        /// <summary>
        /// On Mono, closing one key of a path breaks every key of that path opened before, and RegistryStorage's
        /// finalizer closes its key at a time the (conservative) GC chooses: keep the finalizers of the storages a
        /// test makes from running, so no storage of an earlier test closes the key under a later one.
        /// </summary>
        static T NeverFinalized<T>(T storageOrController)
        {
            object storage = storageOrController is DALVALIALicenseController
                ? typeof(DALVALIALicenseController).GetField("Registry", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(storageOrController)
                : storageOrController;
            GC.SuppressFinalize(storage);
            return storageOrController;
        }

        static void ForgetStoredFingerprint()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(StorageKey))
                key.DeleteValue("Fingerprint", false);
        }

        [Fact]
        public void Controller_FirstRunStoresFingerprint_SecondRunSeesNoChanges()
        {
            ForgetStoredFingerprint();
            string current = DALVALIALicenseFingerprint.GetFingerprint().ToString();

            var first = NeverFinalized(new DALVALIALicenseController("http://127.0.0.1:1/timeweb/web", "test"));
            Assert.Empty(first.Errors);
            Assert.Equal(2, first.Warnings.Count);
            Assert.EndsWith($"{current} was save to Registry.", first.Warnings[0]);
            Assert.EndsWith(NoChanges, first.Warnings[1]);

            var second = NeverFinalized(new DALVALIALicenseController("http://127.0.0.1:1/timeweb/web", "test"));
            Assert.Empty(second.Errors);
            Assert.EndsWith(NoChanges, Assert.Single(second.Warnings));
        }

        [Fact]
        public void Controller_OnePartChanged_UpdatesStoredFingerprint()
        {
            var changed = DALVALIALicenseFingerprint.GetFingerprint();
            changed.BiosIdent = "another bios";
            var storage = NeverFinalized(new RegistryStorage()); // the controller's key and salt
            storage["Fingerprint"] = changed.Save();

            var controller = NeverFinalized(new DALVALIALicenseController("http://127.0.0.1:1/timeweb/web", "test"));

            Assert.EndsWith("was updated in Webservice due to Hardware changes.", Assert.Single(controller.Warnings));
            var stored = new DALVALIALicenseFingerprint();
            stored.LoadFromXmlString(storage["Fingerprint"]);
            Assert.True(stored.Identic(DALVALIALicenseFingerprint.GetFingerprint()));
        }
    }
}
