using System;
using System.Windows;
using System.Reflection;
using System.IO;

namespace Braveren.AppFramework.WPF
{
    public class BraverenApplication : Application
    {
        /// <summary>
        /// Null until OnStartup runs; OnExit checks for that before saving.
        /// </summary>
        private Settings m_Settings;
        
        public static System.Version ProductFileVersion
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                Attribute attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute));
                AssemblyFileVersionAttribute assemblyFileVersion = attribute as AssemblyFileVersionAttribute;
                if (assemblyFileVersion != null)
                {
                    return new Version(assemblyFileVersion.Version);
                }
                return null;
            }
        }


        /// <summary>
        /// Comes from AssemblyProductAttribute of the entry assembly, or is null when that
        /// attribute is absent; the path properties below skip a null or empty value.
        /// </summary>
        public static string ProductName
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                Attribute attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
                AssemblyProductAttribute assemblyProduct = attribute as AssemblyProductAttribute;
                if (assemblyProduct != null)
                {
                    return assemblyProduct.Product;
                }
                return null;
            }
        }


        public static string CompanyName
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                Attribute attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute));
                AssemblyCompanyAttribute assemblyCompany = attribute as AssemblyCompanyAttribute;
                if (assemblyCompany != null)
                {
                    return assemblyCompany.Company;
                }
                return null;
            }
        }


        public static string ProductCopyright
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                Attribute attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute));
                AssemblyCopyrightAttribute assemblyCopyright = attribute as AssemblyCopyrightAttribute;
                if (assemblyCopyright != null)
                {
                    return assemblyCopyright.Copyright;
                }
                return null;
            }
        }


        /// <summary>
        /// Builds LocalApplicationData\CompanyName\ProductName and leaves out either part when it
        /// is null or empty. For example, company C with no product gives LocalApplicationData\C.
        /// The folder is created on every read if it is missing, so callers can write to the
        /// returned path directly.
        /// </summary>
        public static string LocalUserDataPath
        {
            get
            {
                string pathAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (!string.IsNullOrEmpty(CompanyName))
                {
                    pathAppData = Path.Combine(pathAppData, CompanyName);
                }
                if (!string.IsNullOrEmpty(ProductName))
                {
                    pathAppData = Path.Combine(pathAppData, ProductName);
                }
                if (!Directory.Exists(pathAppData))
                {
                    Directory.CreateDirectory(pathAppData);
                }
                return pathAppData;
            }
        }


        /// <summary>
        /// Uses the same layout as LocalUserDataPath, but under CommonApplicationData, the
        /// machine-wide folder shared by all users; it is also created on read.
        /// </summary>
        public static string AppDataPath
        {
            get
            {
                string pathAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                if (!string.IsNullOrEmpty(CompanyName))
                {
                    pathAppData = Path.Combine(pathAppData, CompanyName);
                }
                if (!string.IsNullOrEmpty(ProductName))
                {
                    pathAppData = Path.Combine(pathAppData, ProductName);
                }
                if (!Directory.Exists(pathAppData))
                {
                    Directory.CreateDirectory(pathAppData);
                }
                return pathAppData;
            }
        }


        /// <summary>
        /// Both default paths use the file name Settings.xml and differ only in folder, so reading
        /// either one also creates its folder.
        /// </summary>
        public static string DefaultLocalUserSettingsPath
        {
            get
            {
                return Path.Combine(BraverenApplication.LocalUserDataPath, "Settings.xml");
            }
        }


        public static string DefaultAppSettingsPath
        {
            get
            {
                return Path.Combine(BraverenApplication.AppDataPath, "Settings.xml");
            }
        }

        /// <summary>
        /// The folder of the entry assembly's file, taken from its Location.
        /// </summary>
        public string StartupPath
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
        }

        /// <summary>
        /// The settings object is created and published before base.OnStartup, so Startup event
        /// handlers and the first window can already use it.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            m_Settings = new Settings(BraverenApplication.DefaultLocalUserSettingsPath, BraverenApplication.DefaultAppSettingsPath);
            m_Settings.IsAutoSave = false;
            PublicInterface.Publish<ISettings>(m_Settings);
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (m_Settings != null)
            {
                m_Settings.Save();
            }
            base.OnExit(e);
        }
    }
}
