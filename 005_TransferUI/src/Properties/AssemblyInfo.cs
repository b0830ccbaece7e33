/*
 * Tells WPF where the default styles of the program's own controls are: Themes/Generic.xaml in this
 * assembly.
 */
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
