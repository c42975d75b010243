/*
 * Keeps application settings in two observable key/value dictionaries, one per user and one for
 * all users, each loaded from and saved to its own XAML file. Typed Write methods build a dotted
 * key and store the value through SetObjectCore into the chosen dictionary. Typed Read methods
 * look the key up through GetObjectCore, user dictionary first, and return the stored value only
 * when its runtime type matches, otherwise the caller's default. Every dictionary change sets that
 * file's modified flag, saves at once when auto-save is on, and re-raises the change; Save writes
 * only flagged files.
 */
using System;
using System.IO;
using System.Windows.Markup;
using System.Xml;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Carries the same action, key, old value and new value as the dictionary change it is built
	/// from; Settings re-raises each change in either dictionary as one of these.
	/// </summary>
	public class SettingsChangedEventArgs : NotifyDictionaryChangedEventArgs<string, object>
	{
		public SettingsChangedEventArgs(NotifyDictionaryChangedAction action, string key, object oldValue, object newValue)
			: base(action, key, oldValue, newValue)
		{
		}
	}

	/// <summary>
	/// Gives the settings dictionary a non-generic type, which ReadSettings casts the loaded XAML
	/// root to.
	/// </summary>
	public class SettingsDictionary : ObservableDictionary<string, object>
	{
		public SettingsDictionary()
		{
		}
	}

	public class Settings : ISettings, IPublicInterface
	{
		private string m_UserSettingsPath;
		private string m_AllUserSettingsPath;
		/// <summary>
		/// Set by the change handler of the per-user dictionary and cleared only after Save writes
		/// that file successfully.
		/// </summary>
		private bool m_UserSettingsModified;
		private bool m_AllUserSettingsModified;
		/// <summary>
		/// Stays null when no per-user path is given; reads then skip it and per-user writes store
		/// nothing.
		/// </summary>
		private SettingsDictionary m_UserDictionary;
		private SettingsDictionary m_AllUserDictionary;
		/// <summary>
		/// Raised after each change in either dictionary, once any auto-save has run.
		/// </summary>
		private event SettingsChangedEventHandler SettingsChanged;

		public Settings(string userSettingsPath, string allUserSettingsPath)
		{
			m_UserSettingsPath = userSettingsPath;
			m_AllUserSettingsPath = allUserSettingsPath;

			// A null or empty path leaves that dictionary null, so the scope is never read,
			// written or saved.
			if(!String.IsNullOrEmpty(m_UserSettingsPath))
			{
				m_UserDictionary = this.ReadSettings(m_UserSettingsPath);
				// A missing or unreadable file yields null; an empty dictionary takes its place,
				// so the file is written on the first Save after a change.
				if (m_UserDictionary == null)
					m_UserDictionary = new SettingsDictionary();
				// Subscribed only after loading, so values read from the file do not mark the
				// settings as modified.
				m_UserDictionary.DictionaryChanged += OnUserDictionaryChanged;
			}

			if (!String.IsNullOrEmpty(m_AllUserSettingsPath))
			{
				m_AllUserDictionary = this.ReadSettings(m_AllUserSettingsPath);
				if (m_AllUserDictionary == null)
					m_AllUserDictionary = new SettingsDictionary();
				m_AllUserDictionary.DictionaryChanged += OnAllUserDictionaryChanged;
			}
		}

		#region ISettings

		public bool IsModified
		{
			get { return m_UserSettingsModified || m_AllUserSettingsModified; }
		}

		/// <summary>
		/// The implementation of WriteSetting* and WriteObject* methods
		/// will automatically save the setting if while true.
		/// </summary>
		public bool IsAutoSave
		{
			get;
			set;
		}

		/// <summary>
		/// Each file is written only if its flag is set, and the flag is cleared only on success,
		/// so a failed write stays pending and is tried again by the next Save.
		/// </summary>
		public void Save()  // save changed setting files
		{
			if (m_UserSettingsModified)
			{
				if (this.WriteSettings(m_UserSettingsPath, m_UserDictionary))
					m_UserSettingsModified = false;
			}

			if (m_AllUserSettingsModified)
			{
				if (this.WriteSettings(m_AllUserSettingsPath, m_AllUserDictionary))
					m_AllUserSettingsModified = false;
			}
		}

		public string ExpandSymbolicPath(string symbolicPath)
		{
			return SymbolicPath.ExpandSymbolicPath(symbolicPath);
		}

		#region WriteSetting

		/// <summary>
		/// Write setting with string.
		/// </summary>
		public bool WriteSettingString(string tagPath, string tagName, string value)
		{
			// Only the empty string is rejected here; a null value is rejected later by
			// SetObjectCore.
			if (value == string.Empty)
				throw new ArgumentException("value cannot be string.Empty");
			// The key is tagPath and tagName joined by a dot, so "Window" and "Width" give
			// "Window.Width"; false selects the per-user dictionary.
			return SetObjectCore(this.GetKey(tagPath, tagName), value, false);
		}

		public bool WriteSettingString(string tagPath, string tagName, string value, bool bAllUsers)
		{
			if (value == string.Empty)
				throw new ArgumentException("value cannot be string.Empty");
			return SetObjectCore(this.GetKey(tagPath, tagName), value, bAllUsers);
		}

		public bool WriteSettingString(string tagPath, string tagName, string value, bool bAllUsers, string moduleName)
		{
			if (value == string.Empty)
				throw new ArgumentException("value cannot be string.Empty");
			// With a module name the key gains a leading segment: "App", "Window", "Width" give
			// "App.Window.Width", the same key as tagPath "App.Window" with no module.
			return SetObjectCore(this.GetKey(moduleName, tagPath, tagName), value, bAllUsers);
		}

		/// <summary>
		/// Write a setting with double.
		/// </summary>
		public bool WriteSettingDouble(string tagPath, string tagName, double value)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), value, false);
		}

		public bool WriteSettingDouble(string tagPath, string tagName, double value, bool bAllUsers)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), value, bAllUsers);
		}

		public bool WriteSettingDouble(string tagPath, string tagName, double value, bool bAllUsers, string moduleName)
		{
			return SetObjectCore(this.GetKey(moduleName, tagPath, tagName), value, bAllUsers);
		}

		/// <summary>
		/// Write a setting with bool.
		/// </summary>
		public bool WriteSettingBool(string tagPath, string tagName, bool value)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), value, false);
		}

		public bool WriteSettingBool(string tagPath, string tagName, bool value, bool bAllUsers)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), value, bAllUsers);
		}

		public bool WriteSettingBool(string tagPath, string tagName, bool value, bool bAllUsers, string moduleName)
		{
			return SetObjectCore(this.GetKey(moduleName, tagPath, tagName), value, bAllUsers);
		}

		/// <summary>
		/// Write a setting with int.
		/// </summary>
		public bool WriteSettingInt(string tagPath, string tagName, int value)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), value, false);
		}

		public bool WriteSettingInt(string tagPath, string tagName, int value, bool bAllUsers)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), value, bAllUsers);
		}

		public bool WriteSettingInt(string tagPath, string tagName, int value, bool bAllUsers, string moduleName)
		{
			return SetObjectCore(this.GetKey(moduleName, tagPath, tagName), value, bAllUsers);
		}

		/// <summary>
		/// Write a setting with uint.
		/// </summary>
		public bool WriteSettingUInt(string tagPath, string tagName, uint value)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), value, false);
		}

		public bool WriteSettingUInt(string tagPath, string tagName, uint value, bool bAllUsers)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), value, bAllUsers);
		}

		public bool WriteSettingUInt(string tagPath, string tagName, uint value, bool bAllUsers, string moduleName)
		{
			return SetObjectCore(this.GetKey(moduleName, tagPath, tagName), value, bAllUsers);
		}

		/// <summary>
		/// Write a setting with byte[].
		/// </summary>
		public bool WriteSettingBin(string tagPath, string tagName, byte[] data)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), data, false);
		}

		public bool WriteSettingBin(string tagPath, string tagName, byte[] data, bool bAllUsers)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), data, bAllUsers);
		}

		public bool WriteSettingBin(string tagPath, string tagName, byte[] data, bool bAllUsers, string moduleName)
		{
			return SetObjectCore(this.GetKey(moduleName, tagPath, tagName), data, bAllUsers);
		}

		/// <summary>
		/// Write a setting with a serialized object.
		/// </summary>
		public bool WriteObjectBin(string tagPath, string tagName, object obj)
		{
			// The object is stored as it is and turned into text only when Save writes the
			// dictionary as XAML; if XamlWriter cannot write it, WriteSettings traces the error
			// and the file stays modified.
			return SetObjectCore(this.GetKey(tagPath, tagName), obj, false);
		}

		public bool WriteObjectBin(string tagPath, string tagName, object obj, bool bAllUsers)
		{
			return SetObjectCore(this.GetKey(tagPath, tagName), obj, bAllUsers);
		}

		public bool WriteObjectBin(string tagPath, string tagName, object obj, bool bAllUsers, string moduleName)
		{
			return SetObjectCore(this.GetKey(moduleName, tagPath, tagName), obj, bAllUsers);
		}
		#endregion

		#region ReadSetting
		/// <summary>
		/// Read a setting with string.
		/// </summary>
		public string ReadSettingString(string tagPath, string tagName, string defaultValue)
		{
			object value;
			// A key found in the per-user dictionary is returned even if the all-users dictionary
			// also holds it. So a per-user value of another type, such as an int under a key read
			// here as a string, gives defaultValue rather than the all-users value.
			if (GetObjectCore(this.GetKey(tagPath, tagName), out value))
			{
				if (value is string)
					return (string)value;
			}
			return defaultValue;
		}

		public string ReadSettingString(string tagPath, string tagName, string defaultValue, string moduleName)
		{
			object value;
			if (GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
			{
				if (value is string)
					return (string)value;
			}
			return defaultValue;
		}

		/// <summary>
		/// Read a setting with double.
		/// </summary>
		public double ReadSettingDouble(string tagPath, string tagName, double defaultValue)
		{
			object value;
			if (GetObjectCore(this.GetKey(tagPath, tagName), out value))
			{
				// The type check is exact: an int stored under this key is not converted, and
				// defaultValue is returned instead.
				if (value is double)
					return (double)value;
			}
			return defaultValue;
		}

		public double ReadSettingDouble(string tagPath, string tagName, double defaultValue, string moduleName)
		{
			object value;
			if (GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
			{
				if (value is double)
					return (double)value;
			}
			return defaultValue;
		}

		/// <summary>
		/// Read a setting with bool.
		/// </summary>
		public bool ReadSettingBool(string tagPath, string tagName, bool defaultValue)
		{
			object value;
			if (GetObjectCore(this.GetKey(tagPath, tagName), out value))
			{
				if (value is bool)
					return (bool)value;
			}
			return defaultValue;
		}

		public bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, string moduleName)
		{
			object value;
			if (GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
			{
				if (value is bool)
					return (bool)value;
			}
			return defaultValue;
		}

		/// <summary>
		/// Read a setting with int.
		/// </summary>
		public int ReadSettingInt(string tagPath, string tagName, int defaultValue)
		{
			object value;
			if (GetObjectCore(this.GetKey(tagPath, tagName), out value))
			{
				if (value is int)
					return (int)value;
			}
			return defaultValue;
		}

		public int ReadSettingInt(string tagPath, string tagName, int defaultValue, string moduleName)
		{
			object value;
			if (GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
			{
				if (value is int)
					return (int)value;
			}
			return defaultValue;
		}

		/// <summary>
		/// Read a setting with uint.
		/// </summary>
		public uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue)
		{
			object value;
			if (GetObjectCore(this.GetKey(tagPath, tagName), out value))
			{
				if (value is uint)
					return (uint)value;
			}
			return defaultValue;
		}

		public uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, string moduleName)
		{
			object value;
			if (GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
			{
				if (value is uint)
					return (uint)value;
			}
			return defaultValue;
		}

		/// <summary>
		/// Read a setting with byte[].
		/// </summary>
		public byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData)
		{
			object value;
			if (GetObjectCore(this.GetKey(tagPath, tagName), out value))
			{
				if (value is byte[])
					return (byte[])value;
			}
			return defaultData;
		}

		public byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, string moduleName)
		{
			object value;
			if (GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
			{
				if (value is byte[])
					return (byte[])value;
			}
			return defaultData;
		}

		/// <summary>
		/// Read a setting with a serialized object.
		/// </summary>
		public TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj)
			where TSerializedObject : class
		{
			object value;
			if (GetObjectCore(this.GetKey(tagPath, tagName), out value))
			{
				// Unlike the value-type checks above, is also accepts derived classes and
				// interface implementations of TSerializedObject.
				if (value is TSerializedObject)
					return (TSerializedObject)value;
			}
			return defaultObj;
		}

		public TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, string moduleName)
			where TSerializedObject : class
		{
			object value;
			if (GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
			{
				if (value is TSerializedObject)
					return (TSerializedObject)value;
			}
			return defaultObj;
		}
		#endregion

		#region ISettingsDescriptor

		public string Description
		{
			get { return "WPF based Settings"; }
		}

		#endregion

		#endregion

		#region Classic .NET Settings File Handling

		private bool WriteSettings(string filePath, SettingsDictionary dictionary)
		{
			try
			{
				// Creates the folder first, so that opening the FileStream does not fail on a
				// missing directory.
				string directory = Path.GetDirectoryName(filePath);
				if (!Directory.Exists(directory))
					Directory.CreateDirectory(directory);

				using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
				{
					// OpenOrCreate keeps the old bytes, so truncating stops a shorter document
					// from leaving the tail of the previous file behind.
					fs.SetLength(0);

					XmlWriterSettings writerSettings = new XmlWriterSettings();
					writerSettings.Indent = true;
					writerSettings.IndentChars = new string(' ', 4);

					XmlWriter xmlWriter = XmlWriter.Create(fs, writerSettings);
					// Writes the whole dictionary as one XAML document with the SettingsDictionary
					// as its root, which is the form ReadSettings loads back.
					XamlWriter.Save(dictionary, xmlWriter);
					// Pushes the buffered XML into the file before the using block closes the
					// stream.
					xmlWriter.Flush();
				}
				return true;
			}
			catch (Exception e)
			{
				// Any failure, including one during serialization, is traced and reported as
				// false, so Save keeps the modified flag set.
				System.Diagnostics.Trace.WriteLine(e.ToString());
				return false;
			}
		}

		private SettingsDictionary ReadSettings(string filePath)
		{
			SettingsDictionary dictionary = null;

			if (File.Exists(filePath))
			{
				try
				{
					using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
					{
						// A file that fails to parse, or whose root is not a SettingsDictionary,
						// throws here and is traced, which leaves the result null.
						dictionary = (SettingsDictionary)XamlReader.Load(fs);
					}
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.WriteLine(e.ToString());
				}
			}
			return dictionary;
		}

		#endregion

		#region Implementation
		private string GetKey(string path, string name)
		{
			return string.Format("{0}.{1}", path, name);
		}

		private string GetKey(string moduleName, string path, string name)
		{
			return string.Format("{0}.{1}.{2}", moduleName, path, name);
		}

		private bool GetObjectCore(string key, out object value)
		{
			// The per-user scope is searched first, so a per-user value shadows an all-users value
			// stored under the same key.
			if ((m_UserDictionary != null) &&
				m_UserDictionary.TryGetValue(key, out value))
			{
				return true;
			}

			if ((m_AllUserDictionary != null) &&
				m_AllUserDictionary.TryGetValue(key, out value))
			{
				return true;
			}

			// Neither dictionary exists or holds the key: report not found, with a null value.
			value = null;
			return false;
		}

		/// <summary>
		/// Null values are rejected with ArgumentException. The result is true whenever nothing is
		/// thrown, including when the target dictionary is null and nothing is stored.
		/// </summary>
		public bool SetObjectCore(string key, object value, bool bAllUsers)
		{
			if (value == null)
				throw new ArgumentException("value cannot be null");

			ObservableDictionary<string, object> dictionary = null;
			if (bAllUsers)
			{
				dictionary = m_AllUserDictionary;
			}
			else
			{
				dictionary = m_UserDictionary;
			}

			if (dictionary != null)
				dictionary[key] = value;

			return true;
		}

		private void OnUserDictionaryChanged(object sender, NotifyDictionaryChangedEventArgs<string, object> e)
		{
			// The flag is set before Save so that Save sees it; with IsAutoSave on, every single
			// change rewrites the per-user file.
			m_UserSettingsModified = true;

			if (this.IsAutoSave)
			{
				this.Save();
			}

			// Re-raised with this Settings object as sender, after any auto-save has finished.
			this.OnSettingsChanged(this, new SettingsChangedEventArgs(e.Action, e.Key, e.OldValue, e.NewValue));
		}

		private void OnAllUserDictionaryChanged(object sender, NotifyDictionaryChangedEventArgs<string, object> e)
		{
			// Same steps as the per-user handler, for the all-users flag and file.
			m_AllUserSettingsModified = true;

			if (this.IsAutoSave)
			{
				this.Save();
			}

			this.OnSettingsChanged(this, new SettingsChangedEventArgs(e.Action, e.Key, e.OldValue, e.NewValue));
		}

		private void OnSettingsChanged(object sender, SettingsChangedEventArgs e)
		{
			if (SettingsChanged != null)
				SettingsChanged(sender, e);
		}
		#endregion
	}
}
