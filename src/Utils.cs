using UnityEngine;
using UnityEngine.UI;

public static class Utils
{
	//improved "GetUI" to include the ability to use "FindChild" to find an object with a referenced name. no need for any hard refrences
	public static T GetUI<T>(GameObject src, string name)
	{
		return src.transform.FindChild(name).GetComponent<T>();
	}

	//converts bytes to a string
	public static string BytesToString(byte[] bytes)
	{
		// Each char takes two bytes, so 6 bytes give 3 characters.
		char[] buffer = new char[bytes.Length / sizeof(char)];
		System.Buffer.BlockCopy (bytes, 0, buffer, 0, bytes.Length);

		return new string (buffer);
	}
}
