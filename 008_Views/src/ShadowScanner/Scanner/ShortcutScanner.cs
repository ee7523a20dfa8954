using System;
using System.IO;
using System.Linq;
using BelbeTia;
using MalwareTerminator.Entities;
using MalwareTerminator.Entities.Shortcut;
using MalwareTerminator.Sources;
using TTCommons.Utils;

namespace MalwareTerminator.Scanner
{
    /// <summary>
    /// Checks browser shortcuts in desktop, quick launch, taskbar and start menu folders for launch
    /// arguments that carry a definition's homepage URL.
    /// </summary>
    public class ShortcutScanner : CrapScanner
    {
        /// <summary>
        /// File names are compared exactly and case-sensitively through Contains, so any other
        /// spelling or casing of a shortcut is never inspected.
        /// </summary>
        public static readonly string[] IncludeLnkNames =
            {
                "Internet Explorer.lnk", //IE icon on desktop
                "IExplorer.lnk", //IE icon on desktop
                "Google Chrome.lnk", //Chrome icon on desktop
                "Chrome.lnk", //Chrome icon on desktop
                "Mozilla Firefox.lnk", //Firefox icon on desktop
                "Firefox.lnk", //Firefox icon on desktop
                "Internet.lnk", //Normal IE icon in startmenu (ORG)
                "Internet Explorer Browser starten.lnk" //Another Normal IE Icon in startmenu
            };

        /// <summary>
        /// Paths are resolved once, when the class is first used, so a change to the user's folders
        /// during the run is not picked up.
        /// </summary>
        public static readonly DirectoryInfo[] FolderToScan =
            {
                new DirectoryInfo(VariableHelper.ReplaceVariables(
                        "{AllUserDesktop}")), //Alle User - Desktop
                new DirectoryInfo(VariableHelper.ReplaceVariables("{UserDesktop}")), //Desktop
                new DirectoryInfo(VariableHelper.ReplaceVariables(
                        "{AppData}\\Microsoft\\Internet Explorer\\Quick Launch")),
                new DirectoryInfo(VariableHelper.ReplaceVariables(
                        "{AppData}\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\StartMenu")),
                new DirectoryInfo(VariableHelper.ReplaceVariables(
                        "{AppData}\\Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\Taskbar")),
                new DirectoryInfo(VariableHelper.ReplaceVariables(
                        "{AppData}\\Microsoft\\Windows\\Start Menu\\Programs\\Accessories\\System Tools")),
                new DirectoryInfo(VariableHelper.ReplaceVariables("{AllUserStartmenu}")),
                new DirectoryInfo(VariableHelper.ReplaceVariables("{UserStartmenu}"))
            };

        protected override void ScanAction()
        {
            foreach (var def in DefinitionSource.Definitions)
            {
                foreach (var folder in FolderToScan)
                {
                    if (folder.Exists)
                    {
                        foreach (var file in folder.GetFiles())
                        {
                            // The name filter runs before PoisendFile, so only listed shortcuts
                            // are opened through the script host.
                            if (IncludeLnkNames.Contains(file.Name) && PoisendFile(file, def))
                            {
                                CrapSource.Instance.AddUnwantedStuff(def,
                                    new Entities.Shortcut.Shortcut(file.DirectoryName, file.Name));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the shortcut's arguments contain any homepage URL of the definition as a plain
        /// substring. False for a definition without homepage URLs or a shortcut with blank
        /// arguments.
        /// </summary>
        public static bool PoisendFile(FileInfo file, CrapDefinition def)
        {
            if (def.HomepageUrls == null || !def.HomepageUrls.Any())
            {
                return false;
            }
            // A new shell object is created for every file and definition pair, and CreateShortcut
            // only reads the existing .lnk here, since nothing is saved.
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
            string shortcutArguments = ((IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(file.FullName)).Arguments;
            if (String.IsNullOrWhiteSpace(shortcutArguments))
            {
                return false;
            }
            foreach (var s in def.HomepageUrls)
            {
                if (shortcutArguments.Contains(s))
                {
                    G.log("Found Shortcut argument in " + file.FullName);
                    return true;
                }
            }
            return false;
        }
    }
}
