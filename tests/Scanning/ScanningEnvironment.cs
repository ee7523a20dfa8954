/*
 * Builds one shared test environment for the scanning tests: a unique temp folder, a unique
 * registry key path and redirected XDG folder variables. It saves the previous homepage,
 * definitions file and variable values as it is created. Tests call Fresh for new user folders,
 * UseDefinitions to point DefinitionSource at serialized definitions, and the AtEnd helpers to
 * queue undo steps. Dispose runs those steps in the order they were queued, then restores the
 * saved state and deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using MalwareTerminator.Entities;
using MalwareTerminator.Sources;
using TTCommons.Utils;
using Xunit;

namespace Security.Tests.Scanning
{
    /// <summary>
    /// xUnit creates one ScanningEnvironment for all test classes marked with the Scanning
    /// collection, shares it among them and disposes it after the last test; tests in one
    /// collection do not run in parallel, which the process-wide variables and the static
    /// definitions path need.
    /// </summary>
    [CollectionDefinition("Scanning")]
    public class ScanningCollection : ICollectionFixture<ScanningEnvironment>
    {
    }

    /// <summary>
    /// A temp folder, a registry key under HKCU\Software\SecurityTests and, under Mono, the user's
    /// folders (XDG_CONFIG_HOME: application data, XDG_DATA_HOME: local application data) in that
    /// temp folder. Everything it is told of is removed at the end.
    /// </summary>
    public sealed class ScanningEnvironment : IDisposable
    {
        /// <summary>
        /// Each of these three is built from a fresh GUID in N form (32 hex digits, no dashes), so
        /// separate runs never share names, folders or keys.
        /// </summary>
        public readonly string Id = Guid.NewGuid().ToString("N");
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "SecurityTests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Nothing here creates this key; Dispose deletes it directly rather than through a queued
        /// step.
        /// </summary>
        public readonly string Reg = @"HKEY_CURRENT_USER\Software\SecurityTests\" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// Undo steps run in registration order; the constructor's Firefox key, when it is added,
        /// is the first.
        /// </summary>
        private readonly List<Action> _cleanup = new List<Action>();
        private readonly string[] _xdg = {"XDG_CONFIG_HOME", "XDG_DATA_HOME"};
        private readonly string[] _oldXdg;
        /// <summary>
        /// Field initializers run before the constructor body, so the homepage and definitions path
        /// are captured before any test changes them.
        /// </summary>
        private readonly string _oldIeHomepage = MalwareTerminator.Utils.HomepageHelper.GetIeHomepage();
        private readonly string _oldDefinitions = DefinitionSource.DefinitionsFile;

        public ScanningEnvironment()
        {
            // Saved before Fresh overwrites them; an unset variable is saved as null, and Dispose
            // setting it back to null removes it again.
            _oldXdg = Array.ConvertAll(_xdg, Environment.GetEnvironmentVariable);
            // The settings store and the log find their folders once: let them do so before the folders move.
            global::BelbeTia.G.Store.Get("SecurityTests", false);
            global::BelbeTia.G.log("Scanning tests");
            Fresh();
            // Firefox counts as installed when it has its App Paths key.
            var appPaths = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\App Paths\firefox.exe";
            // A key is queued for deletion only if it was created here, so a real Firefox entry
            // stays in place.
            if (!RegistryHelper.ExistRegKey(appPaths))
            {
                // CreateRegKey returns an open key, which is closed at once because only the key's
                // existence matters.
                RegistryHelper.CreateRegKey(appPaths).Close();
                DeleteKeyAtEnd(appPaths);
            }
        }

        public string AppData
        {
            // Read on every call rather than cached, so it follows the variables set by the latest
            // Fresh.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        }

        /// <summary>
        /// Empty user folders for the next test.
        /// </summary>
        public void Fresh()
        {
            // The home folder is only named here, not created; a new GUID on each call means no
            // test sees files left by an earlier one, and everything still lands under Dir.
            var home = Path.Combine(Dir, Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(_xdg[0], Path.Combine(home, "config"));
            Environment.SetEnvironmentVariable(_xdg[1], Path.Combine(home, "data"));
        }

        public void AtEnd(Action action)
        {
            _cleanup.Add(action);
        }

        public void DeleteKeyAtEnd(string key)
        {
            // The key string is captured now and deleted only when Dispose runs the step; a
            // failure at that point is swallowed.
            AtEnd(() => RegistryHelper.DeleteRegKey(key));
        }

        public void DeleteValueAtEnd(string key, string value)
        {
            AtEnd(() => RegistryHelper.DeleteRegValue(key, value));
        }

        public void SetValue(string key, string name, object value)
        {
            // Creates the key when it is missing but queues no undo step, so callers pair this
            // with DeleteKeyAtEnd or DeleteValueAtEnd.
            using (var k = RegistryHelper.CreateRegKey(key))
            {
                k.SetValue(name, value);
            }
        }

        public string WriteFile(string path, string text = "")
        {
            // Parent folders are created first and an existing file is overwritten; returning the
            // path lets callers nest the call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Makes the scanners use these definitions.
        /// </summary>
        public void UseDefinitions(params CrapDefinition[] definitions)
        {
            // WriteFile also creates Dir, and File.Create then truncates the empty file before the
            // serializer writes to it.
            var file = WriteFile(Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".xml"));
            using (var stream = File.Create(file))
            {
                // The root element is named Definitions and holds one element per definition in
                // argument order; a call with no arguments writes an empty list.
                new XmlSerializer(typeof(List<CrapDefinition>), new XmlRootAttribute("Definitions")).Serialize(stream, new List<CrapDefinition>(definitions));
            }
            // The path is static, so every scanner reading DefinitionSource uses this file until
            // another call replaces it or Dispose restores the saved path.
            DefinitionSource.DefinitionsFile = file;
        }

        public void Dispose()
        {
            // Each step runs even if an earlier one throws.
            foreach (var action in _cleanup)
            {
                try
                {
                    action();
                }
                catch (Exception)
                {
                    // Already gone.
                }
            }
            RegistryHelper.DeleteRegKey(Reg);
            if (_oldIeHomepage.Length > 0)
            {
                MalwareTerminator.Utils.HomepageHelper.SetIeHomepage(_oldIeHomepage);
            }
            else
            {
                RegistryHelper.DeleteRegValue(@"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main", "Start Page");
            }
            DefinitionSource.DefinitionsFile = _oldDefinitions;
            // Index i pairs each variable name with the value saved for it in the constructor.
            for (var i = 0; i < _xdg.Length; i++)
            {
                Environment.SetEnvironmentVariable(_xdg[i], _oldXdg[i]);
            }
            Directory.Delete(Dir, true);
        }
    }
}
