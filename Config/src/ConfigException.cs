/*
 * Exception raised by the configuration editing code, either with a message alone or wrapping the
 * failure that caused it.
 */
using System;

namespace Config
{
	/// <summary>
	/// 配置文件操作异常
	/// </summary>
	public class ConfigException : ApplicationException
	{
		public ConfigException()
		{
		}

		public ConfigException(string message): base(message)
		{
		}

		public ConfigException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
