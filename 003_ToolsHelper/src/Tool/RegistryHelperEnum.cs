using System;

namespace ToolsHelper.Tool
{
    /// <summary>
    /// 注册键域定义.
    /// </summary>
    public enum RegDomain
    {
        /// <summary>
        /// HKEY_CLASSES_ROOT.
        /// </summary>
        ClassesRoot,
        
        /// <summary>
        /// HKEY_CURRENT_USER.
        /// </summary>
        CurrentUser,
        
        /// <summary>
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        LocalMachine,

        /// <summary>
        /// HKEY_USERS.
        /// </summary>
        User ,

        /// <summary>
        /// HKEY_CURRENT_CONFIG.
        /// </summary>
        CurrentConfig,

        /// <summary>
        /// HKEY_DYN_DATA.
        /// </summary>
        DynDa,

        /// <summary>
        /// HKEY_PERFORMANCE_DATA.
        /// </summary>
        PerformanceData

    }

    /// <summary>
    /// 值类型.
    /// </summary>
    public enum RegValueKind
    {
        /// <summary>
        /// Unknown registry value kind.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// REG_SZ.
        /// </summary>
        String,

        /// <summary>
        /// REG_EXPAND_SZ.
        /// </summary>
        ExpandString,
        
        /// <summary>
        /// REG_BINARY.
        /// </summary>
        Binary,
        
        /// <summary>
        /// REG_DWORD.
        /// </summary>
        DWord,
        
        /// <summary>
        /// REG_MULTI_SZ.
        /// </summary>
        MultiString,
        
        /// <summary>
        /// REG_QWORD
        /// </summary>
        QWord
    }
}
