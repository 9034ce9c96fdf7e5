// Stands in for NGUI 2.x BetterList<T> (Tasharen Entertainment's NGUI, not served by any registry):
// a growing array with a public size, as the widgets' geometry buffers use it.
using System.Collections.Generic;

public class BetterList<T>
{
	public T[] buffer;
	public int size;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (var i = 0; i < size; ++i) yield return buffer[i];
	}

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length)
		{
			var grown = new T[buffer == null ? 32 : buffer.Length * 2];
			if (buffer != null) System.Array.Copy(buffer, grown, size);
			buffer = grown;
		}
		buffer[size++] = item;
	}

	public void RemoveAt(int index)
	{
		if (buffer == null || index < 0 || index >= size) return;
		--size;
		buffer[index] = default(T);
		for (var b = index; b < size; ++b) buffer[b] = buffer[b + 1];
		buffer[size] = default(T);
	}

	public void Clear() { size = 0; }

	/// <summary>
	/// A copy here; NGUI trims and returns its own buffer.
	/// </summary>
	public T[] ToArray()
	{
		var result = new T[size];
		if (size > 0) System.Array.Copy(buffer, result, size);
		return result;
	}
}
