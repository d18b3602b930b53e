/*
 * Static helpers that report the running assembly's name, versions and UI culture. They also work
 * out a base folder from the current working directory.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Windows;

namespace ZenriNex.DynamicObjectsEditorPro
{
    public static class Helpers
    {
        private static String _appPath;

        public static String Name
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Name;
            }
        }

        public static String FullVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public static String Language
        {
            get
            {
                return System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            }
        }

        public static String Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
        }

        public static String AppPath
        {
            get
            {
                // The path is computed on first use and then cached for later calls.
                if (String.IsNullOrEmpty(_appPath))
                    _appPath = GetAppPath();

                return _appPath;
            }
        }

        static String GetAppPath()
        {
            // Starts from the working directory, not the executable's folder, and removes build
            // output folders. For example, C:\proj\bin\Debug becomes C:\proj\ once the trailing
            // backslash is added.
            String str = Path.GetFullPath(".");
            str = str.Replace("\\bin\\Debug", "");
            str = str.Replace("\\bin\\Release", "");
            if (!str.EndsWith("\\"))
                str += "\\";

            return str;
        }

    }
}
