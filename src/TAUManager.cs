using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// TAUManager provides developer facing utility methods to make automation easier
	/// </summary>
	public static class TAUManager
	{

		/// <summary>
		/// Registers an object with the TAUManager.
		/// It can subsequently be retrieved by its name.
		/// Duplicate names will be allowed, and the last object
		/// registered with a particular name will be the one returned
		/// by GetObject.  This is of course subject to any unregistering.
		/// </summary>
		/// <param name="Name">The name to associate with the object for later retrieval </param>
		/// <param name="Obj">The object to register </param>
		public static bool RegisterObject(string Name, object Obj)
		{
			_ObjDict[Name] = Obj;
			return true;
		}

		/// <summary>
		/// Unregisters an object from the TAUManager
		/// </summary>
		/// <param name="Name">The name of the object that needs to be unregistered</param>
		public static bool UnregisterObject(string Name)
		{
			return _ObjDict.Remove(Name);
		}

		/// <summary>
		/// Gets the object by name that has been registered with the TAU Manager.
		/// </summary>
		/// <param name="Name">The name of the object</param>
		/// <returns>An object of any type.  You must cast to the desired type.  If no registered object is found, this method returns null.</returns>
		public static object GetObject(string Name)
		{
			object objectToReturn;
			if(_ObjDict.TryGetValue(Name, out objectToReturn))
				return objectToReturn;
			
			return null;
		}

        public static object GetScriptingView(IModel Model)
        {
            return ModelViewManager.GetView(Model, new MvViewHint(MvExpertLevel.Scripting, null));
		}
		
		private static Dictionary<string, object> _ObjDict = new Dictionary<string,object>();
	}
}
