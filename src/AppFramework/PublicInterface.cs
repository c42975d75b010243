using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
	/// <summary>
	/// A service that is published in the process-wide registry <see cref="PublicInterface"/>.
	/// </summary>
	public interface IPublicInterface
	{
		string Description { get; }
	}

	/// <summary>
	/// The process-wide registry of published services, one instance per interface type.
	/// </summary>
	public static class PublicInterface
	{
		private static readonly Dictionary<Type, object> s_Instances = new Dictionary<Type, object>();

		/// <summary>
		/// Publishes <paramref name="instance"/> under <typeparamref name="T"/>, replacing an earlier one.
		/// </summary>
		public static void Publish<T>(T instance) where T : class
		{
			lock (s_Instances)
			{
				s_Instances[typeof(T)] = instance;
			}
		}

		/// <summary>
		/// Returns the instance published under <typeparamref name="T"/>, or null.
		/// </summary>
		public static T Get<T>() where T : class
		{
			lock (s_Instances)
			{
				object instance;
				return s_Instances.TryGetValue(typeof(T), out instance) ? instance as T : null;
			}
		}
	}
}
