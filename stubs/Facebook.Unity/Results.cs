// Stand-in for the Facebook Unity SDK (Facebook.Unity): the result types that FB hands to its
// callbacks. A result holds the raw JSON text, its parsed dictionary and an error text.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult { }

	public interface IGraphResult : IResult { }

	public interface IAppInviteResult : IResult { }

	class FacebookResult : ILoginResult, IGraphResult, IAppInviteResult
	{
		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }

		/// <summary>A result from raw JSON; an "error" object in it becomes Error, as the SDK does.</summary>
		public FacebookResult(string rawResult, string error)
		{
			RawResult = rawResult;
			ResultDictionary = MiniJSON.Json.Deserialize(rawResult) as IDictionary<string, object>;
			object errorObject;
			if (error == null && ResultDictionary != null && ResultDictionary.TryGetValue("error", out errorObject))
			{
				var errorDict = errorObject as IDictionary<string, object>;
				object message;
				error = errorDict != null && errorDict.TryGetValue("message", out message) ? message as string : errorObject as string;
			}
			Error = error;
		}

		public override string ToString()
		{
			return string.Format("{0}: Error={1}, RawResult={2}", GetType().Name, Error ?? "null", RawResult ?? "null");
		}
	}
}
