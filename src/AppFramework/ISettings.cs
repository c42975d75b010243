/*
 * Declares the settings service that BraverenApplication publishes. A value is addressed by a tag
 * path plus a tag name. Each value type has its own writer, which returns a bool, and its own
 * reader, which takes a default of that type.
 */
namespace Braveren.AppFramework
{
	/// <summary>
	/// A typed key/value settings store with a per-user and an all-users scope.
	/// </summary>
	public interface ISettings : IPublicInterface
	{
		bool IsModified { get; }
		bool IsAutoSave { get; set; }
		void Save();
		string ExpandSymbolicPath(string symbolicPath);

		/// <summary>
		/// A value should be read back with the reader of the same type that wrote it, for example
		/// WriteSettingInt with ReadSettingInt.
		/// </summary>
		bool WriteSettingString(string tagPath, string tagName, string value);
		bool WriteSettingDouble(string tagPath, string tagName, double value);
		bool WriteSettingBool(string tagPath, string tagName, bool value);
		bool WriteSettingInt(string tagPath, string tagName, int value);
		bool WriteSettingUInt(string tagPath, string tagName, uint value);
		bool WriteSettingBin(string tagPath, string tagName, byte[] data);
		/// <summary>
		/// Writes an arbitrary object. ReadObjectBin is its reader.
		/// </summary>
		bool WriteObjectBin(string tagPath, string tagName, object obj);

		string ReadSettingString(string tagPath, string tagName, string defaultValue);
		double ReadSettingDouble(string tagPath, string tagName, double defaultValue);
		bool ReadSettingBool(string tagPath, string tagName, bool defaultValue);
		int ReadSettingInt(string tagPath, string tagName, int defaultValue);
		uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue);
		byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData);
		/// <summary>
		/// The class constraint lets callers pass null as the default object.
		/// </summary>
		TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj)
			where TSerializedObject : class;
	}
}
