/*
 * Holds the shared settings of the upgrade program as mutable static fields: file names, registry
 * and shortcut names, and two paths that start empty and are filled in at startup. The nested
 * enums name where connection details came from and whether an install or an uninstall runs.
 */
using System;

namespace DeploymentWizard
{
    public static class CConstants
    {
        #region Public Enumerations

        /// <summary>
        /// Enumeration of different kind of variable values to read 
        /// </summary>
        public enum EReadFrom { CONFIG_FILE, INIFILE, SELECTIONFORM }
        /// <summary>
        /// Enumeration of different operation states
        /// </summary>
        public enum EOperation { UNINSTALL= 1, INSTALL = 0}

        #endregion

        #region Public Attributes

        /// <summary>
        /// Empty until CStartUp sets it to the running folder. Shortcut targets, registry values
        /// and self-delete batch files are built from it, so read it only after startup has run.
        /// </summary>
        public static string IDS_STARTUP_PATH = "";
        /// <summary>
        /// Built as the startup path plus IDS_UPGRADE_WIZARD and ".exe", or set to the real
        /// executable path. It is written into the registry uninstall command.
        /// </summary>
        public static string IDS_APPLICATION_FULL_PATH = "";
        /// <summary>
        /// Besides titling dialogs, this string is the name of the Uninstall registry subkey that
        /// CStartUp creates, probes and deletes. Changing it makes entries written earlier
        /// unreachable.
        /// </summary>
        public static string IDS_APPLICATION_CAPTION = "Upgrade Angel - Wrench ENT.NET";
        public static string IDS_UPGRADE_WIZARD = "UpgradeAngel";
        public static string IDS_WRENCH_ENT = "WrenchENT";
        public static string IDS_WRENCH_ENT_EXE = "WrenchENT.exe";
        public static string IDS_WRENCH_ENT_REG_DISPLAY = "WrenchENT.NET";
        public static string IDS_VERSION_XML = "Version.xml";
        public static string IDS_CONFIG_XML = "WrenchConfig.xml";
        public static string IDS_UPGRADE_WIZARD_XP_MANIFEST = "UpgradeAngel.exe.manifest";
        public static string IDS_WRENCH_ENT_XP_MANIFEST = "WrenchENT.exe.manifest";
        public static string IDS_INSTALL_UPDATE_LOG = "Install_UpdateLog.txt";
        public static string IDS_REPAIR_LOG = "RepairLog.txt";
        public static string IDS_UNINSTALL_LOG = "UnInstallLog.txt";
        public static string IDS_LOCALIZATION_XML = "Localization.XML";
        public static string IDS_MSGMAP_XML = "MessageMap.xml";
        public static int ABORT_OPERATION= 0;

        #endregion
    }
}
