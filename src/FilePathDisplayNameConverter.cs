/*
 * Translates file-system paths of several Windows special folders into their shell display names
 * and back, for use as a WPF binding converter or through its static methods. The folder table is
 * built once on first use by asking the Windows Shell, through the desktop folder, for each
 * folder's parsing path and normal display name, and is then shared by all instances. Both
 * directions rewrite a string whose start matches an entry, using the first matching entry in
 * table order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using Braveren.AppFramework.WPF.Shell;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(string), typeof(string))]
    public class FilePathDisplayNameConverter : IValueConverter
    {
        private class Mapping
        {
            public string Path;
            public string DisplayName;
            public Mapping(string path, string displayName)
            {
                Path = path;
                DisplayName = displayName;
            }
        }

        private static List<Mapping> s_Mappings;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value makes the cast throw; a null value passes through and is returned
            // unchanged.
            return Convert((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBack((string)value);
        }

        /// <summary>
        /// Gets the display path for the given native path. For example:
        /// Convert(@"C:\Users\sampleuser\Music") -> @"C:\Users\sampleuser\My Music"
        /// </summary>
        public static string Convert(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            List<Mapping> mappings = Mappings;
            // The loop stops at the first entry whose path the input starts with, so table order
            // decides the winner when one folder's path is a prefix of another's.
            foreach (Mapping mapping in mappings)
            {
                // Index zero means the input begins with the folder path; for example, with Path
                // @"C:\Data\Songs" and DisplayName "Songs", @"C:\Data\Songs\a.mp3" becomes
                // @"Songs\a.mp3".
                int index = path.IndexOf(mapping.Path);
                if (index == 0)
                {
                    path = mapping.DisplayName + path.Substring(mapping.Path.Length);
                    break;
                }   
            }

            return path;
        }

        /// <summary>
		/// Gets the native path for the given display name. For example:
        /// ConvertBack(@"C:\Users\sampleuser\My Pictures") -> @"C:\Users\sampleuser\Pictures"
        /// </summary>
        public static string ConvertBack(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
                return displayName;

            List<Mapping> mappings = Mappings;
            foreach (Mapping mapping in mappings)
            {
                int index = displayName.IndexOf(mapping.DisplayName);
                if (index == 0)
                {
                    displayName = mapping.Path + displayName.Substring(mapping.DisplayName.Length);
                    break;
                }
            }

            return displayName;
        }

        private static List<Mapping> Mappings
        {
            get
            {
                // Built lazily on first access and cached in the static field for the life of the
                // process; the shell objects used to build it are released once the six entries
                // are added.
                if (s_Mappings == null)
                {
                    s_Mappings = new List<Mapping>(10);
                    IMalloc malloc = ShellAPI.GetMalloc();
                    IShellFolder desktopFolder = ShellAPI.GetDesktopFolder();
                    s_Mappings.Add(GetMapping(ShellAPI.CSIDL.MYMUSIC, malloc, desktopFolder));
                    s_Mappings.Add(GetMapping(ShellAPI.CSIDL.MYPICTURES, malloc, desktopFolder));
                    s_Mappings.Add(GetMapping(ShellAPI.CSIDL.MYVIDEO, malloc, desktopFolder));
                    s_Mappings.Add(GetMapping(ShellAPI.CSIDL.PERSONAL, malloc, desktopFolder));
                    s_Mappings.Add(GetMapping(ShellAPI.CSIDL.PROGRAM_FILES, malloc, desktopFolder));
                    s_Mappings.Add(GetMapping(ShellAPI.CSIDL.WINDOWS, malloc, desktopFolder));

                    Marshal.ReleaseComObject(desktopFolder);
                    Marshal.ReleaseComObject(malloc);
                }

                return s_Mappings;
            }
        }

        private static Mapping GetMapping(ShellAPI.CSIDL csidl, IMalloc iMalloc, IShellFolder iShellFolder)
        {
            IntPtr idList;
            // Gets the item ID list for the special folder identified by the CSIDL value.
            ShellAPI.SHGetFolderLocation(IntPtr.Zero, (short)csidl, IntPtr.Zero, 0, out idList);
            string mappedPath, mappedDisplayName;

            ShellAPI.STRRET strRet;
            // FORPARSING yields the folder's file-system path, which becomes Path; NORMAL below
            // yields the friendly name used as DisplayName, each converted from STRRET to a
            // string.
            iShellFolder.GetDisplayNameOf(idList, ShellAPI.SHGNO.FORPARSING, out strRet);
            ShellAPI.StrRetToBSTR(ref strRet, IntPtr.Zero, out mappedPath);

            iShellFolder.GetDisplayNameOf(idList, ShellAPI.SHGNO.NORMAL, out strRet);
            ShellAPI.StrRetToBSTR(ref strRet, IntPtr.Zero, out mappedDisplayName);
            iMalloc.Free(idList);

            return new Mapping(mappedPath, mappedDisplayName);
        }
    }
}
