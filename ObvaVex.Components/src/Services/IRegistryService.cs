using System.Collections.Generic;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// A persistent store of the application's settings, by key.
	/// </summary>
	public interface IRegistryService
	{
		/// <summary>
		/// Reads the value stored under <paramref name="key"/>.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The stored value, or <paramref name="defaultValue"/> when there is none or it cannot be read as <typeparamref name="T"/>.</param>
		/// <param name="defaultValue">The value given back when nothing usable is stored.</param>
		/// <returns><c>true</c> if a value of type <typeparamref name="T"/> was stored under <paramref name="key"/>.</returns>
		bool TryGetValue<T>(string key, out T value, T defaultValue = default);

		/// <summary>
		/// Stores <paramref name="value"/> under <paramref name="key"/>, replacing what was there.
		/// </summary>
		/// <returns><c>true</c> if the value was stored.</returns>
		bool TrySetValue<T>(string key, T value);

		/// <summary>
		/// The keys that hold a value.
		/// </summary>
		IEnumerable<string> GetKeys();

		/// <summary>
		/// Removes the value stored under <paramref name="key"/>.
		/// </summary>
		/// <returns><c>true</c> if there was one.</returns>
		bool Remove(string key);

		/// <summary>
		/// Removes the values stored under <paramref name="keys"/>.
		/// </summary>
		void RemoveMultiple(IEnumerable<string> keys);
	}
}
