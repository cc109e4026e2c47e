/*
 * Keeps one process-wide key/value store in a static Hashtable that the static constructor
 * creates. Setting a key adds it or overwrites it. Reading a key that is not there returns null.
 */
using System.Collections;

namespace HISClinic.UIProcess
{
	public class CacheDataManager
	{
		static CacheDataManager()
		{
			_CacheData = new Hashtable();
		}
		private static Hashtable _CacheData;
		public static void SetCacheData(object Key,object Value)
		{
			if(!_CacheData.ContainsKey(Key))
			{
				_CacheData.Add(Key,Value);
			}
			else
			{
				_CacheData[Key] = Value;
			}
		}
		public static void Remove(object Key)
		{
			_CacheData.Remove(Key);
		}
		public static object GetCacheData(object Key)
		{
			return _CacheData[Key];
		}
		~CacheDataManager()
		{
			_CacheData.Clear();
			_CacheData = null;
		}
	}
}
