// Stand-in for the outside shell that loads the RalvaLiaPro plug-in (its Tellevex.Kali.Common and
// Dratefen.ATP.Modules.Commons libraries): only the types and members the plug-in calls.
using System;
using System.Reflection;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.Kali.Common.Abstractions
{
	public interface ILogger
	{
		void Error(string message);
	}
}

namespace Tellevex.Kali.Common.Service
{
	public interface IService<TIn, TOut>
	{
		void Execute(Request<TIn, TOut> request);
	}

	/// <summary>
	/// A call to a service (its input is not kept: no caller reads it), and what to do with the result
	/// when the service completes it.
	/// </summary>
	public class Request<TIn, TOut>
	{
		private readonly Action<TOut> _complete;

		public Request(TIn input, Action<TOut> complete)
		{
			_complete = complete;
		}

		public void Invoke(IService<TIn, TOut> service)
		{
			service.Execute(this);
		}

		public void InvokeComplete(TOut result)
		{
			_complete(result);
		}
	}
}

namespace Dratefen.ATP.Modules.Commons.Abstractions
{
	public interface IViewLocator
	{
		void AddViewEx(string viewName, BusinessObjects.Context context, bool activate, object owner);
	}
}

namespace Dratefen.ATP.Modules.Commons.BusinessObjects
{
	public class Context
	{
		public string Url { get; set; }
	}

	public class UserConfiguration
	{
		public string RalvaLiaProInfoUrl { get; set; }
	}
}

namespace Dratefen.ATP.Modules.Commons.Extensions
{
	public static class LoggerExtensions
	{
		public static void Error(this ILogger logger, MethodBase method, string message)
		{
			logger.Error(method.DeclaringType.Name + "." + method.Name + ": " + message);
		}

		public static void Error(this ILogger logger, MethodBase method, Exception ex)
		{
			logger.Error(method, ex.ToString());
		}
	}
}

namespace Dratefen.ATP.Modules.Commons.Utilities
{
	public static class DirectoryHelper
	{
		/// <summary>
		/// The folder the shell runs from.
		/// </summary>
		public static string GetAppSystemDirectory()
		{
			return AppDomain.CurrentDomain.BaseDirectory;
		}
	}
}
