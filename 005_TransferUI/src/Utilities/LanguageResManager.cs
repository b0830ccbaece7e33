/*
 * The program's strings. UpdateCulture sets the culture of the UI thread; LoadProductLangResource
 * loads the string resource of that culture (Resources/Language/<culture>.xaml, a dictionary of
 * sys:String) into the application's resources, in place of the one loaded before, so that
 * DynamicResource references in the XAML read it; GetResourceValue reads a copy of its strings,
 * since job threads ask for texts too. A key the resource does not hold gives an empty string,
 * which callers test to pick a default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using ToolsHelper.SysLog;

namespace TransferUI.Utilities
{
    public static class LanguageResManager
    {
        private static string _culture = "en-US";
        private static ResourceDictionary _langResource;
        private static Dictionary<string, string> _strings = new Dictionary<string, string>();

        /// <summary>
        /// 设置界面语言
        /// </summary>
        public static void UpdateCulture(string culture)
        {
            CultureInfo cultureInfo = new CultureInfo(culture);
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            _culture = culture;
        }

        /// <summary>
        /// 加载产品的语言资源（注册后重新加载）
        /// </summary>
        public static void LoadProductLangResource(string programAppName)
        {
            ResourceDictionary langResource = new ResourceDictionary();
            langResource.Source = new Uri(string.Format("pack://application:,,,/Resources/Language/{0}.xaml", _culture), UriKind.Absolute);
            Application app = Application.Current;
            if (_langResource != null)
            {
                app.Resources.MergedDictionaries.Remove(_langResource);
            }
            app.Resources.MergedDictionaries.Add(langResource);
            _langResource = langResource;
            Dictionary<string, string> strings = new Dictionary<string, string>();
            foreach (object key in langResource.Keys)
            {
                strings[key.ToString()] = langResource[key] as string;
            }
            _strings = strings;
            LogMessager.WriteDebug(string.Format("Language resource {0} loaded for {1}", _culture, programAppName));
        }

        /// <summary>
        /// 按键取字符串资源，没有时返回空串
        /// </summary>
        public static string GetResourceValue(string key)
        {
            string value;
            if (string.IsNullOrEmpty(key) || !_strings.TryGetValue(key, out value) || value == null)
            {
                return string.Empty;
            }
            return value;
        }
    }
}
